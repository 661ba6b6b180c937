/*
 * Turns the screen cursor into a grid-snapped world position for the city design tool, shows the
 * pending edit with a ReticleMesh or PaintMesh preview, and commits the edit to Design on input.
 * SetState picks the mode, the raycast layer mask and which helper objects are visible. Update and
 * the input callbacks then send each frame and each press to the handler for that mode. Foundation
 * and wall edits are drags: a press records InitialPosition, held frames rebuild the preview while
 * Moved is set, and release calls Interaction if the drag covered at least 0.25. Items and paint
 * act at the current raycast hit, and the Remove flag is passed along so the same gesture deletes
 * instead of adds.
 */
using System;
using Brivenex.Camera;
using Brivenex.Data;
using Brivenex.Input;
using Brivenex.Items;
using Brivenex.Mesh;
using Brivenex.UserInterface;
using UnityEngine;

namespace Brivenex.City.Design.Reticle
{
    /// <summary>
    /// Initialize must run before this component does anything else, because Update, SetState and
    /// the input handlers use ReticleMesh, PaintMesh and DesignReticle without creating them.
    /// </summary>
    public class Reticle_BAK : MonoBehaviour
    {
        /// <summary>
        /// Signature of the static OnReticleItem and OnNothing events, which ScanForItems raises.
        /// </summary>
        public delegate void ReticleEvent();

        /// <summary>
        /// Drag preview mesh. It sits on its own unparented object, so it is positioned by its
        /// vertices and not by DesignReticle.
        /// </summary>
        public ReticleMesh ReticleMesh;
        /// <summary>
        /// Surface preview shown in paint mode. It is parented under DesignReticle, so moving the
        /// reticle moves it too.
        /// </summary>
        public PaintMesh PaintMesh;
        /// <summary>
        /// Current mode. Change it through SetState so that Layers and object visibility stay
        /// consistent with it.
        /// </summary>
        public State State;
        public Transform Container;
        public Transform DesignReticle;
        public DesignPlacement Item;
        /// <summary>
        /// Mask for every cursor raycast. SetState and SetRemoveState rebuild it, and a value of 0
        /// makes all raycasts miss.
        /// </summary>
        public LayerMask Layers;
        /// <summary>
        /// Held alternate modifier. It selects the 12-vertex preview, the unoffset foundation snap,
        /// the alternate vertex layouts and diagonal foundation edits.
        /// </summary>
        public bool Alternate;
        /// <summary>
        /// When true, foundation and wall edits remove geometry, the preview uses the removal UVs,
        /// and item placement is suppressed.
        /// </summary>
        public bool Remove;
        /// <summary>
        /// Set by PositionReticle and PositionPaint when the snapped position differs from the one
        /// on the previous call. Drag handlers rebuild or repaint only when it is set.
        /// </summary>
        public bool Moved;
        /// <summary>
        /// Level region passed to ModifyWalls and ModifyWalls_Diagonal.
        /// </summary>
        public int Region;
        /// <summary>
        /// True from the first press of a drag or paint stroke until its release, or until design
        /// mode is left.
        /// </summary>
        public bool Positioning;
        /// <summary>
        /// Last snapped position. It is compared against on each update to derive Moved.
        /// </summary>
        public Vector3 TruePosition;
        /// <summary>
        /// Anchor of the current drag, captured by ResetPosition on press.
        /// </summary>
        public Vector3 InitialPosition;
        /// <summary>
        /// Cursor position in screen pixels. The mouse overload overwrites it, while the stick
        /// overload nudges it.
        /// </summary>
        public Vector3 CursorPosition;
        /// <summary>
        /// Raised by ScanForItems when the hovered item has Removal == 0. OnNothing is raised in
        /// every other case.
        /// </summary>
        public static event ReticleEvent OnReticleItem;
        public static event ReticleEvent OnNothing;

        /// <summary>
        /// Builds the helper objects: an empty root holding the Pencil prefab (Container) and the
        /// PaintMesh, plus a separate ReticleMesh object at the origin. The ReticleMesh is created
        /// before the root is moved, so only the pencil and the paint preview follow the position
        /// argument.
        /// </summary>
        public void Initialize(Vector3 position)
        {
            var reticle = new GameObject("Reticle");
            DesignReticle = reticle.transform;

            Container = Instantiate(
                Resources.Load("Design/Reticle/Pencil", typeof(Transform)),
                Vector3.zero,
                Quaternion.identity) as Transform;

            Container.parent = DesignReticle;

            reticle = new GameObject("ReticleMesh");
            reticle.transform.position = Vector3.zero;
            reticle.transform.rotation = Quaternion.identity;

            ReticleMesh = reticle.AddComponent(typeof(ReticleMesh)) as ReticleMesh;
            ReticleMesh.Initialize();
            DesignReticle.position = position;

            reticle = new GameObject("PaintMesh");
            reticle.transform.parent = DesignReticle;
            reticle.transform.localPosition = Vector3.zero;
            reticle.transform.localRotation = Quaternion.identity;

            PaintMesh = reticle.AddComponent(typeof(PaintMesh)) as PaintMesh;
            PaintMesh.Initialize();
            // The paint preview starts hidden. SetState(PAINT) and the paint hover logic turn it
            // on.
            PaintMesh.gameObject.SetActive(false);
        }

        /// <summary>
        /// Mouse actions and the interface's right action both feed Input. The left action goes
        /// through Input_Remove, so one gesture can either add or remove.
        /// </summary>
        void OnEnable()
        {
            DesignInput.OnAlternative += SetAlternate;
            DesignInput.OnMouseAction += Input;

            InterfaceInput.OnActionRight += Input;
            InterfaceInput.OnActionLeft += Input_Remove;
        }

