using UnityEngine;

/// <summary>
/// Spins its transform by Speed degrees a second on unscaled time, so it keeps turning on a paused
/// loading screen. Restart turns it back to where it started.
/// </summary>
public class Rotator : MonoBehaviour
{
    public Vector3 Speed = new Vector3(0f, 30f, 0f);

    private Quaternion m_StartRotation;
    private bool m_Started;

    private void Awake()
    {
        m_StartRotation = transform.localRotation;
        m_Started = true;
    }

    private void Update()
    {
        transform.Rotate(Speed * Time.unscaledDeltaTime, Space.Self);
    }

    public void Restart()
    {
        if (!m_Started)
        {
            Awake();
        }

        transform.localRotation = m_StartRotation;
    }
}
