/*
 * Lets the player mark out an area in the world as a chain of Section components under one
 * container transform, then commits that area according to Constraints.ScanType. Enabling the
 * component builds the container and a first section, then subscribes to the static ScannerInput
 * events. Those handlers pass every input to the ScannerInputListener. The public Position, Step,
 * Stretch and Skew methods change the geometry and only set UpdateRequired. LateUpdate then
 * reapplies the slope and rebuilds each section's mesh. Each rebuild reports validity back through
 * Valid or Invalid, which raise OnValidation, or start a Scan for designs and blueprints.
 * Disabling destroys the container and the scan, and unsubscribes from the input events.
 */
using System;
using System.Collections.Generic;
using Brivenex.City.Blueprint;
using Brivenex.City.Design;
using Design = Brivenex.City.Design.Design;
using Brivenex.City.Infrastructure.Road;
using Brivenex.City.Infrastructure.Sidewalk;
using Brivenex.Data;
using Brivenex.Input;
using Brivenex.Mesh;
using Brivenex.Player;
using Brivenex.UserInterface;
using Brivenex.UserInterface.Item.Listener;
using UnityEngine;

namespace Brivenex.Equipment.Scanner
{
    [RequireComponent(typeof(ScannerInputListener))]
    public class Scanner : MonoBehaviour
    {
        #region Custom Events

        /// <summary>
        /// Signature of OnValidation; state is true when the checked area passed and false when it
        /// failed.
        /// </summary>
        public delegate void ScannerEvent(bool state);

        /// <summary>
        /// Static, so listeners need no reference to a scanner instance; it is raised from Valid,
        /// Invalid, ScanValid and ScanInvalid.
        /// </summary>
        public static event ScannerEvent OnValidation;
        #endregion

        #region Serialized Fields

        /// <summary>
        /// Index 0 is the section pushed farthest forward by StepForward; the last entry is the
        /// newest one, at the container's origin.
        /// </summary>
        [SerializeField]
        private List<Section> Sections = new List<Section>();

        /// <summary>
        /// Supplies the scan type, sizes, limits, step sizes and unit rotation; Initialize calls
        /// Start on it before the first section is built from these values.
        /// </summary>
        [SerializeField]
        public Constraints Constraints;

        [SerializeField]
        public ScannerInputListener InputListener;

        /// <summary>
        /// Dirty flag set by every edit and consumed in LateUpdate, so several edits in one frame
        /// cost a single slant and mesh rebuild.
        /// </summary>
        [SerializeField]
        public bool UpdateRequired;

        /// <summary>
        /// Parent of all section objects; moving it moves the whole area, and destroying it removes
        /// every section's GameObject with it.
        /// </summary>
        [SerializeField]
        public Transform Container;

        #endregion

        /// <summary>
        /// Grid filled by TraversePlacement: 0 means not reached, 1 a reached valid cell, 2 an
        /// invalid cell the fill touched, and 3 a valid cell on the border of the fill.
        /// </summary>
        [DoNotSerialize]
        public byte[,] Placement;

        /// <summary>
        /// Loaded from Resources the first time ScanPath needs it and reused after that; OnDisable
        /// destroys it.
        /// </summary>
        [SerializeField]
        public Scan Scan;

        /// <summary>
        /// Tilt counted in vertical steps; a positive value raises the sections and a negative one
        /// lowers them, and Slant clamps it to plus or minus (section count minus one).
        /// </summary>
        [SerializeField]
        public int Slope;

        #region Monobehaviour
        /// <summary>
        /// Initialize runs before subscribing, so the container and the first section exist before
        /// any input handler can touch them.
        /// </summary>
        private void OnEnable()
        {
            this.Initialize();

            ScannerInput.OnStepForward += this.DoStepForward;
            ScannerInput.OnStepBackward += this.DoStepBackward;
            ScannerInput.OnSideActionRight += this.DoSideActionRight;
            ScannerInput.OnSideActionLeft += this.DoSideActionLeft;
            ScannerInput.OnPositionForward += this.DoPositionForward;
            ScannerInput.OnPositionBackward += this.DoPositionBackward;
            ScannerInput.OnPositionRight += this.DoPositionRight;
            ScannerInput.OnPositionLeft += this.DoPositionLeft;
            ScannerInput.OnPositionUp += this.DoPositionUp;
            ScannerInput.OnPositionDown += this.DoPositionDown;
            ScannerInput.OnConfirm += this.DoConfirm;
            ScannerInput.OnCancel += this.DoCancel;
            ScannerInput.OnNextType += this.DoNextType;
            ScannerInput.OnPreviousType += this.DoPreviousType;

            Player.Player.Instance.Input(0F, 0F, false);
        }

