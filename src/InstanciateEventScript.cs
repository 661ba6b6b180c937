/*
 * Each time it is enabled, spawns a copy of ToInstanciate. The copy can be placed at this object's
 * position plus PositionOffset and ForwardPower units along its forward axis, rotated like this
 * object plus RotationOffset, and parented to it. AutoDisable then turns the component off, so
 * enabling it again spawns another copy.
 */
using UnityEngine;

public class InstanciateEventScript : MonoBehaviour
{
    public GameObject ToInstanciate;

    public float ForwardPower;
    public bool UseCurrentPosition = true;
    public bool UseCurrentRotation = true;
    public bool UseAsParent;
    public bool AutoDisable;

    public Vector3 PositionOffset;
    public Vector3 RotationOffset;

    /// <summary>
    /// Holds only the most recent copy.
    /// </summary>
    public GameObject CreatedObject;

    private void OnEnable()
    {
        if (ToInstanciate != null)
        {
            CreatedObject = Instantiate(ToInstanciate);
            if (UseCurrentPosition)
                CreatedObject.transform.position = transform.position + PositionOffset + transform.forward * ForwardPower;
            if (UseCurrentRotation)
                CreatedObject.transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles + RotationOffset);
            if (UseAsParent)
                CreatedObject.transform.parent = transform;
        }

        if (AutoDisable)
            enabled = false;
    }
}