        /// <summary>
        /// Unsubscribes the same handlers, so the static events stop calling this component. It
        /// then destroys the helper objects, which means that enabling the component again requires
        /// a new Initialize call.
        /// </summary>
        void OnDisable()
        {
            DesignInput.OnAlternative -= SetAlternate;
            DesignInput.OnMouseAction -= Input;

            InterfaceInput.OnActionRight -= Input;
            InterfaceInput.OnActionLeft -= Input_Remove;

            if (DesignReticle != null)
                Destroy(DesignReticle.gameObject);

            if (PaintMesh != null)
                Destroy(PaintMesh.gameObject);

            if (Container != null)
                Destroy(Container.gameObject);

            if (ReticleMesh != null)
                Destroy(ReticleMesh.gameObject);
        }

        /// <summary>
        /// Foundation and wall drags are fed Input(true) every frame while Positioning, so the
        /// preview follows the cursor between input events. Paint either hovers or keeps painting,
        /// and item mode hovers or moves the held item.
        /// </summary>
        void Update()
        {
            if (State == State.FOUNDATION || State == State.WALLS)
            {
                if (Positioning)
                    Input(true);
            }
            else if (State == State.PAINT)
            {
                if (Positioning == false)
                    Update_Paint();
                else
                    Input(true);
            }
            else if (State == State.ITEMS)
                Update_Items();
        }

        /// <summary>
        /// Mouse path: copies the pointer position and moves the reticle only when the pointer is
        /// not over UI.
        /// </summary>
        public void PositionCursor()
        {
            CursorPosition = UnityEngine.Input.mousePosition;

            if (UIManager.instance.DidAnyPointerHitUI() == false)
            {
                UpdateReticle();
            }
        }

        /// <summary>
        /// Stick path: each input unit moves the cursor 2 pixels, clamped to the screen. For
        /// example, x = 5 with horizontal = -3 gives 5 - 6 = -1, which clamps to 0.
        /// </summary>
        public void PositionCursor(float verticle, float horizontal)
        {
            if (UIManager.instance.DidAnyPointerHitUI() == false)
            {
                CursorPosition.x = Mathf.Clamp(CursorPosition.x + (horizontal * 2), 0, Screen.width);
                CursorPosition.y = Mathf.Clamp(CursorPosition.y + (verticle * 2), 0, Screen.height);

                UpdateReticle();
            }
        }

