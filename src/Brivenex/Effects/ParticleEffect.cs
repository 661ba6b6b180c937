using UnityEngine;

namespace Brivenex.Effects
{
    /// <summary>
    /// Construction effect over one built piece: emits from a box around the piece for the length
    /// of the build step, then lets the particles settle for Linger seconds and destroys itself.
    /// </summary>
    public class ParticleEffect : MonoBehaviour
    {
        [SerializeField]
        public ParticleSystem[] ParticleSystems;
        [SerializeField]
        public float Linger = 1.0f;

        private float m_Remaining;
        private bool m_Emitting;

        /// <summary>
        /// The mesh data is local to the site the effect was placed at, so its bounds centre is
        /// added to the current position.
        /// </summary>
        public void Initialize(Brivenex.Mesh.Data meshData, float duration)
        {
            if (ParticleSystems == null || ParticleSystems.Length == 0)
            {
                ParticleSystems = GetComponentsInChildren<ParticleSystem>(true);
            }

            Vector3[] vertices = meshData.ToArray_Vertices();
            if (vertices.Length > 0)
            {
                Bounds bounds = new Bounds(vertices[0], Vector3.zero);
                for (int i = 1; i < vertices.Length; i++)
                {
                    bounds.Encapsulate(vertices[i]);
                }

                transform.position += bounds.center;

                foreach (ParticleSystem particles in ParticleSystems)
                {
                    ParticleSystem.ShapeModule shape = particles.shape;
                    shape.box = bounds.size;
                }
            }

            foreach (ParticleSystem particles in ParticleSystems)
            {
                particles.Clear();
                particles.Play();
            }

            m_Remaining = duration;
            m_Emitting = true;
        }

        private void Update()
        {
            m_Remaining -= Time.deltaTime;

            if (m_Emitting && m_Remaining <= 0)
            {
                m_Emitting = false;
                foreach (ParticleSystem particles in ParticleSystems)
                {
                    particles.Stop();
                }
            }

            if (!m_Emitting && m_Remaining <= -Linger)
            {
                Destroy(gameObject);
            }
        }
    }
}
