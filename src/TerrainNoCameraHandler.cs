/*
 * Handler for running without a camera: Init still builds the container, but DoUpdate does nothing
 * and IsUsingCamera returns false.
 */
using UnityEngine;

public class TerrainNoCameraHandler : ITerrainCameraHandler {
    public override void Init(TerrainManager Manager) {
        base.Init(Manager);
    }
    public override bool IsUsingCamera() {
        return false;
    }
    public override void DoUpdate(TerrainManager Manager) {
    }
}
