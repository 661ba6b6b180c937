// Stand-in for UnityEngine (engine not on this machine): particles, audio and Animator as devices that keep state (nothing shown or played).
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        Vector3 m_Box = Vector3.one;
        bool m_Playing;

        public struct ShapeModule
        {
            readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system)
            {
                m_System = system;
            }

            public Vector3 box { get { return m_System.m_Box; } set { m_System.m_Box = value; } }
        }

        public ShapeModule shape { get { return new ShapeModule(this); } }
        public bool isPlaying { get { return m_Playing; } }

        public void Play() { m_Playing = true; }
        public void Stop() { m_Playing = false; }
        /// <summary>
        /// Does nothing, since the stub keeps no particles; Unity removes the live ones.
        /// </summary>
        public void Clear() { }
    }

    public sealed class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        float m_Started = float.NegativeInfinity;

        public AudioClip clip;
        public int priority = 128;
        public float time;

        public bool isPlaying
        {
            // Playback is measured against scaled Time.time, so timeScale stretches or freezes it;
            // Unity's audio runs on real time regardless of timeScale.
            get { return isActiveAndEnabled && clip != null && Time.time - m_Started < clip.length - time; }
        }

        public void Play()
        {
            m_Started = Time.time;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.Play();
            Object.Destroy(go, clip != null ? clip.length : 0f);
        }
    }

    public struct AnimatorStateInfo
    {
        internal int fullPathHash;
        internal string name;

        public bool IsName(string name)
        {
            return this.name != null
                ? this.name == name || this.name.EndsWith("." + name) || name.EndsWith("." + this.name)
                : Animator.StringToHash(name) == fullPathHash;
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();

        public float speed = 1f;

        public bool isInitialized { get { return isActiveAndEnabled; } }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (char ch in name)
            {
                crc ^= (byte)ch;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return (int)~crc;
        }

        T Get<T>(int id)
        {
            object v;
            return m_Parameters.TryGetValue(id, out v) && v is T ? (T)v : default(T);
        }

        public void SetBool(string name, bool value) { m_Parameters[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_Parameters[id] = value; }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetFloat(string name, float value) { m_Parameters[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_Parameters[id] = value; }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetInteger(string name, int value) { m_Parameters[StringToHash(name)] = value; }

        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }

        public void Rebind()
        {
            m_Parameters.Clear();
            m_States.Clear();
        }

        public void Play(string stateName) { Play(stateName, 0); }
        public void Play(string stateName, int layer) { m_States[layer] = new AnimatorStateInfo { name = stateName, fullPathHash = StringToHash(stateName) }; }
        /// <summary>
        /// transitionDuration is ignored and the state switches at once, where Unity blends into it
        /// over that time.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName, layer); }
        public void CrossFade(int stateNameHash, float transitionDuration, int layer) { m_States[layer] = new AnimatorStateInfo { fullPathHash = stateNameHash }; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo s;
            return m_States.TryGetValue(layerIndex, out s) ? s : new AnimatorStateInfo();
        }
    }
}
