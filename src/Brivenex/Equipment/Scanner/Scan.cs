/*
 * Checks whether a scanned area can be reached by pathfinding from the player's position.
 * PerformScan fits the city's layered grid graph around the area, rebuilds the graph, finds the
 * ground under the area and starts a path request. DoScan waits until graph scanning has finished
 * before requesting the path, and OnPathComplete reports the outcome to the owning Scanner as
 * valid or invalid. Initialize must supply the Scanner before PerformScan is called, because
 * PerformScan reads its constraints.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using Brivenex.Player;

namespace Brivenex.Equipment.Scanner
{
    public class Scan : MonoBehaviour
    {
        [SerializeField]
        public Scanner Scanner;

        [SerializeField]
        public Seeker Seeker;

        public void Initialize(Scanner scanner)
        {
            this.Scanner = scanner;
        }

        /// <summary>
        /// With no graph available, nothing further happens and the Scanner gets neither a valid
        /// nor an invalid result.
        /// </summary>
        public void PerformScan(Vector3 center, int unitRotation, int areaDepth, int areaWidth)
        {
            LayerGridGraph graph = Brivenex.City.CityControl.Instance.GetLayerGridGraph();

            if (graph != null)
            {
                switch (unitRotation)
                {
                    
                    /*
                     * 0 = N's left is +z
                     * 1 = E's left is -x
                     * 2 = S's left is -z
                     * 3 = W's left is +x
                     */
                    case 0:
                        {
                            center.y -= 5.0f;
                            // The center is shifted half the depth minus one unit along the facing
                            // axis and lowered 5 units. For example, a depth of 7 moves it 7 * 0.5
                            // - 1 = 2.5 units. Any rotation other than 0 to 3 leaves the center
                            // unchanged.
                            center.z += (float)(areaDepth * 0.5f) - 1.0f;
                            break;
                        }
                    case 1:
                        {
                            center.x += (float)(areaDepth * 0.5f) - 1.0f;
                            center.y -= 5.0f;
                            break;
                        }
                    case 2:
                        {
                            center.y -= 5.0f;
                            center.z -= (float)(areaDepth * 0.5f) - 1.0f;
                            break;
                        }
                    case 3:
                        {
                            center.x -= (float)(areaDepth * 0.5f) - 1.0f;
                            center.y -= 5.0f;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

                graph.center = center;
                graph.characterHeight = 1.75f;
                graph.maxClimb = 1.0f;
                // With 0.25-unit nodes, each area unit becomes 4 nodes, plus a 16-node (4-unit)
                // margin. A width of 7 gives 44 nodes, or 11 units. Facing east or west swaps the
                // two axes.
                if (Scanner.Constraints.DirectionZ)
                {
                    graph.Width = areaWidth * 4 + 16;
                    graph.Depth = areaDepth * 4 + 16;
                }
                else
                {
                    graph.Width = areaDepth * 4 + 16;
                    graph.Depth = areaWidth * 4 + 16;
                }
                graph.nodeSize = 0.25f;
                // Called after the node counts are set; nodeSize, set on the line before, also
                // feeds the size this computes.
                graph.UpdateSizeFromWidthDepth();
                graph.mergeSpanRange = 1.0f;
                graph.collision.diameter = 0.8f;
                graph.collision.height = 1.15f;
                graph.collision.collisionOffset = 0.6f;
                graph.collision.mask = 0;
                graph.collision.mask = 671096833;
                graph.collision.heightMask = 0;
                graph.collision.heightMask = 874389761;

                AstarPath.active.Scan(); // Recalculate pathfinding graph

                // Shoot up the raycast so the path has a solid starting position
                center.y += 10.0f;

                // Shoot a ray downward to find the new position on the terrain
                if (Physics.Raycast(center, Vector3.down, out RaycastHit hit, 25.0f, 256))
                {
                    // After the -5 and +10 shifts, the ray starts 5 units above the original
                    // center and reaches 25 units down onto the mask's ground. A hit starts the
                    // path check from that point, and a miss reports the area invalid at once.
                    StartCoroutine(DoScan(hit.point));
                }
                else
                {
                    Scanner.Invalid();
                }
            }  
        }

        /// <summary>
        /// Polls once per frame until the graph rebuild started by PerformScan has finished, so the
        /// path is not planned on a graph that is still being rebuilt.
        /// </summary>
        private IEnumerator DoScan(Vector3 point)
        {
            // Make sure there's no pathfinding happening before scan 
            while (Brivenex.City.CityControl.Instance.AStarPath.isScanning)
            {
                yield return null;
            }
            
            // The path runs from the player's current position to the ground point under the
            // scanned area, and its result arrives in OnPathComplete.
            Seeker.StartPath(Brivenex.Player.Player.Instance.transform.position, point, OnPathComplete, 1);
        }

        public void OnPathComplete(Path complete)
        {
            // The area counts as valid only when the path finished without error and contains at
            // least one point; both other outcomes report invalid.
            if (!complete.error)
            {
                if (complete.path.Count > 0)
                {
                    // No blocked ground so we're valid
                    Scanner.ScanValid();
                }
                else
                {
                    Scanner.Invalid();
                }
            }
            else
            {
                Scanner.Invalid();
            }
        }
    }
}
