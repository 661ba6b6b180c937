/*
 * Processor that drives terrain tool containers from the main camera. Each frame a key press can
 * switch the selected ITerrainToolContainer, and the selected one gets OnUpdate. Containers call
 * GetRaycast to cast from the camera and store the hit position, normal and chunk block in
 * StartPoint or CurrentPoint.
 */
namespace TerrainEngine
{
    using System;
    using UnityEngine;

    public class ToolProcessor : IBlockProcessor
    {
        public Camera MainCamera;

        public ITerrainToolContainer[] Containers;

        public ITerrainToolContainer CurrentContainer;

        public Boolean CenterRaycast;

        [HideInInspector]
        public RaycastPoint StartPoint = new RaycastPoint();

        [HideInInspector]
        public RaycastPoint CurrentPoint = new RaycastPoint();

        public ToolProcessor()
            : base()
        {
        }

        public void Start()
        {
            // Only logs when no container is set; a non-null array is still initialised below.
            if (this.Containers == null || this.Containers.Length == 0)
            {
                Debug.LogError("TerrainEditorProcessor: No Tool Container");
            }
            if (!(this.Containers != null))
            {
                return;
            }
            for (Int32 i = 0; i < this.Containers.Length; i++)
            {
                // The back-reference is set before OnInit so containers can reach this processor
                // from then on.
                this.Containers[i].Processor = this;
                this.Containers[i].OnInit();
            }
        }

        public void Update()
        {
            // Camera.main is read again every frame; with no camera, not even the current
            // container is updated.
            this.MainCamera = Camera.main;
            if (this.MainCamera == null)
            {
                return;
            }
            if (Input.anyKeyDown)
            {
                // The first container whose key check passes wins; the previous one is unselected
                // only if different, while OnSelected runs again even when the same container is
                // pressed again.
                ITerrainToolContainer c = this.GetContainer();
                if (c != null)
                {
                    if (this.CurrentContainer != null && this.CurrentContainer != c)
                    {
                        this.CurrentContainer.OnUnselected();
                    }
                    this.CurrentContainer = c;
                    this.CurrentContainer.OnSelected();
                }
            }
            if (this.CurrentContainer != null)
            {
                this.CurrentContainer.OnUpdate();
            }
        }

        public ITerrainToolContainer GetContainer()
        {
            if (this.Containers != null)
            {
                for (Int32 i = 0; i < this.Containers.Length; i++)
                {
                    if (this.Containers[i].IsKeyPressed())
                    {
                        return this.Containers[i];
                    }
                }
            }
            return null;
        }

        public Boolean GetRaycast(Boolean IsStart)
        {
            if (this.MainCamera == null)
            {
                return false;
            }
            // Casts through the screen centre or the mouse; integer division gives (960, 540) on a
            // 1920x1080 screen.
            Ray ray = this.MainCamera.ScreenPointToRay(this.CenterRaycast ? new Vector3(Screen.width / 2, Screen.height / 2, 0) : Input.mousePosition);
            RaycastHit HitInfo;
            if (Physics.Raycast(ray, out HitInfo, 100f))
            {
                // Hits on colliders that are not terrain chunks return false and leave both points
                // unchanged.
                TerrainChunkScript Script = TerrainManager.GetGameObjectChunk(HitInfo.collider.gameObject);
                if (Script == null)
                {
                    return false;
                }
                if (IsStart)
                {
                    this.StartPoint.Position = HitInfo.point;
                    this.StartPoint.Normal = HitInfo.normal;
                    // Position and Normal are stored even when the chunk check fails; the result
                    // is whatever IsValid reports after filling Block by ref.
                    return Script.ChunkRef.IsValid(ref this.StartPoint.Block);
                }
                this.CurrentPoint.Position = HitInfo.point;
                this.CurrentPoint.Normal = HitInfo.normal;
                return Script.ChunkRef.IsValid(ref this.CurrentPoint.Block);
            }
            return false;
        }

        [Serializable]
        public class RaycastPoint
        {
            public TerrainBlock Block;

            public Vector3 Position = new Vector3();

            public Vector3 Normal = new Vector3();

            public RaycastPoint()
                : base()
            {
            }
        }
    }
}
