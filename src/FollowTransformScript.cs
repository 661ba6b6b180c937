/*
 * Makes its GameObject track another transform. It can face the target, copy chosen position axes
 * plus an offset, and copy chosen Euler angles plus an offset. It can finally sit Distance units
 * behind the target along its own forward axis. Nothing is updated until the target has moved at
 * least UpdateDistance from where it was at the last update.
 */
using UnityEngine;

public class FollowTransformScript : MonoBehaviour
{
    public Transform ToFollow;
    public bool FollowPosition = true;
    public bool FollowRotation = true;
    public bool FollowRotationX = true;
    public bool FollowRotationY = true;
    public bool FollowRotationZ = true;
    public bool FollowPositionX = true;
    public bool FollowPositionY = true;
    public bool FollowPositionZ = true;
    /// <summary>
    /// Movement threshold. With 0 the comparison never passes, so tracking runs every frame while a
    /// target is set.
    /// </summary>
    public float UpdateDistance;

    public bool FollowDistance;

    public Vector3 PositionOffset;
    public Vector3 RotationOffset;

    public bool LookAt = true;

    public float Distance;

    private Transform CTransform;
    private Vector3 LastPosition;

    private void Start()
    {
        CTransform = transform;
    }

    private void Update()
    {
        if (ToFollow != null)
        {
            // LastPosition starts at the origin, so the first update waits until the target is at
            // least UpdateDistance from (0,0,0).
            if (Vector3.Distance(LastPosition, ToFollow.transform.position) < UpdateDistance)
                return;

            LastPosition = ToFollow.transform.position;

            if (LookAt)
                CTransform.LookAt(ToFollow);

            if (FollowPosition)
            {
                Vector3 pos = CTransform.position;
                Vector3 otherPos = ToFollow.position + PositionOffset;
                if (FollowPositionX)
                    pos.x = otherPos.x;
                if (FollowPositionY)
                    pos.y = otherPos.y;
                if (FollowPositionZ)
                    pos.z = otherPos.z;
                CTransform.position = pos;
            }

            if (FollowRotation)
            {
                // An unchecked axis keeps this object's current angle. A checked axis takes the
                // target's angle plus the offset, in degrees.
                CTransform.rotation = Quaternion.Euler(FollowRotationX ? ToFollow.rotation.eulerAngles.x + RotationOffset.x : CTransform.eulerAngles.x,
                    FollowRotationY ? ToFollow.rotation.eulerAngles.y + RotationOffset.y : CTransform.eulerAngles.y,
                    FollowRotationZ ? ToFollow.rotation.eulerAngles.z + RotationOffset.z : CTransform.eulerAngles.z);
            }

            if (FollowDistance)
            {
                // This runs after the look and rotation steps, so forward already reflects them,
                // and it replaces the position copied above. For example, Distance 10 places the
                // object 10 units back along its forward from the target, ignoring PositionOffset.
                CTransform.position = ToFollow.transform.position - (Distance * CTransform.forward);
            }
        }
    }
}
