/*
 * Equipment that, when activated at a point, spawns one randomly chosen effect prefab there and
 * can also play a MasterAudio sound that follows this object. Deactivate stops sounds tied to this
 * transform. The parameterless Activate is not overridden, so only the position overload has an
 * effect here.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

namespace Brivenex.Equipment
{
    public class EquipmentEffect : Equipment
    {
        [SerializeField]
        private GameObject[] m_EffectObjects;

        /// <summary>
        /// Audio additions.
        /// </summary>
        [SerializeField]
        private bool m_PlayAudio;
        [SerializeField]
        private string m_AudioID;

        public GameObject[] EffectObjects
        {
            get
            {
                return m_EffectObjects;
            }
        }

        public GameObject Effect
        {
            get
            {
                // The integer Random.Range excludes its upper bound, so with three objects this
                // returns index 0, 1 or 2. An empty array has no valid index, which is why
                // Activate checks the length before reading this.
                return EffectObjects[Random.Range(0, EffectObjects.Length)];
            }
        }

        public bool PlayAudio
        {
            get
            {
                return m_PlayAudio;
            }
        }

        public string AudioID
        {
            get
            {
                return m_AudioID;
            }
        }

        public override void Activate(Vector3 position)
        {
            if (EffectObjects.Length > 0)
            {
                Instantiate(Effect, position, Quaternion.identity);
            }

            // Audio needs both the flag and a non-empty ID; the sound follows this transform
            // rather than staying at the spawn position.
            if (PlayAudio && !string.IsNullOrEmpty(AudioID))
            {
                // Play the sound
                MasterAudio.PlaySound3DFollowTransformAndForget(AudioID, transform);
            }
        }

        public override void Deactivate()
        {
            // Only the flag is checked here, so the stop call also runs when AudioID was empty and
            // no sound was started.
            if (PlayAudio)
            {
                // Stop the sound
                MasterAudio.StopAllSoundsOfTransform(transform);
            }
        }
    }
}
