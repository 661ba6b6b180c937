/*
 * Plays one random clip from Audios at this position on each enable; AutoDisable turns the
 * component off so the next enable replays.
 */
using UnityEngine;

public class RandomPlaySoundEventScript : MonoBehaviour
{
    public AudioClip[] Audios;
    public float Volume;
    public bool AutoDisable;

    void OnEnable()
    {
        if (Audios != null && Audios.Length > 0)
        {
            AudioClip ToPlay = Audios[Random.Range(0, Audios.Length)];
            AudioSource.PlayClipAtPoint(ToPlay, transform.position, Volume);
        }
        if (AutoDisable)
            enabled = false;
    }
}
