/*
 * Holds the sizing and placement limits for a scan: the scan type, a facing snapped to one of four
 * unit rotations, a starting position, a step size, and the current, minimum and maximum length
 * and width. Start derives the rotation and the starting position from a transform. It probes
 * downward for road or sidewalk pieces and snaps to them, or else to a grid. SetDesign fills the
 * size limits from the city's job rank, and SetBlueprint fills them from the latest saved
 * blueprint. Start reads ScanType and StepSize, so these must be set before it is called.
 */
using System;
using UnityEngine;
using Brivenex.Mesh;
using Brivenex.Player;
using Brivenex.City;
using Brivenex.UserInterface;
using Rewired;
using Brivenex.Data;

namespace Brivenex.Equipment.Scanner
{
    [Serializable]
    public class Constraints
    {
        [SerializeField] public ScanType ScanType;

        // Rotation
        [SerializeField] public byte UnitRotation;

        // Position
        [SerializeField] public Vector3 InitialPosition;

        // Grid
        [SerializeField] public int StepSize;

        [SerializeField]
        public int SectionLimit;

        // Length
        [SerializeField]
        public int Length;
        [SerializeField]
        public int LengthMinimum;
        [SerializeField]
        public int LengthMaximum;

        // Width
        [SerializeField]
        public int Width;
        [SerializeField]
        public int WidthMinimum;
        [SerializeField]
        public int WidthMaximum;

        [DoNotSerialize]
        public bool DirectionZ
        {
            get
            {
                // True when the facing is north or south. Scan uses this to decide which graph
                // axis gets the scan's width and which gets its depth.
                return UnitRotation == Brivenexf.UNIT_NORTH || UnitRotation == Brivenexf.UNIT_SOUTH;
            }
        }

        /// <summary>
        /// Horizontal moves use StepSize, and the default case does too. Only UP and DOWN use a
        /// fixed 0.5, which matches the half-unit height snapping in Start.
        /// </summary>
        public float GetStepSize(Direction direction)
        {
            switch (direction)
            {
                case Direction.FORWARD:
                    {
                        return StepSize;
                    }
                case Direction.RIGHT:
                    {
                        return StepSize;
                    }
                case Direction.BACKWARD:
                    {
                        return StepSize;
                    }
                case Direction.LEFT:
                    {
                        return StepSize;
                    }
                case Direction.UP:
                    {
                        return 0.5f;
                    }
                case Direction.DOWN:
                    {
                        return 0.5f;
                    }
                case Direction.OUTWARD:
                    {
                        return StepSize;
                    }
                case Direction.INWARD:
                    {
                        return StepSize;
                    }
                default:
                    {
                        return StepSize;
                    }
            }
        }

