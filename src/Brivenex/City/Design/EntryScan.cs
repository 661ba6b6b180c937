/*
 * Checks which design items the player can reach on foot, then passes the reachable items and
 * their paths to the entry-selection menu. Scan moves and resizes a layer grid graph around the
 * design area, rescans it, and starts the DoScan coroutine. DoScan waits for the graph scan to
 * finish, then asks the Seeker for one path per item. OnPathComplete is the Seeker callback; it
 * writes Path and ScanState, and DoScan polls these to learn when each request has ended and
 * whether it failed. Unreachable items are removed in place from the caller's list. DisplayPath
 * and Reset draw and clear one chosen path on the LineRenderer.
 */
namespace Brivenex.City.Design
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
	using DarkTonic.MasterAudio;
    using Brivenex.Items;
    using Brivenex.Player;
    using Brivenex.UserInterface;
    using Brivenex.UserInterface.EntrySelect;

    public class EntryScan : MonoBehaviour
    {
	    // Data
        [SerializeField]
        private Pathfinding.Path m_Path;
        [DoNotSerialize]
        public Pathfinding.Path Path { get { return m_Path; } set { m_Path = value; } }

	    // Data
        [SerializeField]
        private LineRenderer m_LineRenderer;
        [DoNotSerialize]
        public LineRenderer LineRenderer { get { return m_LineRenderer; } set { m_LineRenderer = value; } }

	    // Data
        [SerializeField]
        private Seeker m_Seeker;
        [DoNotSerialize]
        public Seeker Seeker { get { return m_Seeker; } set { m_Seeker = value; } }

	    // Data
        [SerializeField]
        private byte m_ScanState;
        [DoNotSerialize]
        public byte ScanState { get { return m_ScanState; } set { m_ScanState = value; } }

        /// <summary>
        /// With an empty list the UI lock is released at once and no scan runs. Otherwise the grid
        /// is centred near the entry side named by unitRotation, sized to the area plus a margin,
        /// rescanned, and the per-item path search is started.
        /// </summary>
        public void Scan(Vector3 center, List<DesignData> items, int unitRotation, int areaDepth, int areaWidth)
        {
            if(items.Count <= 0)
            {
                UIManager.instance.ForcedUnlock();
                return;
            }

            Pathfinding.LayerGridGraph grid = CityControl.Instance.GetLayerGridGraph();
            if(grid != null)
            {

                // The centre moves toward one side by half the area size less one unit, and is
                // also lowered by 5. For example, rotation 0 with areaDepth 10 raises center.z by
                // 4. Any value outside 0 to 3 leaves the centre unchanged, including its height.
                switch(unitRotation)
                {
                    case(0):
                    {
                        center.y -= 5;
                        center.z += (areaDepth * 0.5f) - 1;
                        break;
                    }
                    case(1):
                    {
                        center.x += (areaWidth * 0.5f) - 1;
                        center.y -= 5;
                        break;
                    }
                    case(2):
                    {
                        center.y -= 5;
                        center.z -= (areaDepth * 0.5f) - 1;
                        break;
                    }
                    case(3):
                    {
                        center.x -= (areaWidth * 0.5f) - 1;
                        center.y -= 5;
                        break;
                    }
                    default: { break; }
                }

                grid.center = center;

                grid.characterHeight = 1.75f;
                grid.maxClimb = 1f;

                // Width and Depth are node counts. At a nodeSize of 0.25 each world unit holds 4
                // nodes, so the extra 16 nodes add 2 units of margin on every side. For example,
                // areaWidth 10 gives 56 nodes, which is 14 units.
                grid.Width = areaWidth * 4 + 16;
                grid.Depth = areaDepth * 4 + 16;
                grid.nodeSize = 0.25f;
                grid.UpdateSizeFromWidthDepth();
                
                grid.mergeSpanRange = 1.0f;

                grid.collision.diameter = 0.8f;
                grid.collision.height = 1.15f;
                grid.collision.collisionOffset = 0.6f;

                // The collision mask is the set of layers whose colliders block nodes. The
                // heightMask is the set of layers the height raycast may land on.
                grid.collision.mask = (LayerMask)0;
                grid.collision.mask = (LayerMask)(
                    (1<<0) |
                    (1<<13) |
                    (1<<27) 
                );

                grid.collision.heightMask = (LayerMask)0;

                grid.collision.heightMask = (LayerMask)(
                    (1<<0) |
                    (1<<8) |
                    (1<<13) |
                    (1<<17) |
                    (1<<18) |
                    (1<<19) |
                    (1<<20) |
                    (1<<26) |
                    (1<<28)
                );

                AstarPath.active.Scan();
                
                // The coroutine starts only after the scan has been requested, so it never sends
                // path requests against the old graph.
                this.StartCoroutine(this.DoScan(items));
            }
        }

        /// <summary>
        /// For each item, a path is requested from 0.25 in front of the player to 0.25 in front of
        /// the item, and the coroutine yields every frame until OnPathComplete sets ScanState to a
        /// nonzero value. An item is dropped when its request failed or when the path ends 1 unit
        /// or more from the item; a path ending 1.2 units away, for example, removes it. The paths
        /// list stays index-aligned with the items that remain.
        /// </summary>
        private IEnumerator DoScan(List<DesignData> items)
        {
            while(CityControl.Instance.AStarPath.isScanning)
            {
                yield return null;
            }

            this.ScanState = 0;

            List<Vector3[]> paths = new List<Vector3[]>();
            int index = 0;

            while(index < items.Count)
            {
                if(index >= items.Count)
                    break;

                this.ScanState = 0;

                Vector3 startPoint = Player.Instance.transform.position + Player.Instance.transform.forward * 0.25f;
                Vector3 endPoint = items[index].DesignItem.transform.position + items[index].DesignItem.transform.forward * 0.25f;
                this.Seeker.StartPath(startPoint, endPoint, this.OnPathComplete, 1);

                while(this.ScanState == 0)
                {
                    yield return null;
                }

                // ScanState is tested first, so a failed request never reads Path, which still
                // holds the previous result.
                if(this.ScanState == 1 || Vector3.Distance(this.Path.vectorPath[this.Path.vectorPath.Count - 1], items[index].DesignItem.transform.position) >= 1f)
                {
                    // Stepping index back cancels the increment below, so the item that shifted
                    // into this slot is checked next instead of being skipped.
                    items.Remove(items[index]);
                    index--;
                }
                else
                {
                    paths.Add(this.Path.vectorPath.ToArray());
                }

                index++;
            }

            if(items.Count > 0)
            {
                // Inactive children are included in the search, so the menu is found even while
                // hidden.
                EntrySelect entrySelect = UserInterface.Instance.gameObject.GetComponentInChildren(typeof(EntrySelect), true) as EntrySelect;
                if(entrySelect != null)
                {
                    entrySelect.Populate(items, paths);

                    yield return null;
                    UIManager.instance.ForcedUnlock();
                    UserInterface.Instance.SetMenuSubstate(Substate.DESIGN_ENTRY_SELECT);
                }
                else
                {
                    UIManager.instance.ForcedUnlock();
                }
            }
            else
            {
                UIManager.instance.ForcedUnlock();
            }
        }

        /// <summary>
        /// Path is replaced only on success. A failure leaves the previous path in place and
        /// signals it through ScanState 1.
        /// </summary>
        public void OnPathComplete(Pathfinding.Path complete)
        {
            if(!complete.error)
            {
                this.Path = complete;
                this.ScanState = 2;
            }
            else
            {
                this.ScanState = 1;
            }
        }

        public void Reset()
        {
            this.LineRenderer.numPositions = 0;
        }

        /// <summary>
        /// Each point is drawn 0.5 above the path, and the line is resized to the number of points.
        /// Reset sets the count to zero, which hides the line.
        /// </summary>
        public void DisplayPath(Vector3[] path)
        {
            this.LineRenderer.numPositions = path.Length;

            for(int i = 0; i < path.Length; ++i)
            {
                Vector3 pos = path[i];
                pos.y += 0.5f;
                this.LineRenderer.SetPosition(i, pos);
            }
        }
    }
}
