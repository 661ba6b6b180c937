/*
 * Each LateUpdate, turns every listed transform that is in front of the main camera to face it,
 * skipping the frame when no camera is in use.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using TerrainEngine;

public class GS_Billboard : IGameObjectSpawnScript
{
    public Transform[] Transforms;

    private void LateUpdate()
    {
        if (!ITerrainCameraHandler.Instance.IsUsingCamera() || !ITerrainCameraHandler.Instance.HasCamera)
            return;

        int i = Transforms.Length-1;
        Vector3 LookAt = new Vector3();

        Transform Row;
        Transform MainCameraTransform = ITerrainCameraHandler.Instance.GetMainCameraTObject().CTransform;

        for (; i >= 0; i--)
        {
            Row = Transforms[i];
            if (MainCameraTransform.InverseTransformPoint(Row.position).z<0)
                continue;

            // Offsetting the target by the height difference puts it at the object's own height,
            // so the object turns around the vertical and never tilts.
            LookAt.y = MainCameraTransform.position.y-Row.position.y;
            Row.LookAt(MainCameraTransform.position-LookAt);
        }
    }
}