        /// <summary>
        /// Paint mode is skipped because Update_Paint and Input_Paint position the reticle through
        /// PositionPaint. If nothing is hit, the reticle and Moved keep their previous values.
        /// </summary>
        void UpdateReticle()
        {
            if (State == State.PAINT)
                return;

            var ray = GameCamera.Instance.Camera.ScreenPointToRay(CursorPosition);

            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, Mathf.Infinity, Layers))
            {
                if (ReticleMesh.enabled == false)
                    ReticleMesh.SetRenderState(true);

                PositionReticle(hit.point);
            }
        }

        /// <summary>
        /// Hovers in item mode. With an item held, it moves that item to the hit point; with no
        /// item held, it sphere-casts for existing items to select.
        /// </summary>
        void Update_Items()
        {
            if (UIManager.instance.DidAnyPointerHitUI() == false)
            {
                var ray = GameCamera.Instance.Camera.ScreenPointToRay(CursorPosition);

                RaycastHit hit;

                if (Physics.Raycast(ray, out hit, Mathf.Infinity, Layers))
                {
                    if (ReticleMesh.enabled == false)
                        ReticleMesh.SetRenderState(true);

                    PositionReticle(hit.point);

                    if (Item != null)
                    {
                        // Level index for the item, derived from the height of the hit.
                        int region = Design.Instance.GetLevelIndexAt(hit.point.y);

                        if (hit.collider.gameObject.layer == (int) Layer.WALL)
                        {
                            // Rotation Index
                            var rotation = Mathf.RoundToInt((Quaternion.FromToRotation(transform.forward, hit.normal) * transform.rotation).eulerAngles.y);
                            Item.SetRotation(rotation);

                            // On walls, stairs are placed with both flags set and scanned as
                            // stairs. Other items clear the last flag.
                            if (Item.Data.ItemType == ItemType.STAIRS)
                            {
                                Item.SetPosition(region, hit.point, true, true);
                                Item.ScanPlacement(region, true);
                            }
                            else
                            {
                                Item.SetPosition(region, hit.point, true, false);
                                Item.ScanPlacement(region, false);
                            }
                        }
                        else
                        {
                            // Off walls the item follows the snapped reticle, not the raw hit
                            // point, and stairs are raised by 0.5.
                            var itemPosition = DesignReticle.transform.position;

                            if (Item.Data.ItemType == ItemType.STAIRS)
                            {
                                itemPosition.y += 0.5f;
                                Item.SetPosition(region, itemPosition, false, false);
                            }
                            else
                            {
                                Item.SetPosition(region, itemPosition, false, false);
                            }
                        }
                    }
                    else
                    {
                        ScanForItems(ray);
                    }
                }
            }
        }

        /// <summary>
        /// Hover preview for paint. A hit on the PAINT layer shows the pencil, while a room or wall
        /// hit shows the PaintMesh with the selected flooring or siding and snaps it there.
        /// </summary>
        void Update_Paint()
        {
            if (UIManager.instance.DidAnyPointerHitUI() == false)
            {
                var ray = GameCamera.Instance.Camera.ScreenPointToRay(CursorPosition);

                RaycastHit hit;

                if (Physics.Raycast(ray, out hit, Mathf.Infinity, Layers))
                {
                    if (ReticleMesh.enabled == false)
                        ReticleMesh.SetRenderState(true);

                    // The PAINT layer shows the pencil; any other hit layer switches to the paint
                    // preview.
                    if (hit.collider.gameObject.layer == (int)Layer.PAINT)
                    {
                        PaintMesh.gameObject.SetActive(false);
                        Container.gameObject.SetActive(true);
                    }
                    else
                    {
                        PaintMesh.gameObject.SetActive(true);
                        Container.gameObject.SetActive(false);

                        if (hit.collider.gameObject.layer == (int)Layer.ROOM)
                            PaintMesh.SetMaterial(Design.Instance.Materials.SelectedFlooring);
                        else if (hit.collider.gameObject.layer == (int)Layer.WALL)
                            PaintMesh.SetMaterial(Design.Instance.Materials.SelectedSiding);

                        // Same rounded yaw as in item mode. PositionPaint and PaintSection use it
                        // to choose the wall side.
                        var rotation = Mathf.RoundToInt((Quaternion.FromToRotation(transform.forward, hit.normal) * transform.rotation).eulerAngles.y);
                        PositionPaint(hit.point, rotation);
                    }
                }
            }
        }

        /// <summary>
        /// Sets Remove around a normal Input call. In item mode it is set first, so a removal press
        /// cannot place the held item. In other modes Input runs with the previous value, and
        /// release clears Remove only after Interaction has committed the drag with Remove still
        /// true.
        /// </summary>
        void Input_Remove(bool state)
        {
            if (UserInterface.UserInterface.Instance.is_DesignMode() == false)
            {
                Positioning = false;
                return;
            }

            if (State == State.ITEMS)
            {
                Remove = state;
                Input(state);
            }
            else
            {
                Input(state);
                Remove = state;
            }
        }

        /// <summary>
        /// Leaving design mode clears Positioning, so a drag started earlier cannot commit on a
        /// later release.
        /// </summary>
        void Input(bool state)
        {
            if (UserInterface.UserInterface.Instance.is_DesignMode() == false)
            {
                Positioning = false;
                return;
            }

            switch (State)
            {
                case State.NONE:
                    break;
                case State.FOUNDATION:
                    Input_Foundation(state);
                    break;
                case State.WALLS:
                    Input_Wall(state);
                    break;
                case State.ITEMS:
                    // An item is placed on press only, and never while Remove is set.
                    if (state && Remove == false)
                        PlaceItem();
                    break;
                case State.PAINT:
                    Input_Paint(state);
                    break;
            }
        }

        /// <summary>
        /// Three phases. A press without a drag anchors InitialPosition and collapses the preview.
        /// A held press redraws the rectangle or diagonal outline from the anchor to the reticle
        /// when the snap position has changed. Release commits and resets.
        /// </summary>
        void Input_Foundation(bool state)
        {
            // Keeps the preview UVs in step with Remove before every phase.
            CheckMaterial();

            if (state && Positioning == false)
            {
                Positioning = true;
                ResetPosition();
            }
            else if (state && Positioning)
            {
                if (Moved)
                {
                    var position = DesignReticle.position;

                    if (Alternate)
                    {
                        // Layouts 0 and 1 are used for foundations and 2 and 3 for walls. The
                        // current corner and the anchor are passed as x/z pairs.
                        SetVertices(Utility.GetVertices(1, position.x, position.z, InitialPosition.x, InitialPosition.z));
                        ReticleMesh.UpdateMesh();
                    }
                    else
                    {
                        SetVertices(Utility.GetVertices(0, position.x, position.z, InitialPosition.x, InitialPosition.z));
                        ReticleMesh.UpdateMesh();
                    }
                }
            }
            else if (state == false && Positioning)
            {
                // Drags shorter than 0.25 are discarded, so a plain click changes nothing.
                if (CheckReticleDistance(false))
                    Interaction();

                // Collapses the preview back to a zero-size mesh and ends the drag, whether or not
                // anything was committed.
                ResetVertices();
                ReticleMesh.UpdateMesh();
                Positioning = false;
            }
        }

        /// <summary>
        /// Same press, hold and release cycle as Input_Foundation, but it uses the wall vertex
        /// layouts and, on commit, Interaction's wall branch.
        /// </summary>
        void Input_Wall(bool state)
        {
            CheckMaterial();

            if (state && Positioning == false)
            {
                Positioning = true;
                ResetPosition();
            }
            else if (state && Positioning)
            {
                if (Moved)
                {
                    if (Alternate)
                    {
                        SetVertices(Utility.GetVertices(3, DesignReticle.position.x, DesignReticle.position.z, InitialPosition.x, InitialPosition.z));
                        ReticleMesh.UpdateMesh();
                    }
                    else
                    {
                        SetVertices(Utility.GetVertices(2, DesignReticle.position.x, DesignReticle.position.z, InitialPosition.x, InitialPosition.z));
                        ReticleMesh.UpdateMesh();
                    }
                }
            }
            else if (state == false && Positioning)
            {
                if (CheckReticleDistance(false))
                    Interaction();

                ResetVertices();
                ReticleMesh.UpdateMesh();
                Positioning = false;
            }
        }

        /// <summary>
        /// Paints at the raycast hit on every press. The first press of a stroke paints
        /// immediately. Held presses paint only when PositionPaint, which runs just before, reports
        /// that the snapped cell changed, so one cell is not repainted every frame.
        /// </summary>
        void Input_Paint(bool state)
        {
            if (state)
            {
                var ray = GameCamera.Instance.Camera.ScreenPointToRay(CursorPosition);

                RaycastHit hit;

                if (Physics.Raycast(ray, out hit, Mathf.Infinity, Layers))
                {
                    if (ReticleMesh.enabled == false)
                        ReticleMesh.SetRenderState(true);

                    // A PAINT layer hit shows the pencil and paints nothing.
                    if (hit.collider.gameObject.layer == (int)Layer.PAINT)
                    {
                        PaintMesh.gameObject.SetActive(false);
                        Container.gameObject.SetActive(true);
                    }
                    else
                    {
                        PaintMesh.gameObject.SetActive(true);
                        Container.gameObject.SetActive(false);

                        if (hit.collider.gameObject.layer == (int)Layer.ROOM)
                            PaintMesh.SetMaterial(Design.Instance.Materials.SelectedFlooring);
                        else if (hit.collider.gameObject.layer == (int)Layer.WALL)
                            PaintMesh.SetMaterial(Design.Instance.Materials.SelectedSiding);

                        var rotation = Mathf.RoundToInt((Quaternion.FromToRotation(transform.forward, hit.normal) * transform.rotation).eulerAngles.y);
                        PositionPaint(hit.point, rotation);

                        if (Positioning == false && state)
                        {
                            Positioning = true;
                            PaintSection(hit.point, rotation);
                        }
                        else if (Positioning && state)
                        {
                            if (Moved)
                                PaintSection(hit.point, rotation);
                        }
                        else if (Positioning && state == false)
                            Positioning = false;
                    }
                }
            }
            else
            {
                // Release ends the stroke.
                Positioning = false;
            }
        }

        /// <summary>
        /// Outside design mode the modifier is ignored and any drag is cancelled.
        /// </summary>
        public void SetAlternate(bool state)
        {
            if (UserInterface.UserInterface.Instance.is_DesignMode() == false)
            {
                Positioning = false;
                return;
            }

            Alternate = state;
        }

        public void ToggleRemove()
        {
            Remove = !Remove;
        }

        /// <summary>
        /// Switches mode. It always discards the held item, shows the reticle root and hides the
        /// pencil and paint preview. It then turns back on what the new mode needs and sets the
        /// raycast mask.
        /// </summary>
        public void SetState(State state)
        {
            State = state;
            Layers = 0;

            if (Item != null)
            {
                Destroy(Item.gameObject);
                Item = null;
            }

            if (DesignReticle != null)
                DesignReticle.gameObject.SetActive(true);

            if (PaintMesh != null)
                PaintMesh.gameObject.SetActive(false);

            if (Container != null)
                Container.gameObject.SetActive(false);

            switch (State)
            {
                case State.NONE:
                    Layers = 0;
                    ResetReticle();
                    break;
                case State.FOUNDATION:
                    // Each layer index n contributes bit 1 << n. Foundations hit only PAINT, walls
                    // also hit ROOM, and items and paint also hit WALL.
                    Layers = 1 << (int) Layer.PAINT;

                    if (Container != null)
                        Container.gameObject.SetActive(true);
                    break;
                case State.WALLS:
                    Layers = 1 << (int)Layer.PAINT | 1 << (int)Layer.ROOM;

                    if (Container != null)
                        Container.gameObject.SetActive(true);
                    break;
                case State.ITEMS:
                    Layers = 1 << (int)Layer.PAINT | 1 << (int)Layer.ROOM | 1 << (int)Layer.WALL;
                    break;
                case State.PAINT:
                    Layers = 1 << (int)Layer.PAINT | 1 << (int)Layer.ROOM | 1 << (int)Layer.WALL;

                    // Clears any drag preview, because paint mode shows the PaintMesh instead.
                    ReticleMesh.Clear();
                    PaintMesh.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Hides the reticle and sets State to FOUNDATION directly, without SetState. After
        /// SetState(NONE), Layers therefore stays 0 and every raycast misses even though the mode
        /// reads FOUNDATION.
        /// </summary>
        public void ResetReticle()
        {
            DesignReticle.gameObject.SetActive(false);
            State = State.FOUNDATION;
            Remove = false;
            ReticleMesh.SetRenderState(false);
        }

        /// <summary>
        /// UV set false marks a removal preview and true an additive one.
        /// </summary>
        public void CheckMaterial()
        {
            if (Remove)
                ReticleMesh.SetUvs(false);
            else
                ReticleMesh.SetUvs(true);
        }

        /// <summary>
        /// Full 3D distance between the anchor and the reticle, compared with 0.25. For example,
        /// (0,0,0) to (0.25,0,0) passes, while 0.2 fails. The foundation argument does not affect
        /// the result.
        /// </summary>
        public bool CheckReticleDistance(bool foundation)
        {
            if (Vector3.Distance(InitialPosition, DesignReticle.position) >= 0.25f)
                return true;

            return false;
        }

        /// <summary>
        /// Destroys the pencil object and this component.
        /// </summary>
        public void Destroy()
        {
            Destroy(Container.gameObject);
            Destroy(this);
        }

        /// <summary>
        /// Remove mode adds the STAIRCASE layer to the mask and hides the held item. Leaving it
        /// restores the item-mode mask of PAINT, ROOM and WALL.
        /// </summary>
        public void SetRemoveState(bool state)
        {
            if (state)
            {
                Layers = 0;
                Layers = 1 << (int)Layer.STAIRCASE | 1 << (int)Layer.WALL | 1 << (int)Layer.ROOM | 1 << (int)Layer.PAINT;

                if (Item != null)
                    Item.gameObject.SetActive(false);

                Remove = true;
            }
            else
            {
                Layers = 0;
                Layers = 1 << (int)Layer.PAINT | 1 << (int)Layer.ROOM | 1 << (int)Layer.WALL;

                if (Item != null)
                    Item.gameObject.SetActive(true);

                Remove = false;
            }
        }

        /// <summary>
        /// Commits a finished drag. For walls, Alternate takes priority and selects vertex editing;
        /// otherwise a drag that IsDiagonal accepts makes diagonal walls, and any other drag makes
        /// straight walls.
        /// </summary>
        public void Interaction()
        {
            switch (State)
            {
                case State.FOUNDATION:
                    ModifyFoundation();
                    break;
                case State.WALLS:
                    if (Alternate)
                        ModifyWall(2);
                    else if (IsDiagonal())
                        ModifyWall(1);
                    else
                        ModifyWall(0);
                    break;
            }
        }

        /// <summary>
        /// Non-alternate drags commit an axis-aligned edit to the current level, but only when
        /// components 0 and 2 of preview vertices 1 and 5 both differ. Alternate drags commit a
        /// diagonal edit to level 0, computed from the preview vertices.
        /// </summary>
        void ModifyFoundation()
        {
            if (Alternate == false)
            {
                if (ReticleMesh.GetVertex(1, 0) != ReticleMesh.GetVertex(5, 0) &&
                    ReticleMesh.GetVertex(1, 2) != ReticleMesh.GetVertex(5, 2))
                {
                    Design.Instance.Modified = true;

                    // Converts both corners into Design's local space before passing them to the
                    // level.
                    var reticle = Design.Instance.transform.InverseTransformPoint(DesignReticle.position);
                    var initial = Design.Instance.transform.InverseTransformPoint(InitialPosition);

                    Design.Instance.GetLevel().
                        ModifyVertices_Straight(initial.x, reticle.x, initial.z, reticle.z, Remove);
                    Design.Instance.UpdateRequired = true;
                }
            }
            else
            {
                Design.Instance.Modified = true;

                // Each coordinate is rounded to the nearest 0.25, and some get an extra 0.25. For
                // example, 1.37 becomes Round(5.48) = 5, which gives 1.25, and 1.5 once the extra
                // 0.25 is added.
                Design.Instance.GetLevel(0).ModifyVertices_Diagonal(
                    Mathf.Round(ReticleMesh.GetVertex(3, 0) * 4) * 0.25f,
                    (Mathf.Round(ReticleMesh.GetVertex(1, 2) * 4) * 0.25f) + 0.25f,
                    Mathf.Round(ReticleMesh.GetVertex(3, 2) * 4) * 0.25f,
                    (Mathf.Round(ReticleMesh.GetVertex(5, 2) * 4) * 0.25f) + 0.25f,
                    Mathf.Round(ReticleMesh.GetVertex(7, 2) * 4) * 0.25f,
                    Remove);

                Design.Instance.UpdateRequired = true;
            }
        }

        /// <summary>
        /// 0 edits straight walls, 1 edits diagonal walls and 2 edits the level's vertices over the
        /// drag rectangle. Any other value does nothing. Each commit sets Modified and
        /// UpdateRequired on Design.
        /// </summary>
        void ModifyWall(int state)
        {
            var reticle = Design.Instance.transform.InverseTransformPoint(DesignReticle.position);
            var initial = Design.Instance.transform.InverseTransformPoint(InitialPosition);

            if (state == 0)
            {
                Design.Instance.Modified = true;

                Design.Instance.GetLevel().
                    ModifyWalls(Region, initial.x, reticle.x, initial.z, reticle.z, Remove);
                Design.Instance.UpdateRequired = true;
            }
            else if (state == 1)
            {
                Design.Instance.Modified = true;

                Design.Instance.GetLevel().
                    ModifyWalls_Diagonal(Region, initial.x, reticle.x, initial.z, reticle.z, Remove);
                Design.Instance.UpdateRequired = true;
            }
            else if (state == 2)
            {
                Design.Instance.Modified = true;

                Design.Instance.GetLevel().
                    ModifyVertices_Straight(initial.x, reticle.x, initial.z, reticle.z, Remove);
                Design.Instance.UpdateRequired = true;
            }
        }

        /// <summary>
        /// Treats the drag as diagonal when the shorter of its x and z extents is more than half
        /// the longer one. For example, extents 2 and 1.5 give 0.75, which is diagonal, while 2 and
        /// 0.8 give 0.4, which is not. Equal extents, including both zero, count as diagonal.
        /// </summary>
        bool IsDiagonal()
        {
            var reticle = new Vector3
            {
                x = DesignReticle.position.x,
                z = DesignReticle.position.z
            };

            var initial = new Vector3
            {
                x = InitialPosition.x,
                z = InitialPosition.z
            };

            float lenx;
            float lenz;

            // Both branches give the absolute difference. For example, z values of 1 and -2 give
            // |1| + |-2| = 3 = |1 - (-2)|.
            if ((reticle.z >= 0 && initial.z >= 0) || (reticle.z <= 0 && initial.z <= 0))
                lenz = Mathf.Abs(reticle.z - initial.z);
            else
                lenz = Mathf.Abs(Mathf.Abs(reticle.z) + Mathf.Abs(initial.z));

            if ((reticle.x >= 0 && initial.x >= 0) || (reticle.x <= 0 && initial.x <= 0))
                lenx = Mathf.Abs(reticle.x - initial.x);
            else
                lenx = Mathf.Abs(Mathf.Abs(reticle.x) + Mathf.Abs(initial.x));

            float diagonalState;

            if (lenx == lenz)
                diagonalState = 1;
            else
            {
                if (lenx >= lenz)
                    diagonalState = lenz / lenx;
                else
                    diagonalState = lenx / lenz;
            }

            if (diagonalState > 0.5f)
                return true;

            return false;
        }

        /// <summary>
        /// Anchors the drag at the reticle and collapses the preview onto that point.
        /// </summary>
        public void ResetPosition()
        {
            InitialPosition = DesignReticle.localPosition;
            SetVertices(InitialPosition);
        }

        /// <summary>
        /// Snaps a hit point to the 0.5 grid with Ceil. Most modes then subtract 0.25 to land on
        /// cell centres, while the alternate foundation snap stays on grid lines. For example, x =
        /// 1.3 gives Ceil(2.6) = 3, then 1.5, then 1.25 (or 1.5 with Alternate). A null position
        /// only clears Moved.
        /// </summary>
        public void PositionReticle(Vector3? position)
        {
            if (position == null)
            {
                Moved = false;
                return;
            }

            var outPosition = Vector3.zero;

            switch (State)
            {
                // NONE leaves the position at the origin.
                case State.NONE:
                    break;
                case State.FOUNDATION:

                    if (Alternate)
                    {
                        outPosition.x = Mathf.Ceil(position.Value.x * 2) * 0.5f;
                        outPosition.y = position.Value.y;
                        outPosition.z = Mathf.Ceil(position.Value.z * 2) * 0.5f;
                    }
                    else
                    {
                        outPosition.x = Mathf.Ceil(position.Value.x * 2) * 0.5f - 0.25f;
                        outPosition.y = position.Value.y;
                        outPosition.z = Mathf.Ceil(position.Value.z * 2) * 0.5f - 0.25f;
                    }
                    break;
                case State.WALLS:
                    outPosition.x = Mathf.Ceil(position.Value.x * 2) * 0.5f - 0.25f;
                    outPosition.y = position.Value.y;
                    outPosition.z = Mathf.Ceil(position.Value.z * 2) * 0.5f - 0.25f;
                    break;
                case State.ITEMS:
                    outPosition.x = Mathf.Ceil(position.Value.x * 2) * 0.5f - 0.25f;
                    outPosition.y = position.Value.y;
                    outPosition.z = Mathf.Ceil(position.Value.z * 2) * 0.5f - 0.25f;
                    break;
                case State.PAINT:
                    outPosition.x = Mathf.Ceil(position.Value.x * 2) * 0.5f - 0.25f;
                    outPosition.y = position.Value.y;
                    outPosition.z = Mathf.Ceil(position.Value.z * 2) * 0.5f - 0.25f;
                    break;
            }

            // Compares against the previous snap so that drag handlers act only when the snapped
            // position has changed.
            if (outPosition != TruePosition)
                Moved = true;
            else
                Moved = false;

            TruePosition = outPosition;

            if (DesignReticle != null)
                // ReSharper disable once Unity.InefficientPropertyAccess
                DesignReticle.position = outPosition;
        }

        /// <summary>
        /// Collapses the preview to a point at the origin.
        /// </summary>
        public void ResetVertices()
        {
            SetVertices(Vector3.zero);
        }

        /// <summary>
        /// Builds a zero-footprint preview: every vertex shares the point's x and z, with floor and
        /// ceiling copies 0.01 apart in height. It uses 12 vertices when Alternate is set and 8
        /// otherwise, matching the index lists that the array overload chooses by length.
        /// </summary>
        public void SetVertices(Vector3 position)
        {
            var ceiling = new Vector3(position.x, Design.Instance.GetStructureHeight() + 0.01f, position.z);
            var floor = new Vector3(position.x, Design.Instance.GetStructureHeight(), position.z);
            Vector3[] vertices;
            int[] triangles;

            if (Alternate)
            {
                vertices = new[]
                {
                    // Base
                    floor,
                    ceiling,

                    floor,
                    ceiling,

                    floor,
                    ceiling,

                    floor,
                    ceiling,

                    floor,
                    ceiling,

                    floor,
                    ceiling
                };

                // The index list refers to vertices 0–11 and must stay paired with the 12-vertex
                // array.
                triangles = new[] { 1, 3, 11, 11, 3, 5, 5, 9, 11, 9, 5, 7, 0, 11, 10, 0, 1, 11, 1, 0, 3, 0, 2, 3, 3, 2, 4, 4, 5, 3, 5, 4, 6, 6, 7, 5, 7, 6, 9, 6, 8, 9, 10, 9, 8, 10, 11, 9 };
            }
            else
            {
                vertices = new[]
                {
                    // Base
                    floor,
                    ceiling,

                    floor,
                    ceiling,

                    floor,
                    ceiling,

                    floor,
                    ceiling
                };

                // The index list refers to vertices 0–7 and must stay paired with the 8-vertex
                // array.
                triangles = new[] { 1, 3, 7, 7, 3, 5, 7, 5, 6, 6, 5, 4, 5, 3, 4, 4, 3, 2, 3, 1, 2, 2, 1, 0, 1, 7, 0, 0, 7, 6 };
            }

            ReticleMesh.Vertices = vertices;
            ReticleMesh.Triangles = triangles;
            // ReSharper disable once SimplifyConditionalTernaryExpression
            ReticleMesh.SetUvs(Remove ? false : true);
        }

        /// <summary>
        /// Chooses the index list by vertex count. Any length other than 12 gets the 8-vertex list,
        /// so callers must pass 8 or 12 vertices.
        /// </summary>
        public void SetVertices(Vector3[] vertices)
        {
            int[] triangles;

            var length = vertices.Length;

            if (length == 12)
            {
                triangles = new[] { 1, 3, 11, 11, 3, 5, 5, 9, 11, 9, 5, 7, 0, 11, 10, 0, 1, 11, 1, 0, 3, 0, 2, 3, 3, 2, 4, 4, 5, 3, 5, 4, 6, 6, 7, 5, 7, 6, 9, 6, 8, 9, 10, 9, 8, 10, 11, 9 };
            }
            else
            {
                triangles = new[] { 1, 3, 7, 7, 3, 5, 7, 5, 6, 6, 5, 4, 5, 3, 4, 4, 3, 2, 3, 1, 2, 2, 1, 0, 1, 7, 0, 0, 7, 6 };
            }

            ReticleMesh.Vertices = vertices;
            ReticleMesh.Triangles = triangles;
            // ReSharper disable once SimplifyConditionalTernaryExpression
            ReticleMesh.SetUvs(Remove ? false : true);
        }

        /// <summary>
        /// Replaces the held item. Stairs start from an empty object; any other item is
        /// instantiated from Resources at data.Path. In both cases a DesignPlacement drives the
        /// preview, and the pencil is hidden while an item is held. Null data only clears the held
        /// item.
        /// </summary>
        public void SetItem(Items.Data data)
        {
            if (Item != null)
            {
                Destroy(Item.gameObject);
                Item = null;
            }

            if (data != null)
            {
                GameObject obj;

                if (data.ItemType == ItemType.STAIRS)
                    obj = new GameObject();
                else
                    obj = Instantiate(Resources.Load(data.Path)) as GameObject;

                // ReSharper disable once PossibleNullReferenceException
                obj.name = data.Name;

                // ReSharper disable once PossibleNullReferenceException
                Item = obj.AddComponent(typeof(DesignPlacement)) as DesignPlacement;
                Item.Initialize(data);
                Container.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Commits the held preview when its placement check allows it. Stairs are rebuilt as a new
        /// Staircase copied from the preview, while other items are instantiated from their prefab.
        /// Either way the preview is reset, so the same item can be placed again.
        /// </summary>
        public void PlaceItem()
        {
            if (Item != null && Item.AllowPlacement)
            {
                if (Item.Data.ItemType == ItemType.STAIRS)
                {
                    var obj = new GameObject(Item.Data.Name);
                    obj.transform.position = Item.transform.position;
                    obj.transform.rotation = Item.transform.rotation;
                    obj.transform.localScale = Item.transform.localScale;

                    var staircase = obj.AddComponent(typeof(Items.Staircase.Staircase)) as Items.Staircase.Staircase;
                    staircase.Initialize();

                    var realCount = Item.Staircase.ActiveCount;
                    staircase.ActiveCount = realCount;

                    bool isDiagonal;

                    // The copy is built with a stair mesh only when the preview is not in its
                    // diagonal state and its mesh is valid.
                    if (Item.Staircase.DiagonalState ||
                        Item.Staircase.Mesh.IsValid() == false)
                        isDiagonal = false;
                    else
                        isDiagonal = true;

                    // Inverts the flag, so DiagonalState on the copy is false exactly when the
                    // preview's mesh is reused.
                    staircase.DiagonalState = !isDiagonal;
                    staircase.LeftState = Item.Staircase.LeftState;
                    staircase.RightState = Item.Staircase.RightState;

                    // Create sections
                    for (var i = 0; i < realCount; i++)
                    {
                        // Sections
                        staircase.Create(Item.Data.Path, Item.Data.Name);
                        staircase.Sections[i].Complete();
                    }

                    // Takes the material from the first section, so ActiveCount must be at least
                    // 1.
                    var material = staircase.Sections[0].GetComponentInChildren<Renderer>().material;

                    if (isDiagonal)
                        staircase.SetStairMesh(Item.Staircase.Mesh, material);
                    else
                        staircase.Mesh.SetMaterial(material);

                    staircase.Complete();

                    obj.layer = (int)Layer.STAIRCASE;

                    // ReSharper disable once PossibleNullReferenceException
                    var item = obj.AddComponent(typeof(Items.Design)) as Items.Design;
                    item.Initialize(Item.Data);

                    // Points every item collider, including inactive ones, at the new design item.
                    var itemColliders = item.GetComponentsInChildren<ItemCollider>(true);

                    for (var i = 0; i < itemColliders.Length; i++)
                        itemColliders[i].Parent = item;

                    Design.Instance.AddStaircase(item, staircase);
                }
                else
                {
                    // Non-stair items are loaded as an Items.Design prefab and given the preview's
                    // transform.
                    var item = Instantiate(Resources.Load(Item.Data.Path, typeof(Items.Design))) as Items.Design;
                    // ReSharper disable once PossibleNullReferenceException
                    item.Initialize(Item.Data);
                    item.transform.position = Item.transform.position;
                    item.transform.rotation = Item.transform.rotation;
                    item.transform.localScale = Item.transform.localScale;
                    Design.Instance.AddItem(item);
                }

                Item.Reset();
            }
        }

        /// <summary>
        /// Sphere-casts with radius 0.25 against the ITEM layer only. A hit whose data has Removal
        /// == 0 is selected and raises OnReticleItem. Any other outcome raises OnNothing, and a
        /// found item with nonzero Removal is explicitly deselected.
        /// </summary>
        void ScanForItems(Ray ray)
        {
            RaycastHit hit;

            if (Physics.SphereCast(ray, 0.25f, out hit, Mathf.Infinity, 1 << (int)Layer.ITEM))
            {
                var item = hit.collider.gameObject.GetComponent(typeof(Items.Item)) as Items.Item;

                if (item != null)
                {
                    var data = DataManager.GetData(item.GetKey());

                    if (data != null)
                    {
                        if (data.Removal == 0)
                        {
                            item.Select(true);
                            OnReticleItem?.Invoke();
                        }
                        else
                        {
                            item.Select(false);
                            OnNothing?.Invoke();
                        }
                    }
                    else
                        OnNothing?.Invoke();
                }
                else
                    OnNothing?.Invoke();
            }
            else
                OnNothing?.Invoke();
        }

        /// <summary>
        /// Removes the design item behind the held preview object, looked up through its Items.Item
        /// component.
        /// </summary>
        public void RemoveItem()
        {
            if (Item != null)
            {
                // ReSharper disable once PossibleNullReferenceException
                Design.Instance.RemoveItem(Item.gameObject.GetComponent(typeof(Items.Item)) as Items.Item);
            }
        }

        /// <summary>
        /// Snaps and orients the paint preview. Flooring centres it on the 0.5 cell under the hit
        /// and fits it to that block. Walls snap to the lower grid line and add a per-angle offset.
        /// Both paths update Moved and TruePosition the same way PositionReticle does.
        /// </summary>
        public void PositionPaint(Vector3 position, int rotation)
        {
            if (PaintMesh != null)
            {
                // The level is looked up slightly below the hit, so a hit exactly on a boundary
                // resolves to the level underneath.
                var region = Design.Instance.GetLevelIndexAt(position.y - 0.05f);

                var pos = position;

                if (PaintMesh.Flooring)
                {
                    // Example: x = 1.3 gives Floor(2.6) = 2, then 1.0 + 0.25 = 1.25, the centre of
                    // the cell.
                    pos.x = Mathf.Floor(position.x * 2) * 0.5f + 0.25f;
                    pos.y = position.y + 0.001f;
                    pos.z = Mathf.Floor(position.z * 2) * 0.5f + 0.25f;

                    // If no block is found, the preview keeps its previous shape.
                    var block = Design.Instance.GetBlockAt_WorldPoint(region, new Vector3(pos.x, pos.y - 0.05f, pos.z), true);

                    if (block != null)
                        PaintMesh.SetFlat(block.Value);

                    if (pos != TruePosition)
                        Moved = true;
                    else
                        Moved = false;

                    TruePosition = pos;

                    DesignReticle.position = pos;
                    DesignReticle.eulerAngles = new Vector3(0, rotation, 0);
                }
                else
                {
                    pos.x = Mathf.Floor(position.x * 2) * 0.5f;
                    pos.y = Design.Instance.GetStructureHeight_World(region) - 3;
                    pos.z = Mathf.Floor(position.z * 2) * 0.5f;

                    // The rounded yaw can be 360 as well as 0, so 360 is handled like 0. Any angle
                    // not listed keeps the bare grid position.
                    switch (rotation)
                    {
                        case 0:
                            pos.x += 0.25f;
                            pos.z += 0.001f;
                            break;
                        case 45:
                            pos.x += 0.251f;
                            pos.z += 0.251f;
                            break;
                        case 90:
                            pos.x += 0.001f;
                            pos.z += 0.25f;
                            break;
                        case 135:
                            pos.x += 0.251f;
                            pos.z += 0.249f;
                            break;
                        case 180:
                            pos.x += 0.25f;
                            pos.z -= 0.001f;
                            break;
                        case 225:
                            pos.x += 0.249f;
                            pos.z += 0.249f;
                            break;
                        case 270:
                            pos.x -= 0.001f;
                            pos.z += 0.25f;
                            break;
                        case 315:
                            pos.x += 0.25f;
                            pos.z += 0.251f;
                            break;
                        case 360:
                            pos.x += 0.25f;
                            pos.z += 0.001f;
                            break;
                    }

                    if (pos != TruePosition)
                        Moved = true;
                    else
                        Moved = false;

                    TruePosition = pos;

                    // The PaintMesh is rotated for the wall face, and the root is also turned to
                    // the same yaw.
                    PaintMesh.Rotate(rotation);

                    DesignReticle.position = pos;
                    DesignReticle.eulerAngles = new Vector3(0, rotation, 0);
                }
            }
        }

        /// <summary>
        /// Applies the selected material to one face of the block under the hit. Floors paint the
        /// top section. Walls nudge the sample point 0.25 along x or z for the four axis angles,
        /// and choose the section by angle. The level mesh is rebuilt and the design cost updated
        /// only when a block was found.
        /// </summary>
        public void PaintSection(Vector3 position, int rotation)
        {
            if (PaintMesh == null)
                return;

            var pos = position;
            var region = Design.Instance.GetLevelIndexAt(pos.y);
            int key = -1;
            Block block;
            var saved = false;

            if (PaintMesh.Flooring)
            {
                // Samples just below the surface so the lookup lands inside the block being
                // painted.
                pos.y -= 0.01f;
                key = Design.Instance.Materials.SelectedFlooring.Key;
                block = Design.Instance.GetBlockAt_WorldPoint(region, pos, true);

                if (block != null)
                {
                    block.SetSectionMaterial((int) Block.Section.TOP, key);
                    saved = true;
                }
            }
            else
            {
                key = Design.Instance.Materials.SelectedSiding.Key;

                // Only the listed angles paint, and 360 paints the same side as 0. The diagonal
                // cases sample at the hit point itself, with 225 also sampling 0.05 lower.
                switch (rotation)
                {
                    case 0:
                        pos.z -= 0.25f;
                        block = Design.Instance.GetBlockAt_WorldPoint(region, pos, true);

                        if (block != null)
                        {
                            block.SetSectionMaterial((int) Block.Section.NORTH, key);
                            saved = true;
                        }

                        break;
                    case 45:
                        block = Design.Instance.GetBlockAt_WorldPoint(region, pos, true);

                        if (block != null)
                        {
                            block.SetSectionMaterial((int) Block.Section.NORTHEAST, key);
                            saved = true;
                        }

                        break;
                    case 90:
                        pos.x -= 0.25f;
                        block = Design.Instance.GetBlockAt_WorldPoint(region, pos, true);

                        if (block != null)
                        {
                            block.SetSectionMaterial((int) Block.Section.EAST, key);
                            saved = true;
                        }

                        break;
                    case 135:
                        block = Design.Instance.GetBlockAt_WorldPoint(region, pos, true);

                        if (block != null)
                        {
                            block.SetSectionMaterial((int) Block.Section.SOUTHEAST, key);
                            saved = true;
                        }

                        break;
                    case 180:
                        pos.z += 0.25f;
                        block = Design.Instance.GetBlockAt_WorldPoint(region, pos, true);

                        if (block != null)
                        {
                            block.SetSectionMaterial((int) Block.Section.SOUTH, key);
                            saved = true;
                        }

                        break;
                    case 225:
                        pos.y -= 0.05f;
                        block = Design.Instance.GetBlockAt_WorldPoint(region, pos, true);

                        if (block != null)
                        {
                            block.SetSectionMaterial((int) Block.Section.SOUTHWEST, key);
                            saved = true;
                        }

                        break;
                    case 270:
                        pos.x += 0.25f;
                        block = Design.Instance.GetBlockAt_WorldPoint(region, pos, true);

                        if (block != null)
                        {
                            block.SetSectionMaterial((int) Block.Section.WEST, key);
                            saved = true;
                        }

                        break;
                    case 315:
                        block = Design.Instance.GetBlockAt_WorldPoint(region, pos, true);

                        if (block != null)
                        {
                            block.SetSectionMaterial((int) Block.Section.NORTHWEST, key);
                            saved = true;
                        }

                        break;
                    case 360:
                        pos.z -= 0.25f;
                        block = Design.Instance.GetBlockAt_WorldPoint(region, pos, true);

                        if (block != null)
                        {
                            block.SetSectionMaterial((int) Block.Section.NORTH, key);
                            saved = true;
                        }

                        break;
                }
            }

            // A miss on every branch leaves the mesh and cost untouched.
            if (saved)
            {
                Design.Instance.Blueprint.Levels[region].UpdateMesh();
                Design.Instance.UpdateDesignCost();
            }
        }
    }
}