        /// <summary>
        /// Sections are children of Container, so destroying it also destroys their GameObjects;
        /// the list is cleared so a later enable does not keep stale references.
        /// </summary>
        private void OnDisable()
        {
            if (Container != null)
            {
                Destroy(Container.gameObject);
            }
            this.Sections.Clear();
            InputControl.Instance.SetControllerMap();

            // The events are static, so each handler must be removed here, or a disabled scanner
            // would keep reacting to input.
            ScannerInput.OnStepForward -= this.DoStepForward;
            ScannerInput.OnStepBackward -= this.DoStepBackward;
            ScannerInput.OnSideActionRight -= this.DoSideActionRight;
            ScannerInput.OnSideActionLeft -= this.DoSideActionLeft;
            ScannerInput.OnPositionForward -= this.DoPositionForward;
            ScannerInput.OnPositionBackward -= this.DoPositionBackward;
            ScannerInput.OnPositionRight -= this.DoPositionRight;
            ScannerInput.OnPositionLeft -= this.DoPositionLeft;
            ScannerInput.OnPositionUp -= this.DoPositionUp;
            ScannerInput.OnPositionDown -= this.DoPositionDown;
            ScannerInput.OnConfirm -= this.DoConfirm;
            ScannerInput.OnCancel -= this.DoCancel;
            ScannerInput.OnNextType -= this.DoNextType;
            ScannerInput.OnPreviousType -= this.DoPreviousType;

            if (this.Scan != null)
            {
                Destroy(this.Scan.gameObject);
            }

            Player.Player.Instance.Input(0F, 0F, false);
        }

        #endregion

        /// <summary>
        /// Any leftover container is destroyed first, so re-enabling always starts from a fresh
        /// single-section area.
        /// </summary>
        private void Initialize()
        {
            if (Container != null)
            {
                Destroy(Container.gameObject);
            }

            InputControl.Instance.SetInputMethod(InputMethod.SCANNER);
            this.Constraints.Start(Player.Player.Instance.transform);

            // Only design and blueprint scans get this extra setup; every other type uses
            // Constraints as Start left them.
            if (this.Constraints.ScanType == ScanType.DESIGN)
            {
                this.Constraints.SetDesign();
            }
            else if (this.Constraints.ScanType == ScanType.BLUEPRINT)
            {
                this.Constraints.SetBlueprint();
            }

            // The container keeps an identity rotation; facing is applied instead through the
            // UnitRotation passed to every CalculateStep call.
            GameObject container = new GameObject("Scanner");
            container.transform.position = this.Constraints.InitialPosition;
            container.transform.rotation = Quaternion.identity;
            this.Container = container.transform;
            this.CreateSection();
        }

        /// <summary>
        /// Slant runs before UpdateMesh, so the meshes and validity checks use the final section
        /// heights of this frame.
        /// </summary>
        private void LateUpdate()
        {
            if (this.UpdateRequired)
            {
                this.Slant();
                this.UpdateMesh();
            }
        }

        /// <summary>
        /// Only index 0 gets the highlight. Each section's UpdateMesh also validates, so listeners
        /// get one OnValidation call per section, in list order, on every rebuild.
        /// </summary>
        private void UpdateMesh()
        {
            for (int i = 0; i < this.Sections.Count; ++i)
            {
                this.Sections[i].UpdateMesh(i == 0);
            }
            this.UpdateRequired = false;
        }

