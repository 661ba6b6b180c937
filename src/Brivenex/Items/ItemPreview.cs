using System.Collections.Generic;
using UnityEngine;
using Brivenex.City.Infrastructure.Road;
using Brivenex.TerrainEngineExpanded;

namespace Brivenex.Items {
    /// <summary>
    /// Singleton that owns the crosswalk preview and the traffic director previews.
    /// </summary>
    public class ItemPreview : MonoBehaviour {
        // Singleton instance of self
        public static ItemPreview Instance { get; private set; }

        // Traffic Director Preview Prefab
        [SerializeField]
        public GameObject preview_TrafficDirector;
        // Crosswalk Preview Prefab
        [SerializeField]
        public GameObject preview_Crosswalk;


        // Reference to current crosswalk preview spawned
        [SerializeField]
        public GameObject CurrentCrosswalkPreview;
        // Group of Traffic Director previews
        [SerializeField]
        public List<GameObject> TrafficDirectorPreviews = new List<GameObject>();

        // Event: Preview Traffic Directors
        [DoNotSerialize]
        public static event ItemPreviewEvent OnPreviewTrafficDirectors;
        public delegate void ItemPreviewEvent();


        // Awake is called when the script instance is being loaded.
        private void Awake() {
            // If singleton is not already set
            if (Instance == null) {
                // Set self as singleton
                Instance = this;
            }
            else if (this != Instance) {
                // Destroy self; singleton already exists.
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// The handler is detached in OnDisable so the static event does not keep calling a
        /// disabled or destroyed preview.
        /// </summary>
        private void OnEnable() {
            CrosswalkItem.OnRoadPiece += OnCrosswalkRoadPiece;
        }
        private void OnDisable() {
            CrosswalkItem.OnRoadPiece -= OnCrosswalkRoadPiece;
        }
        /// <summary>
        /// A null piece means no road is under the crosswalk. Intersections and existing crosswalks
        /// also get no preview.
        /// </summary>
        private void OnCrosswalkRoadPiece(Piece roadPiece) {
            if (roadPiece != null) {
                // Scene view only, marking the piece centre.
                Debug.DrawRay(roadPiece.Center, Vector3.up, Color.green);

                // If is intersection or is crosswalk
                if (roadPiece.Intersection || roadPiece.RoadType == RoadType.CROSSWALK) {
                    if (CurrentCrosswalkPreview != null) {
                        // Destroy preview
                        Destroy(CurrentCrosswalkPreview);
                    }
                }
                else {
                    if (CurrentCrosswalkPreview != null) {
                        // Apply direction
                        CurrentCrosswalkPreview.transform.position = roadPiece.Center;
                        // The yaw is UnitRotation quarter turns clockwise negated, e.g.
                        // UnitRotation 1 gives -90 degrees and 2 gives -180 degrees.
                        CurrentCrosswalkPreview.transform.eulerAngles = new Vector3(0f, roadPiece.UnitRotation * -90f, 0f);
                    }
                    else {
                        // Spawn preview
                        CurrentCrosswalkPreview = Instantiate(preview_Crosswalk);
                        CurrentCrosswalkPreview.transform.position = roadPiece.Center;
                        CurrentCrosswalkPreview.transform.eulerAngles = new Vector3(0f, roadPiece.UnitRotation * -90f, 0f);
                    }
                }
            }
            else {
                if (CurrentCrosswalkPreview != null) {
                    // Destroy preview
                    Destroy(CurrentCrosswalkPreview);
                }
            }
        }

        // Attempts to fire the OnPreviewTrafficDirectors event.
        public void call_OnPreviewTrafficDirectors() {
            // Only when no previews exist yet
            if (TrafficDirectorPreviews.Count <= 0) {
                // Spawn the intitial traffic director when a click is confirmed.
                OnPreviewTrafficDirectors?.Invoke();
            }
        }
        // Add item at position
        public void add_TrafficDirector(Vector3 position, Quaternion rotation) {
            GameObject td = Instantiate(preview_TrafficDirector);
            td.transform.position = position;
            td.transform.rotation = rotation;
            TrafficDirectorPreviews.Add(td);
        }
        // Remove item at position
        public void remove_TrafficDirector(Vector3 position) {
            foreach (GameObject td in TrafficDirectorPreviews) {
                // A preview matches when all three axes round to the same integer, e.g. 2.6 and
                // 3.4 both match 3. Only the first match is removed.
                if (Mathf.RoundToInt(td.transform.position.x) == Mathf.RoundToInt(position.x)) {
                    if (Mathf.RoundToInt(td.transform.position.y) == Mathf.RoundToInt(position.y)) {
                        if (Mathf.RoundToInt(td.transform.position.z) == Mathf.RoundToInt(position.z)) {
                            TrafficDirectorPreviews.Remove(td);
                            Destroy(td);
                            // This returns right after changing the list, because continuing the
                            // foreach would throw.
                            return;
                        }
                    }
                }
            }
        }
        // Clear Item List
        public void clear_TrafficDirectors() {
            if (TrafficDirectorPreviews.Count > 0) {
                foreach (GameObject td in TrafficDirectorPreviews) {
                    Destroy(td);
                }
                TrafficDirectorPreviews.Clear();
            }
        }
    }
}
