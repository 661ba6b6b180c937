/*
 * Positions a design item and checks whether it may be placed. Initialize prepares the object with
 * scan points, a single trigger box and a kinematic body. SetPosition and SetRotation move it, and
 * ScanPlacement tests each scan point against the Design grid. SetValid keeps AllowPlacement and
 * ValidPoint in step and tells the user interface whenever validity flips. The trigger handlers
 * keep Intersected as an overlap count, which ScanPlacement reads; Initialize must run before
 * scanning, since it fills Points.
 */
using UnityEngine;
using UI = Brivenex.UserInterface.UserInterface;
using System.Collections.Generic;

namespace Brivenex.Items
{
    public class DesignPlacement : MonoBehaviour
    {
        #region Instance Variables
        [SerializeField]
        public Data Data;

        /// <summary>
        /// The last position at which SetValid turned valid; it is the snap-back target.
        /// </summary>
        [SerializeField]
        public Vector3 ValidPoint;

        [SerializeField]
        public bool AllowPlacement;

        /// <summary>
        /// A count of overlapping colliders on layers 0 and 30, held between 0 and 5 by the trigger
        /// handlers. Any value above zero fails ScanPlacement.
        /// </summary>
        [SerializeField]
        public int Intersected;

        [SerializeField]
        public Transform[] Points;

        [SerializeField]
        public Staircase.Staircase Staircase;
        #endregion

        public DesignPlacement()
        {
            
        }

        /// <summary>
        /// The root is moved to the origin with no rotation before CreateScanPoints because
        /// renderer bounds are in world space, while the collider centre and the scan points are
        /// local. In that pose the two agree.
        /// </summary>
        public void Initialize(Data data)
        {
            this.Data = data;

            //Staircase
            if (this.Data.ItemType == ItemType.STAIRS)
            {
                if (Staircase == null)
                {
                    Staircase = gameObject.GetComponent(typeof(Staircase.Staircase)) as Staircase.Staircase;

                    if (Staircase == null)
                    {
                        Staircase = gameObject.AddComponent(typeof(Staircase.Staircase)) as Staircase.Staircase;
                    }
                }

                Staircase.Initialize();
                Staircase.Create(data.Path, data.Name);
            }

            //Item Root
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;

            //Children
            Transform[] children = gameObject.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < children.Length; i++)
            {
                children[i].gameObject.layer = 24;
            }

            Bounds bound = CreateScanPoints();

            AllowPlacement = false;
            SetValid(false);

            // The item's own colliders are destroyed so that only the trigger box below remains.
            // Destroy takes effect at the end of the frame.
            Collider[] colliders = gameObject.GetComponentsInChildren<Collider>(true);
            for(int i = 0; i < colliders.Length; i++)
            {
                Destroy(colliders[i]);
            }

            BoxCollider collider = gameObject.AddComponent(typeof(BoxCollider)) as BoxCollider;
            collider.isTrigger = true;
            collider.center = bound.center;
            collider.size = bound.extents * 2;

            // A kinematic Rigidbody without gravity lets the trigger box receive OnTriggerEnter
            // and OnTriggerExit while staying where code puts it.
            Rigidbody body = gameObject.AddComponent(typeof(Rigidbody)) as Rigidbody;
            body.useGravity = false;
            body.isKinematic = true;

            if (this.Data.ItemType == ItemType.STAIRS)//Staircase 45 Deg Correction
            {
                for (int i = 0; i < Points.Length; i++)
                {
                    Points[i].localEulerAngles = new Vector3(45, 0, 0);
                }
            }
        }

        public void Reset()
        {
            // A y of negative infinity puts ValidPoint infinitely far from any position, so
            // SetValid(false) cannot snap back until a new valid point is recorded.
            ValidPoint.y = float.NegativeInfinity;
            SetValid(false);
            AllowPlacement = false;
        }

        /// <summary>
        /// Builds scan points under a new container child, spread across the item's width at z =
        /// -0.25 and 0.5 apart on x, and returns the bounds it measured. With exactly one renderer
        /// its bounds are used directly; otherwise GetBounds merges them.
        /// </summary>
        private Bounds CreateScanPoints()
        {
            GameObject container = new GameObject("CONTAINER_ScanPoints");
            container.transform.parent = transform;
            container.transform.localPosition = Vector3.zero;
            container.transform.localRotation = Quaternion.identity;
            container.transform.localScale = Vector3.one;

            Bounds bounds;
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);

            if (renderers.Length == 1)
            {
                bounds = renderers[0].bounds;
            }
            else
            {
                bounds = GetBounds(renderers);
            }