        /// <summary>
        /// New sections take the configured width and length from Constraints, not the current
        /// sizes, so a section added after stretching or skewing starts at the original dimensions.
        /// </summary>
        private void CreateSection()
        {
            // The name uses the count before adding, so sections are numbered from 0 in creation
            // order.
            GameObject go = new GameObject("Section_" + this.Sections.Count);
            go.transform.parent = this.Container;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            Section section = go.AddComponent(typeof(Section)) as Section;
            section.Initialize(this, this.Constraints.Width, this.Constraints.Length, this.Constraints.UnitRotation);
            this.Sections.Add(section);
            this.UpdateRequired = true;
        }

        #region Events
        /// <summary>
        /// The Do handlers only route input by direction; the InputListener decides what each input
        /// does.
        /// </summary>
        public void DoStepForward(bool state)
        {
            this.Step(Direction.FORWARD, state);
        }

        public void DoStepBackward(bool state)
        {
            this.Step(Direction.BACKWARD, state);
        }

        public void DoSideActionRight(bool state)
        {
            this.SideAction(Direction.RIGHT, state);
        }

        public void DoSideActionLeft(bool state)
        {
            this.SideAction(Direction.LEFT, state);
        }

        public void DoPositionForward(bool state)
        {
            this.Position(Direction.FORWARD, state);
        }

        public void DoPositionBackward(bool state)
        {
            this.Position(Direction.BACKWARD, state);
        }

        public void DoPositionRight(bool state)
        {
            this.Position(Direction.RIGHT, state);
        }

        public void DoPositionLeft(bool state)
        {
            this.Position(Direction.LEFT, state);
        }

        public void DoPositionUp(bool state)
        {
            this.Position(Direction.UP, state);
        }

        public void DoPositionDown(bool state)
        {
            this.Position(Direction.DOWN, state);
        }

        public void DoConfirm(bool state)
        {
            this.Confirm(state);
        }

        public void DoCancel(bool state)
        {
            this.Cancel(state);
        }

        public void DoNextType(bool state)
        {
        }

        public void DoPreviousType(bool state)
        {
        }
        #endregion

        #region Primary Events

        /// <summary>
        /// Acts only on a press (state true) and only while the UI allows input; the parameterless
        /// overload below does the actual commit.
        /// </summary>
        public void Confirm(bool state)
        {
            if (UIManager.instance.AllowInput() && state)
            {
                this.InputListener.Confirm(state);
            }
        }

        /// <summary>
        /// Roads and sidewalks collect the WorldCenter of each valid section, from the newest
        /// section at the container outward. For example, with three sections where index 1 is
        /// invalid, the positions are index 2 then index 0. Invalid sections are skipped and the
        /// rest are still placed.
        /// </summary>
        public void Confirm()
        {
            if (UIManager.instance.AllowInput())
            {
                if (this.Constraints.ScanType == ScanType.ROAD || this.Constraints.ScanType == ScanType.SIDEWALK)
                {
                    if (this.Constraints.ScanType == ScanType.ROAD) //roads
                    {
                        List<Vector3> positions = new List<Vector3>();  //create a list of positions
                        for (int i = this.Sections.Count - 1; i >= 0; --i)
                        {
                            if (this.Sections[i].Valid)
                                positions.Add(Sections[i].WorldCenter);
                        }
                        // After placing, EndScan switches the interface back; design and blueprint
                        // confirmations switch to the design state instead.
                        Road.Instance.Place(positions.ToArray(), this.Constraints.UnitRotation);
                        this.EndScan();
                    }else if(this.Constraints.ScanType == ScanType.SIDEWALK) //sidewalks
                    {
                        List<Vector3> positions = new List<Vector3>();
                        for (int i = this.Sections.Count - 1; i >= 0; --i)
                        {
                            if (this.Sections[i].Valid)
                                positions.Add(Sections[i].WorldCenter);
                        }
                        Sidewalk.Instance.Place(positions.ToArray(), this.Constraints.UnitRotation);
                        this.EndScan();
                    }
                }
                else if (this.Constraints.ScanType == ScanType.DESIGN)
                    this.EnterDesignMode();

                else if (this.Constraints.ScanType == ScanType.BLUEPRINT)
                    this.PlaceBlueprint();
            }
        }

        /// <summary>
        /// Unlike Confirm, cancel is forwarded on both press and release and is not gated by
        /// UIManager.AllowInput.
        /// </summary>
        public void Cancel(bool state)
        {
            this.InputListener.Cancel(state);
        }

