// Stand-in for Master Audio (DarkTonic.MasterAudio): keeps which sound groups play, where, and the volumes; nothing is heard.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        public class Playlist
        {
            public string playlistName;
        }

        public class Sound
        {
            public string Group;
            public Transform Source;
            public bool Follow;
            public Vector3 Position;
            public float Volume;
            public float? Pitch;
            public float Delay;
            public string Variation;
        }

        // A sound stays listed until its transform stops its sounds, plays the same group again, or is destroyed
        // (no clips here, so no lengths).
        public static readonly List<Sound> Playing = new List<Sound>();
        public static readonly Dictionary<string, int> TimesPlayed = new Dictionary<string, int>();
        public static float MasterVolumeLevel = 1f;
        public static float PlaylistMasterVolume = 1f;

        public static void PlaySoundAndForget(string sType)
        {
            Play(sType, null, false, 1f, null, 0f, null);
        }

        public static void PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            Play(sType, sourceTrans, false, volumePercentage, pitch, delaySoundTime, variationName);
        }

        public static void PlaySound3DFollowTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            Play(sType, sourceTrans, true, volumePercentage, pitch, delaySoundTime, variationName);
        }

        public static void StopAllSoundsOfTransform(Transform sourceTrans)
        {
            Playing.RemoveAll(s => (object)s.Source != null && (s.Source == null || s.Source == sourceTrans));
        }

        static void Play(string group, Transform source, bool follow, float volume, float? pitch, float delay, string variation)
        {
            if (string.IsNullOrEmpty(group))
            {
                return;
            }
            // Master Audio can let the earlier sound go on while the same group plays again from
            // that transform, as far as its voices allow. Here the earlier entry is dropped.
            Playing.RemoveAll(s => ((object)s.Source != null && s.Source == null) || (s.Group == group && (object)s.Source == source));
            Playing.Add(new Sound { Group = group, Source = source, Follow = follow, Position = source != null ? source.position : Vector3.zero, Volume = volume, Pitch = pitch, Delay = delay, Variation = variation });
            TimesPlayed.TryGetValue(group, out int n);
            TimesPlayed[group] = n + 1;
        }
    }

    // Kept in PlayerPrefs, as the asset does, and applied to the master volumes.
    public static class PersistentAudioSettings
    {
        public static float? MusicVolume
        {
            get { return Get("MA_MusicVolume"); }
            set { Set("MA_MusicVolume", value); if (value.HasValue) MasterAudio.PlaylistMasterVolume = value.Value; }
        }

        public static float? MixerVolume
        {
            get { return Get("MA_MixerVolume"); }
            set { Set("MA_MixerVolume", value); if (value.HasValue) MasterAudio.MasterVolumeLevel = value.Value; }
        }

        static float? Get(string key)
        {
            return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetFloat(key) : (float?)null;
        }

        static void Set(string key, float? value)
        {
            if (value.HasValue)
            {
                PlayerPrefs.SetFloat(key, value.Value);
            }
            else
            {
                PlayerPrefs.DeleteKey(key);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SoundGroupAttribute : Attribute
    {
    }
}
