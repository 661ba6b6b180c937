/*
 * Winds an effect down in two steps: Disable acts once on particles and audio and records each
 * light's intensity, then Update scales those records toward zero each frame until the fade ends.
 */
using UnityEngine;

namespace Brivenex.Equipment
{
    /// <summary>
    /// One effect of a spawned effect object. Disable stops its particles and sounds at once and
    /// fades its lights out over FadeTime, after which the component switches itself off.
    /// </summary>
    public class TimedEffect : MonoBehaviour
    {
        [SerializeField]
        public float FadeTime = 1.0f;

        private Light[] m_Lights;
        private float[] m_Intensities;
        /// <summary>
        /// -1 means still running; Disable sets it to 0, after which it serves as the fade clock,
        /// so one field is both flag and timer.
        /// </summary>
        private float m_Elapsed = -1.0f;

        public bool IsDisabled
        {
            get { return m_Elapsed >= 0; }
        }

        public void Disable()
        {
            if (IsDisabled)
            {
                return;
            }

            foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
            {
                particles.Stop();
            }

            foreach (AudioSource source in GetComponentsInChildren<AudioSource>())
            {
                source.enabled = false;
            }

            m_Lights = GetComponentsInChildren<Light>();
            m_Intensities = new float[m_Lights.Length];
            for (int i = 0; i < m_Lights.Length; i++)
            {
                m_Intensities[i] = m_Lights[i].intensity;
            }

            m_Elapsed = 0;
        }

        private void Update()
        {
            if (!IsDisabled)
            {
                return;
            }

            m_Elapsed += Time.deltaTime;
            // With FadeTime 1 and 0.25 s elapsed, factor is 0.75, so a light recorded at 2 shines
            // at 1.5; FadeTime 0 or less drops lights at once.
            float factor = FadeTime > 0 ? Mathf.Clamp01(1.0f - m_Elapsed / FadeTime) : 0;

            for (int i = 0; i < m_Lights.Length; i++)
            {
                if (m_Lights[i] != null)
                {
                    m_Lights[i].intensity = m_Intensities[i] * factor;
                }
            }

            if (factor <= 0)
            {
                // m_Elapsed is never reset, so IsDisabled stays true and a later Disable returns
                // early.
                enabled = false;
            }
        }
    }
}