            List<Transform> points = new List<Transform>();

            float x = bounds.extents.x;
            float center = bounds.center.x;

            // A half-width under 0.25 gets a single point at the centre.
            if (x < 0.25f)
            {
                points.Add(CreatePoint(container.transform, new Vector3(center, 0, -0.25f), "0"));
            }
            else
            {
                // count is the half-width in quarter units, rounded up, and its parity picks the
                // layout. For example, a half-width of 1.0 gives 4, which is even, so there are 2
                // pairs at ±0.25 and ±0.75 from centre. A half-width of 0.75 gives 3, which is
                // odd, so ceil(1.5) is 2 and points go at the centre and at ±0.5.
                int count = Mathf.CeilToInt(x * 4f);

                if (count % 2 == 0)
                {
                    count = Mathf.CeilToInt(count * 0.5f);

                    for (int i = 0; i < count; i++)
                    {
                        points.Add(CreatePoint(container.transform, new Vector3((i * 0.5f) + 0.25f + center, 0, -0.25f), "R" + i.ToString()));
                        points.Add(CreatePoint(container.transform, new Vector3((i * -0.5f) - 0.25f + center, 0, -0.25f), "L" + i.ToString()));
                    }
                }
                else
                {
                    count = Mathf.CeilToInt(count * 0.5f);

                    points.Add(CreatePoint(container.transform, new Vector3(center, 0, -0.25f), "C"));

                    for (int i = 1; i < count; i++)
                    {
                        points.Add(CreatePoint(container.transform, new Vector3((i * 0.5f) + center, 0, -0.25f), "R" + i.ToString()));
                        points.Add(CreatePoint(container.transform, new Vector3((i * -0.5f) + center, 0, -0.25f), "L" + i.ToString()));
                    }
                }
            }