        public void Start(Transform transform)
        {
            // UnitRotation is set first because every Step call below moves relative to it.
            UnitRotation = Brivenexf.GetUnitRotation(transform.eulerAngles.y);

            // A ray starting one unit above the transform and reaching two units down looks for
            // ground beneath. If it misses, the position is snapped straight to the grid, and
            // there y is rounded to a whole unit instead of snapped to a half unit.
            RaycastHit hit;
            // If there is Infrastructure under us, we'll line it up to the closest piece
            if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out hit, 2.0f, 1966080, QueryTriggerInteraction.Ignore))
            {
                // This is only a first guess. After the branches below, x and z are rounded to the
                // nearest even value (x 7.2 gives round(3.6) = 4, then 8), and y is kept.
                Vector3 position = transform.position;

                // The branch on the hit collider's layer decides which infrastructure lookup is
                // used; this branch queries road pieces.
                if (
                hit.collider.gameObject.layer == 17
                || hit.collider.gameObject.layer == 18)
                {
                    Brivenex.City.Infrastructure.Road.Piece piece = Brivenex.City.Infrastructure.Road.Road.Instance.get_Piece(transform.position);

                    // Open space
                    if (piece == null)
                    {
                        // With no piece at this spot, x and z round to whole units and y rounds up
                        // to the next half unit. For example, (3.4, 1.2, -7.6) becomes (3,
                        // ceil(2.4) * 0.5 = 1.5, -8).
                        position = new Vector3(Mathf.Round(transform.position.x), Mathf.Ceil(transform.position.y * 2.0f) * 0.5f, Mathf.Round(transform.position.z));
                    }
                    // Snap to piece
                    else
                    {
                        // Used as is only when the piece is neither an intersection nor rotated
                        // north or east. Those cases replace it with a point stepped forward from
                        // the center.
                        position = piece.Center;

                        // For intersections just return the center
                        if (piece.Intersection)
                        {
                            // Intersections always step 6 units forward along the player's facing,
                            // whatever the piece's rotation.
                            position = Brivenexf.Step(Direction.FORWARD, piece.Center, UnitRotation, 6.0f);
                        }
                        // We are on the vertical axis (north-south)
                        else if (piece.UnitRotation == Brivenexf.UNIT_NORTH)
                        {
                            // Left
                            if (UnitRotation == Brivenexf.UNIT_NORTH || UnitRotation == Brivenexf.UNIT_SOUTH)
                            {
                                // Taken together, the four cases below step 2 units when the
                                // player faces along the road's axis and 6 units when facing
                                // across it.
                                position = Brivenexf.Step(Direction.FORWARD, piece.Center, UnitRotation, 2.0f);
                            }
                            // Right
                            else
                            {
                                position = Brivenexf.Step(Direction.FORWARD, piece.Center, UnitRotation, 6.0f);
                            }
                        }
                        // We are on the horizontal axis (east-west)
                        else if (piece.UnitRotation == Brivenexf.UNIT_EAST)
                        {
                            // Left
                            if (UnitRotation == Brivenexf.UNIT_NORTH || UnitRotation == Brivenexf.UNIT_SOUTH)
                            {
                                position = Brivenexf.Step(Direction.FORWARD, piece.Center, UnitRotation, 6.0f);
                            }
                            // Right
                            else
                            {
                                position = Brivenexf.Step(Direction.FORWARD, piece.Center, UnitRotation, 2.0f);
                            }
                        }
                    }
                }
                else if (
                hit.collider.gameObject.layer == 19
                || hit.collider.gameObject.layer == 20)
                {
                    // Sidewalk hits use the sidewalk lookup; a found piece always gives a point 2
                    // units ahead of its center, whatever the facing.
                    Brivenex.City.Infrastructure.Sidewalk.Piece piece = Brivenex.City.Infrastructure.Sidewalk.Sidewalk.Instance.get_Piece(transform.position);

                    // Open space
                    if (piece == null)
                    {
                        position = new Vector3(Mathf.Round(transform.position.x), Mathf.Ceil(transform.position.y * 2.0f) * 0.5f, Mathf.Round(transform.position.z));
                    }
                    // Snap to piece
                    else
                    {
                        position = Brivenexf.Step(Direction.FORWARD, piece.Center, UnitRotation, 2.0f);
                    }
                }
                else
                {
                    // Open ground space
                    position = new Vector3(Mathf.Round(transform.position.x), Mathf.Ceil(transform.position.y), Mathf.Round(transform.position.z));
                }



                // Snap to a larger grid
                InitialPosition = new Vector3(Mathf.Round(position.x * 0.5f) * 2.0f, position.y, Mathf.Round(position.z * 0.5f) * 2.0f);
            }
            // Nothing to align our initial position to
            else
            {
                // Snap to auto grid
                InitialPosition = new Vector3(Mathf.Round(transform.position.x * 0.5f) * 2.0f, Mathf.Round(transform.position.y), Mathf.Round(transform.position.z * 0.5f) * 2.0f);
            }

            // If we're scanning for normal roads, make sure it's a bit infront of us
            if (ScanType == ScanType.ROAD || ScanType == Brivenex.Equipment.Scanner.ScanType.SIDEWALK)
            {
                // For road and sidewalk scans, a start point within 1 unit of the player is pushed
                // one StepSize forward. A point still closer than 1 unit after snapping is the
                // typical case.
                if (Vector3.Distance(InitialPosition, transform.position) < 1.0f)
                {
                    InitialPosition = Brivenexf.Step(Direction.FORWARD, InitialPosition, UnitRotation, StepSize);
                }
            }
        }

        /// <summary>
        /// Design areas start at 7 by 7, with a minimum of 5 in each direction.
        /// </summary>
        public void SetDesign()
        {
            // Default
            Length = 7;
            LengthMinimum = 5;
            Width = 7;
            WidthMinimum = 5;

            // The maximum grows by 2 per rank and is clamped between the starting size and 21. For
            // example, rank 3 gives 5 + 6 = 11, rank 0 gives 5, which is clamped up to 7, and rank
            // 10 gives 25, which is clamped down to 21.
            LengthMaximum = Mathf.Clamp(LengthMinimum + (Brivenex.City.CityControl.Instance.Jobs.Rank * 2), Length, 21);
            WidthMaximum = Mathf.Clamp(WidthMinimum + (Brivenex.City.CityControl.Instance.Jobs.Rank * 2), Width, 21);
        }

        /// <summary>
        /// Blueprint sizes are fixed, so the current, minimum and maximum values are all set equal.
        /// </summary>
        public void SetBlueprint()
        {
            UserInterface.Blueprint.Data data = DataManager.LatestBlueprint;
            Debug.Log($"<color=cyan>SetBlueprint</color> ->: UnitRotation: {data.UnitRotation}, Width: {data.Width}, Length: {data.Length}");

            // A blueprint saved facing north or south keeps its length and width. For east or
            // west, the two are swapped so they match the grid's axes.
            if (data.UnitRotation == Brivenexf.UNIT_NORTH || data.UnitRotation == Brivenexf.UNIT_SOUTH)
            {
                Length = data.Length;
                LengthMinimum = data.Length;
                LengthMaximum = data.Length;

                Width = data.Width;
                WidthMinimum = data.Width;
                WidthMaximum = data.Width;
            }
            else
            {
                Length = data.Width;
                LengthMinimum = data.Width;
                LengthMaximum = data.Width;

                Width = data.Length;
                WidthMinimum = data.Length;
                WidthMaximum = data.Length;
            }
        }
    }
}