        /// <summary>
        /// Only called after a road or sidewalk has been placed.
        /// </summary>
        public void EndScan()
        {
            UserInterface.UserInterface.Instance.SetMenuSubstate(Substate.TOOL_LASER, true);
            Player.Player.Instance.UseLaser(false);
        }

        #endregion

        #region Direct Events

        /// <summary>
        /// Directions without a case are ignored.
        /// </summary>
        public void Position(Direction direction, bool state)
        {
            switch (direction)
            {
                case Direction.FORWARD:
                    this.InputListener.PositionForward(state);
                    break;
                case Direction.RIGHT:
                    this.InputListener.PositionRight(state);
                    break;
                case Direction.BACKWARD:
                    this.InputListener.PositionBackward(state);
                    break;
                case Direction.LEFT:
                    this.InputListener.PositionLeft(state);
                    break;
                case Direction.UP:
                    this.InputListener.PositionUp(state);
                    break;
                case Direction.DOWN:
                    this.InputListener.PositionDown(state);
                    break;
            }
        }

        /// <summary>
        /// Only forward and backward are handled; any other direction does nothing.
        /// </summary>
        public void Step(Direction direction, bool state)
        {
            switch (direction)
            {
                case Direction.FORWARD:
                    this.InputListener.StepForward(state);
                    break;
                case Direction.BACKWARD:
                    this.InputListener.StepBackward(state);
                    break;
            }
        }

        /// <summary>
        /// Only right and left are handled; any other direction does nothing.
        /// </summary>
        public void SideAction(Direction direction, bool state)
        {
            switch (direction)
            {
                case Direction.RIGHT:
                    this.InputListener.ActionRight(state);
                    break;
                case Direction.LEFT:
                    this.InputListener.ActionLeft(state);
                    break;
            }
        }

        #endregion

        #region Position

        /// <summary>
        /// Moving the container moves every section with it. The section geometry is unchanged, but
        /// a rebuild is still requested so validity is checked at the new spot.
        /// </summary>
        public void PositionForward(bool state)
        {
            if (state && this.Container != null)
            {
                this.Container.position = Utility.CalculateStep(Direction.FORWARD, this.Container.position, this.Constraints.UnitRotation, this.Constraints.StepSize);
                this.UpdateRequired = true;
            }
        }

        public void PositionRight(bool state)
        {
            if (state && this.Container != null)
            {
                this.Container.position = Utility.CalculateStep(Direction.RIGHT, this.Container.position, this.Constraints.UnitRotation, this.Constraints.StepSize);
                this.UpdateRequired = true;
            }
        }

        public void PositionBackward(bool state)
        {
            if (state && this.Container != null)
            {
                this.Container.position = Utility.CalculateStep(Direction.BACKWARD, this.Container.position, this.Constraints.UnitRotation, this.Constraints.StepSize);
                this.UpdateRequired = true;
            }
        }

        public void PositionLeft(bool state)
        {
            if (state && this.Container != null)
            {
                this.Container.position = Utility.CalculateStep(Direction.LEFT, this.Container.position, this.Constraints.UnitRotation, this.Constraints.StepSize);
                this.UpdateRequired = true;
            }
        }

        /// <summary>
        /// Vertical moves use the per-direction step size from GetStepSize, while horizontal moves
        /// use the plain StepSize.
        /// </summary>
        public void PositionUp(bool state)
        {
            if (state && this.Container != null)
            {
                this.Container.position = Utility.CalculateStep(Direction.UP, this.Container.position, this.Constraints.UnitRotation, this.Constraints.GetStepSize(Direction.UP));
                this.UpdateRequired = true;
            }
        }

        public void PositionDown(bool state)
        {
            if (state && this.Container != null)
            {
                this.Container.position = Utility.CalculateStep(Direction.DOWN, this.Container.position, this.Constraints.UnitRotation, this.Constraints.GetStepSize(Direction.DOWN));
                this.UpdateRequired = true;
            }
        }

        #endregion

        #region Step