            AdjustPoints(points.ToArray());
            return bounds;
        }

        /// <summary>
        /// Sets each point's local y to zero and stores the set as Points, replacing any earlier
        /// array.
        /// </summary>
        private void AdjustPoints(Transform[] array)
        {
            List<Transform> points = new List<Transform>();

            for (int i = 0; i < array.Length; i++)
            {
                Vector3 vector = array[i].localPosition;
                vector.y = 0;
                array[i].localPosition = vector;

                points.Add(array[i]);
            }

            Points = points.ToArray();
        }

        private Transform CreatePoint(Transform parent, Vector3 position, string index)
        {
            GameObject item = new GameObject("ScanPoint_" + index);
            item.transform.parent = parent;
            item.transform.localPosition = position;
            item.transform.localRotation = Quaternion.identity;
            item.transform.localScale = Vector3.one;
            return item.transform;
        }

        /// <summary>
        /// Averages the renderers' centres and grows a zero-size box there until it covers each
        /// renderer's bounds. The mean lies inside the result, so starting from it adds no extra
        /// space. With no renderers the average is 0 divided by 0, which gives NaN components.
        /// </summary>
        private Bounds GetBounds(Renderer[] renderers)
        {
            Vector3 position = Vector3.zero;
            for (int i = 0; i < renderers.Length; i++)
            {
                position += renderers[i].bounds.center;
            }

            position /= renderers.Length;

            Bounds bounds = new Bounds(position, Vector3.zero);
            for (int i = 0; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }

            return bounds;
        }

        /// <summary>
        /// Acts only when the state changes, so repeated calls with the same value send no UI
        /// callback. Going invalid within 0.25 units of ValidPoint moves the item back there and
        /// recurses once to become valid again. For example, an item valid at (2, 0, 3) that is
        /// moved to (2.1, 0, 3) and then fails returns to (2, 0, 3) and stays valid.
        /// </summary>
        public void SetValid(bool state)
        {
            if (AllowPlacement != state)
            {
                AllowPlacement = state;

                if (state)
                {
                    UI.Instance.CallOnValid();
                    ValidPoint = transform.position;
                }
                else
                {
                    UI.Instance.CallOnInvalid();

                    if (Vector3.Distance(ValidPoint, transform.position) < 0.25f)
                    {
                        transform.position = ValidPoint;
                        SetValid(true);
                    }
                }
            }
        }

        public void SetRotation(Vector3 normal)
        {
            // Rotates the object so its forward axis points along normal, then drops pitch and
            // roll so that only the yaw remains.
            Vector3 vector = (Quaternion.FromToRotation(transform.forward, normal) * transform.rotation).eulerAngles;
            vector.x = 0;
            vector.z = 0;

            transform.eulerAngles = vector;
        }

        public void SetRotation(int normal)
        {
            transform.eulerAngles = new Vector3(0, normal, 0);
        }

        /// <summary>
        /// A non-cling move, a negative index, or level 0 without foundation places the item and
        /// marks it invalid. Otherwise y is snapped to a level height, with levels 3 units apart
        /// above BaseHeight. With index 2 and BaseHeight 0, stairs go to y 6 and other items to y
        /// 3. These accepted moves leave validity to ScanPlacement.
        /// </summary>
        public void SetPosition(int index, Vector3 position, bool cling, bool allowFoundation)
        {
            if (cling)
            {
                if (index < 0)
                {
                    transform.position = position;
                    SetValid(false);
                    return;

                }
                else if (index == 0)
                {
                    if (allowFoundation)
                    {
                        position.y = Brivenex.City.Design.Design.Instance.BaseHeight;
                    }
                    else
                    {
                        transform.position = position;
                        SetValid(false);
                        return;
                    }
                }
                else
                {
                    if (Data.ItemType == ItemType.STAIRS)
                    {
                        position.y = Brivenex.City.Design.Design.Instance.BaseHeight + (3f * index);
                    }
                    else
                    {
                        position.y = Brivenex.City.Design.Design.Instance.BaseHeight + (3f * (index - 1));
                    }
                }
            }
            else
            {
                transform.position = position;
                SetValid(false);
                return;
            }

            transform.position = position;
        }

        /// <summary>
        /// Fails on level 0 without foundation, on any overlap, when there are no points, or when
        /// any point finds no block or a block of Value 0. After those checks, stairs must also
        /// pass Staircase.Scan.
        /// </summary>
        public void ScanPlacement(int levelIndex, bool allowFoundation)
        {
            if ((levelIndex == 0 && !allowFoundation) || Intersected > 0)
            {
                SetValid(false);
                return;
            }

            int length = Points.Length;

            if (length > 0)
            {
                Brivenex.City.Design.Block dataReturn = null;
                for (int i = 0; i < length; i++)
                {
                    dataReturn = Brivenex.City.Design.Design.Instance.GetBlockAt_WorldPoint(levelIndex, Points[i].position, true);

                    if (dataReturn == null)
                    {
                        SetValid(false);
                        return;
                    }
                    else
                    {
                        if (dataReturn.Value == 0)
                        {
                            SetValid(false);
                            return;
                        }
                    }

                    // A rounded yaw of 0 or 360 rejects values 4 and 5, 90 rejects 2 and 5, 180
                    // rejects 2 and 3, and 270 rejects 3 and 4. A yaw that rounds to none of
                    // these, such as 45, skips this test. For example, at yaw 90 a block of Value
                    // 5 fails.
                    switch (Mathf.RoundToInt(transform.eulerAngles.y))
                    {
                        case 0: //Up
                            if (dataReturn.Value == 4 || dataReturn.Value == 5)
                            {
                                SetValid(false);
                                return;
                            }
                            break;
                        case 90: //Right
                            if (dataReturn.Value == 2 || dataReturn.Value == 5)
                            {
                                SetValid(false);
                                return;
                            }
                            break;
                        case 180: //Down
                            if (dataReturn.Value == 2 || dataReturn.Value == 3)
                            {
                                SetValid(false);
                                return;
                            }
                            break;
                        case 270: //Left
                            if (dataReturn.Value == 3 || dataReturn.Value == 4)
                            {
                                SetValid(false);
                                return;
                            }
                            break;
                        case 360: //Up
                            if (dataReturn.Value == 4 || dataReturn.Value == 5)
                            {
                                SetValid(false);
                                return;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                SetValid(false);
                return;
            }
            
            if (Data.ItemType == ItemType.STAIRS)
            {
                if (!Staircase.Scan(Points))
                {
                    SetValid(false);
                    return;
                }
            }

            SetValid(true);
        }

        /// <summary>
        /// Only layers 0 and 30 count. The clamp caps the count at 5, so after six overlaps begin,
        /// five exits already bring it back to 0.
        /// </summary>
        private void OnTriggerEnter(Collider collider)
        {
            if (collider.gameObject.layer == 30 || collider.gameObject.layer == 0)
            {
                Intersected = Mathf.Clamp((Intersected += 1), 0, 5);
            }
        }

        private void OnTriggerExit(Collider collider)
        {
            if (collider.gameObject.layer == 30 || collider.gameObject.layer == 0)
            {
                Intersected = Mathf.Clamp((Intersected -= 1), 0, 5);
            }
        }
    }
}
