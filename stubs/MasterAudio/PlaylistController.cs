// Stand-in for Master Audio's PlaylistController (DarkTonic.MasterAudio): keeps the current playlist, whether it plays and its volume, faded over frames.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class PlaylistController : MonoBehaviour
    {
        static readonly List<PlaylistController> instances = new List<PlaylistController>();

        public string startPlaylistName;
        public float playlistVolume = 1f;
        float fadeTarget, fadeSpeed;
        bool fading;

        public static List<PlaylistController> Instances
        {
            get
            {
                instances.RemoveAll(c => c == null);
                return instances;
            }
        }

        public MasterAudio.Playlist CurrentPlaylist { get; private set; }

        public bool IsPlaying { get; private set; }

        void Awake()
        {
            instances.Add(this);
        }

        void Start()
        {
            if (CurrentPlaylist == null && !string.IsNullOrEmpty(startPlaylistName))
            {
                CurrentPlaylist = new MasterAudio.Playlist { playlistName = startPlaylistName };
                IsPlaying = true;
            }
        }

        void OnDestroy()
        {
            instances.Remove(this);
        }

        void Update()
        {
            if (fading)
            {
                playlistVolume = Mathf.MoveTowards(playlistVolume, fadeTarget, fadeSpeed * Time.deltaTime);
                fading = playlistVolume != fadeTarget;
            }
        }

        public void FadeToVolume(float targetVolume, float fadeTime)
        {
            fadeTarget = targetVolume;
            fading = fadeTime > 0f;
            if (fading)
            {
                fadeSpeed = Mathf.Abs(targetVolume - playlistVolume) / fadeTime;
            }
            else
            {
                playlistVolume = targetVolume;
            }
        }

        // There is one clip per controller here, so onlyFadingClip changes nothing.
        public void StopPlaylist(bool onlyFadingClip = false)
        {
            IsPlaying = false;
            fading = false;
        }
    }
}
