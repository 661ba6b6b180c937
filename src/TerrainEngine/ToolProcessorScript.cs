/*
 * Defines ITerrainTool, an abstract tool activated by a key and mouse combination, and
 * ITerrainToolContainer, which groups tools, is selected by a key pair, and runs one tool at a
 * time through start, update and end. Before each of those steps the container asks its
 * ToolProcessor for a fresh raycast, so tools read StartPoint and CurrentPoint rather than casting
 * themselves. ToolProcessor must assign Processor before OnUpdate runs.
 */
namespace TerrainEngine
{
    using System;
    using UnityEngine;

    public abstract class ITerrainTool : MonoBehaviour
    {
        public KeyCode[] DownKeys;

        public KeyCode[] PressedKeys;

        /// <summary>
        /// -1 means no mouse button is required; the same holds for PressedMouse.
        /// </summary>
        public Int32 DownMouse = -1;

        public Int32 PressedMouse = -1;

        protected ITerrainTool()
            : base()
        {
        }

        /// <summary>
        /// Every configured condition must hold in the same frame, and a tool with nothing
        /// configured is never valid. With DownKeys {A} and PressedMouse 0, it is true only on the
        /// frame A goes down while mouse button 0 is held. Because down-checks only pass on the
        /// press frame, a tool that uses them stops being valid the next frame.
        /// </summary>
        public virtual Boolean IsValidKeys(ITerrainToolContainer Container)
        {
            if ((this.DownKeys == null || this.DownKeys.Length == 0) && (this.PressedKeys == null || this.PressedKeys.Length == 0) && (this.DownMouse == -1 && this.PressedMouse == -1))
            {
                return false;
            }
            if (this.DownMouse != -1 && !Input.GetMouseButtonDown(this.DownMouse))
            {
                return false;
            }
            if (this.PressedMouse != -1 && !Input.GetMouseButton(this.PressedMouse))
            {
                return false;
            }
            if (this.DownKeys != null)
            {
                for (Int32 i = this.DownKeys.Length - 1; i >= 0; i--)
                {
                    if (!Input.GetKeyDown(this.DownKeys[i]))
                    {
                        return false;
                    }
                }
            }
            if (this.PressedKeys != null)
            {
                for (Int32 j = this.PressedKeys.Length - 1; j >= 0; j--)
                {
                    if (!Input.GetKey(this.PressedKeys[j]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public abstract Boolean OnModificationStart(ITerrainToolContainer Container);

        public abstract Boolean OnModificationUpdate(ITerrainToolContainer Container);

        public abstract Boolean OnModificationEnd(ITerrainToolContainer Container);
    }

    public class ITerrainToolContainer : MonoBehaviour
    {
        [HideInInspector]
        public ToolProcessor Processor;

        public ToolInfo[] Values;

        /// <summary>
        /// Both keys must go down in the same frame; KeyCode.None skips a key, and with both None
        /// the check always passes whenever ToolProcessor tests it.
        /// </summary>
        public KeyCode DownKey0 = KeyCode.LeftControl;

        public KeyCode DownKey1 = KeyCode.Alpha1;

        public ITerrainTool[] Tools;

        public ITerrainTool CurrentTool;

        public void OnInit()
        {
        }

        public virtual void OnSelected()
        {
        }

        /// <summary>
        /// One frame can start and update a tool: the start step raycasts into StartPoint, then
        /// each active frame raycasts into CurrentPoint before OnModificationUpdate. Once the
        /// tool's keys stop matching, a last raycast precedes OnModificationEnd and the tool is
        /// released.
        /// </summary>
        public virtual void OnUpdate()
        {
            if (this.CurrentTool == null)
            {
                this.CurrentTool = this.GetValidTool();
                if (this.CurrentTool != null)
                {
                    if (this.CurrentTool.OnModificationStart(this))
                    {
                        // The raycast result is ignored, so StartPoint keeps older values if the
                        // ray misses.
                        this.Processor.GetRaycast(true);
                    }
                    else
                    {
                        // A tool that refuses to start is cleared, and the search runs again next
                        // frame.
                        this.CurrentTool = null;
                    }
                }
            }
            if (this.CurrentTool != null)
            {
                this.Processor.GetRaycast(false);
                this.CurrentTool.OnModificationUpdate(this);
            }
            if (this.CurrentTool != null && !this.CurrentTool.IsValidKeys(this))
            {
                this.Processor.GetRaycast(false);
                this.CurrentTool.OnModificationEnd(this);
                this.CurrentTool = null;
            }
        }

        public virtual void OnUnselected()
        {
        }

        public Boolean IsKeyPressed()
        {
            if (this.DownKey0 != KeyCode.None && !Input.GetKeyDown(this.DownKey0))
            {
                return false;
            }
            if (this.DownKey1 != KeyCode.None && !Input.GetKeyDown(this.DownKey1))
            {
                return false;
            }
            return true;
        }

        public ITerrainTool GetValidTool()
        {
            // Tools are checked in array order and the first valid one is returned.
            for (Int32 i = 0; i < this.Tools.Length; i++)
            {
                if (this.Tools[i].IsValidKeys(this))
                {
                    return this.Tools[i];
                }
            }
            return null;
        }

        [Serializable]
        public class ToolInfo
        {
            public Int32 Rotation;

            public KeyCode Key = KeyCode.Alpha1;

            public Int32 SizeX = 1;

            public Int32 SizeY = 1;

            public Int32 SizeZ = 1;

            public Int32 TypeId = 1;

            public Int32 TextureId = 1;

            public Single Volume = 1f;

            public VoxelModificationType ModType = VoxelModificationType.SET_TYPE_SET_VOLUME;

            public ToolInfo()
                : base()
            {
            }
        }
    }
}
