/*
 * On each enable, either restarts Source from the beginning, with Audio as its clip when set, or,
 * with no source, plays Audio once at this position at Volume through AudioSource.PlayClipAtPoint.
 * AutoDisable then turns the component off, so enabling it again replays the sound.
 */
using UnityEngine;

public class PlaySoundEventScript : MonoBehaviour
{
    public AudioSource Source;

    public AudioClip Audio;
    public float Volume;
    public bool AutoDisable = true;

    private void OnEnable()
    {
        if (Source != null)
        {
            // Switching the source off and on stops any current playback before the restart.
            Source.enabled = false;
            Source.enabled = true;
            if (Audio != null)
                Source.clip = Audio;
            Source.priority = 0;
            Source.time = 0;
            Source.Play();
        }
        else
        {
            AudioSource.PlayClipAtPoint(Audio, transform.position, Volume);
        }

        if (AutoDisable)
            enabled = false;
    }

    private void OnDisable()
    {
        // The sound stops with its object; AutoDisable's own disabling leaves it playing.
        if (Source != null && !gameObject.activeInHierarchy)
        {
            Source.enabled = false;
        }
    }
}