        /// <summary>
        /// Pushes every existing section one step forward, then adds a new one at the container's
        /// origin. For example, with SectionLimit 3 the third section can still be added from a
        /// count of 2, but at a count of 3 the press does nothing.
        /// </summary>
        public void StepForward(bool state)
        {
            if (state && this.Sections.Count < this.Constraints.SectionLimit)
            {
                for (int i = 0; i < this.Sections.Count; ++i)
                {
                    this.Sections[i].Step(Direction.FORWARD, this.Constraints.UnitRotation, this.Constraints.StepSize);
                }
                this.CreateSection();
                this.UpdateRequired = true;
            }
        }

        /// <summary>
        /// Removes the section pushed farthest forward and always keeps at least one. The remaining
        /// sections keep their offsets, since they were already placed one step apart.
        /// </summary>
        public void StepBackward(bool state)
        {
            if (state && this.Sections.Count > 1)
            {
                // The GameObject is taken before RemoveAt, because index 0 refers to the next
                // section once the list shifts.
                GameObject section = this.Sections[0].gameObject;
                this.Sections.RemoveAt(0);
                Destroy(section);
                this.UpdateRequired = true;
            }
        }

        /// <summary>
        /// Slope is not bounded here; Slant clamps it on the next LateUpdate.
        /// </summary>
        public void StepUp(bool state)
        {
            if (state)
            {
                this.Slope += 1;
                this.UpdateRequired = true;
            }
        }

        public void StepDown(bool state)
        {
            if (state)
            {
                this.Slope -= 1;
                this.UpdateRequired = true;
            }
        }

        /// <summary>
        /// Heights are first reset to 0 so the slope never accumulates across frames. Sections are
        /// then raised in decreasing amounts from index 0. For example, Slope 2 with 3 sections
        /// gives 2 steps at index 0, 1 step at index 1, and leaves index 2 level. With a single
        /// section the clamp range is 0 to 0, so Slope is forced to 0.
        /// </summary>
        private void Slant()
        {
            this.Slope = Mathf.Clamp(this.Slope, -(this.Sections.Count - 1), this.Sections.Count - 1);
            for (int i = 0; i < this.Sections.Count; ++i)
            {
                Vector3 position = this.Sections[i].transform.localPosition;
                position.y = 0F;
                this.Sections[i].transform.localPosition = position;
            }

            if (this.Slope != 0)
            {
                Direction direction = this.Slope > 0 ? Direction.UP : Direction.DOWN;
                int stepSource = Mathf.Abs(this.Slope);

                for (int i = 0; i < this.Sections.Count; ++i)
                {
                    // The step grows with stepSource, so the section farthest forward is displaced
                    // the most.
                    this.Sections[i].Step(direction, this.Constraints.UnitRotation, this.Constraints.GetStepSize(direction) * stepSource);
                    if (stepSource != 0)
                    {
                        --stepSource;
                    }

                    if (stepSource == 0)
                    {
                        break;
                    }
                }
            }
        }

        #endregion

        #region Stretch & Skew

        /// <summary>
        /// Adds a row to each section still shorter than LengthMaximum. Sections created later
        /// start at the configured length, so lengths can differ between sections.
        /// </summary>
        public void StretchDepth(bool state)
        {
            if (state)
            {
                for (int i = 0; i < this.Sections.Count; ++i)
                {
                    if (this.Sections[i].Length < this.Constraints.LengthMaximum)
                    {
                        this.Sections[i].StretchDepth(this.Constraints.UnitRotation, this.Constraints.StepSize);
                    }
                }
                this.UpdateRequired = true;
            }
        }

        /// <summary>
        /// Removes the last row from each section longer than LengthMinimum, so no section drops to
        /// that minimum or below through this call.
        /// </summary>
        public void SkewDepth(bool state)
        {
            if (state)
            {
                for (int i = 0; i < this.Sections.Count; ++i)
                {
                    if (this.Sections[i].Length > this.Constraints.LengthMinimum)
                    {
                        this.Sections[i].SkewDepth();
                    }
                }
            }
            this.UpdateRequired = true;
        }

        /// <summary>
        /// Widens each row of every section narrower than WidthMaximum.
        /// </summary>
        public void StretchWidth(bool state)
        {
            if (state)
            {
                for (int i = 0; i < this.Sections.Count; ++i)
                {
                    if (this.Sections[i].Width < this.Constraints.WidthMaximum)
                    {
                        this.Sections[i].StretchWidth(this.Constraints.UnitRotation);
                    }
                }
                this.UpdateRequired = true;
            }
        }

