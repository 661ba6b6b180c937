using UnityEngine;

/// <summary>
/// Mouse look while enabled: the mouse axes turn the object around Y and tilt it around X, the
/// tilt clamped to MinimumY..MaximumY.
/// </summary>
[AddComponentMenu("Camera-Control/Click Mouse Look")]
public class ClickMouseLook : MonoBehaviour
{
    public float SensitivityX = 5f;
    public float SensitivityY = 5f;
    public float MinimumY = -80f;
    public float MaximumY = 80f;
    private float RotationX;
    private float RotationY;

    void OnEnable()
    {
        Vector3 Euler = transform.localRotation.eulerAngles;
        RotationX = Euler.y;
        RotationY = Euler.x > 180f ? 360f - Euler.x : -Euler.x;
    }

    void Update()
    {
        RotationX += Input.GetAxis("Mouse X") * SensitivityX;
        RotationY = Mathf.Clamp(RotationY + Input.GetAxis("Mouse Y") * SensitivityY, MinimumY, MaximumY);
        transform.localRotation = Quaternion.Euler(-RotationY, RotationX, 0f);
    }
}