        /// <summary>
        /// Narrows each row of every section wider than WidthMinimum.
        /// </summary>
        public void SkewWidth(bool state)
        {
            if (state)
            {
                for (int i = 0; i < this.Sections.Count; ++i)
                {
                    if (this.Sections[i].Width > this.Constraints.WidthMinimum)
                    {
                        this.Sections[i].SkewWidth(this.Constraints.UnitRotation);
                    }
                }
                this.UpdateRequired = true;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Called by each section whose rows all passed. For designs and blueprints this only
        /// starts a Scan of the area, and the event is raised by ScanValid or ScanInvalid. For
        /// other types the result is raised at once.
        /// </summary>
        public void Valid()
        {
            if (this.Constraints.ScanType == ScanType.DESIGN || this.Constraints.ScanType == ScanType.BLUEPRINT)
            {
                this.ScanPath();
            }
            else
            {
                if (OnValidation != null) OnValidation(true); // invokes validation event
            }
        }

        /// <summary>
        /// Row failures are reported directly for every scan type, with no scan.
        /// </summary>
        public void Invalid()
        {
            if (OnValidation != null) OnValidation(false);
        }

        public void ScanValid()
        {
            if (OnValidation != null) OnValidation(true);
        }

        /// <summary>
        /// Marks the first section invalid so its highlight turns red. The next mesh rebuild
        /// recomputes Valid from the rows and overwrites this.
        /// </summary>
        public void ScanInvalid()
        {
            this.Sections[0].Valid = false;
            if (OnValidation != null) OnValidation(false);
        }
        #endregion

        #region Design

        /// <summary>
        /// Builds a Design half a unit above the container from the first section's grid positions,
        /// then computes the placement grid and switches the interface to the design state.
        /// </summary>
        private void EnterDesignMode()
        {
            Debug.Log("<color=blue>EnterDesignMode</color>: " + Container.position);
            Vector3[,] positions = this.Sections[0].GetPositions();
            GameObject go = new GameObject("Design");

            go.transform.position = new Vector3(this.Container.position.x, this.Container.position.y + 0.5F, this.Container.position.z );
            go.transform.rotation = Quaternion.identity;
            Design d = go.AddComponent(typeof(Design)) as Design;
            d.Initialize((int)this.Constraints.UnitRotation, positions);
            CreatePlacement(positions);

            UserInterface.UserInterface.Instance.SetState(InterfaceState.DESIGN, true);
        }
        #endregion

        #region Placement

        /// <summary>
        /// The flood fill starts in the middle of the first grid dimension at index 0 of the
        /// second. For example, a 5 by 4 grid starts at (2, 0). Valid points and positions come
        /// from the same section with the same axis layout, so their indices match.
        /// </summary>
        private void CreatePlacement(Vector3[,] positions) //determine possible placements
        {
            bool[,] validPoints = this.Sections[0].GetValidPoints(); // get valid points
            int start_x = Mathf.FloorToInt(positions.GetLength(0) * 0.5F); // get lengths
            int start_z = 0;

            this.SetPlacement(validPoints, start_x, start_z); //scan

            // Border cells are added to BarrierData during the fill, so Place has to run after
            // SetPlacement.
            Design.Instance.BarrierData.Place(this.Constraints.UnitRotation, positions, this.Placement);

            // length and width are the last indices, not the counts; a 5 by 4 grid gives 4 and 3,
            // and center is the mean of its four corner positions.
            int length = positions.GetLength(0) - 1;
            int width = positions.GetLength(1) - 1;
            Vector3 center = (positions[0, 0] + positions[0, width] + positions[length, 0] + positions[length, width]) / 4.0F;
            Player.Player.Instance.CameraTarget.SetConstraints(center, length, width);
        }

        /// <summary>
        /// A new grid is allocated on each call, so every cell starts at 0 (not reached) before the
        /// fill.
        /// </summary>
        public void SetPlacement(bool[,] validPoints, int start_X, int start_Z)
        {
            Placement = new byte[validPoints.GetLength(0), validPoints.GetLength(1)];
            this.TraversePlacement(start_X, start_Z, validPoints);
        }

        /// <summary>
        /// Recursive four-way flood fill from the start cell, visiting in the order -z, +x, +z, -x.
        /// Recursion depth can grow up to the number of valid cells. For example, a 3 by 3 grid
        /// that is all valid, started at (1,0), marks every cell 3 except the centre (1,1), which
        /// stays 1 because no neighbour is missing or invalid.
        /// </summary>
        private void TraversePlacement(int index_X, int index_Z, bool[,] validPoints)
        {
            // An invalid cell is marked 2 and stops the fill there; if the start cell is invalid,
            // it is the only cell set.
            if (!validPoints[index_X, index_Z])
            {
                Placement[index_X, index_Z] = 2;
                return;
            }

            // The cell is marked before recursing, so neighbours never re-enter it.
            Placement[index_X, index_Z] = 1;

            if (index_Z > 0 && Placement[index_X, index_Z - 1] == 0)
            {
                this.TraversePlacement(index_X, index_Z - 1, validPoints);
            }

            if (index_X < validPoints.GetLength(0) - 1 && Placement[index_X + 1, index_Z] == 0)
            {
                this.TraversePlacement(index_X + 1, index_Z, validPoints);
            }

            if (index_Z < validPoints.GetLength(1) - 1 && Placement[index_X, index_Z + 1] == 0)
            {
                this.TraversePlacement(index_X, index_Z + 1, validPoints);
            }

            if (index_X > 0 && Placement[index_X - 1, index_Z] == 0)
            {
                this.TraversePlacement(index_X - 1, index_Z, validPoints);
            }

            // Each bounds test comes before its neighbour read, so the short-circuit never indexes
            // outside the grid; edge cells always count as border.
            if (index_Z == 0 || !validPoints[index_X, index_Z - 1]
                    || index_X == validPoints.GetLength(0) - 1 || !validPoints[index_X + 1, index_Z]
                    || index_Z == validPoints.GetLength(1) - 1 || !validPoints[index_X, index_Z + 1]
                    || index_X == 0 || !validPoints[index_X - 1, index_Z])
            {
                Placement[index_X, index_Z] = 3;
                Design.Instance.BarrierData.Add(new Vector2(index_X, index_Z));
            }
        }
        #endregion

        #region Scan

        /// <summary>
        /// The scanner is passed to Initialize on every call, and the scan covers the first
        /// section's length and width, starting half a unit above the container.
        /// </summary>
        private void ScanPath()
        {
            if (this.Scan == null)
            {
                this.Scan = Instantiate(Resources.Load("Tools/Scan/Scan", typeof(Scan))) as Scan;
            }

            if (this.Scan != null)
            {
                this.Scan.Initialize(this as Scanner);
                Vector3 scan_position = new Vector3(this.Container.position.x, this.Container.position.y + 0.5F, this.Container.position.z );
                this.Scan.PerformScan(scan_position, this.Constraints.UnitRotation, this.Sections[0].Length, this.Sections[0].Width);
            }
        }
        #endregion

        #region Blueprint

        /// <summary>
        /// Same setup as EnterDesignMode, but the Design is built from the blueprint that Load
        /// returns for the latest blueprint's data path.
        /// </summary>
        private void PlaceBlueprint()
        {
            Vector3[,] positions = this.Sections[0].GetPositions();
            Brivenex.City.Blueprint.Blueprint blueprint = new Brivenex.City.Blueprint.Blueprint();
            blueprint = blueprint.Load(DataManager.LatestBlueprint.Path_Data);

            if (blueprint != null)
            {
                GameObject go = new GameObject("Design");
                go.transform.position = new Vector3(this.Container.position.x, this.Container.position.y + 0.5F, this.Container.position.z );
                go.transform.rotation = Quaternion.identity;
                Design d = go.AddComponent(typeof(Design)) as Design;
                d.Initialize(blueprint, (int)this.Constraints.UnitRotation, positions);
            }
            else
            {
                // If no blueprint loads, nothing is placed and the interface state is left
                // unchanged.
                return;
            }

            this.CreatePlacement(positions);

            UserInterface.UserInterface.Instance.SetState(InterfaceState.DESIGN, true);
        }
        #endregion
    }
}
