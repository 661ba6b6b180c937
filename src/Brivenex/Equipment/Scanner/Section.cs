/*
 * Represents one rectangular piece of the scan area as a list of rows plus a Mesh it redraws.
 * Scanner calls Initialize, which adds or clears the Mesh and builds length rows of width blocks
 * centred on the section. Scanner's edits then move the section, add or remove rows, or widen and
 * narrow every row. UpdateMesh validates the rows and reports the result to the owning Scanner,
 * then draws the row pieces and, when asked, a highlight. GetPositions and GetValidPoints flatten
 * the rows into 2D arrays whose axis order follows Constraints.DirectionZ.
 */
using System.Collections.Generic;
using Brivenex.Mesh;
using UnityEngine;

namespace Brivenex.Equipment.Scanner
{
    public class Section : MonoBehaviour
    {
        /// <summary>
        /// The owner whose Constraints give the scan type, unit rotation and DirectionZ, and which
        /// receives the validity reports.
        /// </summary>
        [SerializeField]
        private Scanner m_Scanner;

        [SerializeField]
        private List<Row> m_Rows = new List<Row>();

        [SerializeField]
        private Brivenex.Mesh.Mesh m_Mesh;

        /// <summary>
        /// Recomputed from the rows on every UpdateMesh; Scanner.ScanInvalid can also set it to
        /// false.
        /// </summary>
        [SerializeField]
        private bool m_Valid;

        public Scanner Scanner
        {
            get
            {
                return this.m_Scanner;
            }
            set
            {
                this.m_Scanner = value;
            }
        }

        public Brivenex.Mesh.Mesh Mesh
        {
            get
            {
                return this.m_Mesh;
            }
            set
            {
                this.m_Mesh = value;
            }
        }

        public List<Row> Rows
        {
            get
            {
                return this.m_Rows;
            }
            set
            {
                this.m_Rows = value;
            }
        }

        public bool Valid
        {
            get
            {
                return this.m_Valid;
            }
            set
            {
                this.m_Valid = value;
            }
        }

        /// <summary>
        /// An existing Mesh is cleared and reused, so calling this again does not add a second Mesh
        /// component.
        /// </summary>
        public void Initialize(Scanner scanner, int width, int length, byte unitDirection)
        {
            this.Scanner = scanner;

            if (this.Mesh == null)
            {
                this.Mesh = this.gameObject.AddComponent(typeof(Brivenex.Mesh.Mesh)) as Brivenex.Mesh.Mesh;
            }
            else
            {
                this.Mesh.Clear();
            }

            if (this.Mesh != null) this.Mesh.Initialize("Tools/Materials/TransparentReticleMaterial", false, false);

            this.Create(width, length, unitDirection);
        }

        /// <summary>
        /// Rows are cleared first, so Create replaces any earlier grid. Each row begins half the
        /// width to the left of the section, and row i is i units forward. For example, width 5
        /// shifts by 2 (5/2 in integer division), while width 4 shifts by 4/2 - 0.5 = 1.5.
        /// </summary>
        public void Create(int width, int length, byte unitDirection)
        {
            this.Rows.Clear();
            Vector3 origin;

            bool widthIsEven = width % 2 == 0 ? true : false;

            for (int i = 0; i < length; ++i)
            {
                if (widthIsEven)
                {
                    origin = Utility.CalculateStep(Direction.LEFT, this.transform.localPosition, unitDirection, (width / 2) - 0.5F);
                }
                else
                {
                    origin = Utility.CalculateStep(Direction.LEFT, this.transform.localPosition, unitDirection, (width / 2));
                }

                origin = Utility.CalculateStep(Direction.FORWARD, origin, unitDirection, i);

                Row row = new Row();
                row.Initialize(this.transform, origin, width, unitDirection);
                this.Rows.Add(row);
            }
        }

        public void Step(Direction direction, byte unitDirection, int stepSize)
        {
            this.transform.localPosition = Utility.CalculateStep(direction, this.transform.localPosition, unitDirection, stepSize);
        }

        /// <summary>
        /// Float overload, used for the vertical offsets Slant computes; the int overload serves
        /// whole-step moves.
        /// </summary>
        public void Step(Direction direction, byte unitDirection, float stepSize)
        {
            this.transform.localPosition = Utility.CalculateStep(direction, this.transform.localPosition, unitDirection, stepSize);
        }

        /// <summary>
        /// Needs at least one row. The last row is sorted, then the new row starts stepSize + 0.5
        /// forward of that row's first block and takes the current Width.
        /// </summary>
        public void StretchDepth(byte unitDirection, int stepSize)
        {
            this.Rows[this.Rows.Count - 1].SortRow(unitDirection);
            Vector3 origin = Utility.CalculateStep(Direction.FORWARD, this.Rows[this.Rows.Count - 1].Blocks[0].Center, unitDirection, stepSize + 0.5F);
            Row row = new Row();
            row.Initialize(this.transform, origin, this.Width, unitDirection);
            this.Rows.Add(row);
        }

        /// <summary>
        /// Throws on an empty row list; Scanner only calls it while Length is above LengthMinimum.
        /// </summary>
        public void SkewDepth()
        {
            this.Rows.RemoveAt(this.Rows.Count - 1);
        }

        public void StretchWidth(byte unitDirection)
        {
            for (int i = 0; i < this.Rows.Count; ++i)
            {
                this.Rows[i].Stretch(this.transform, unitDirection);
            }
        }

        public void SkewWidth(byte unitDirection)
        {
            for (int i = 0; i < this.Rows.Count; ++i)
            {
                this.Rows[i].Skew(unitDirection);
            }
        }

        /// <summary>
        /// Unity's bool test on Mesh also fails for a destroyed component. Validation runs before
        /// drawing, so the highlight colour reflects this update's result.
        /// </summary>
        public void UpdateMesh(bool highlight)
        {
            if (!this.Mesh) return;
            this.IsValid();
            this.SetMeshValues();
            if (highlight)
            {
                this.Highlight();
            }
            this.Mesh.DrawMesh();
        }

        /// <summary>
        /// Only non-null rows contribute; each row chooses its pieces based on the scan type.
        /// </summary>
        public void SetMeshValues()
        {
            this.Mesh.Clear();

            List<Piece> pieces = new List<Piece>();

            for (int i = 0; i < this.Rows.Count; ++i)
            {
                if (this.Rows[i] != null)
                {
                    pieces.AddRange(this.Rows[i].GetMeshPieces(this.Scanner.Constraints.ScanType));
                }
            }

            for (int i = 0; i < pieces.Count; ++i)
            {
                this.Mesh.DrawCube(pieces[i]);
            }
        }

        /// <summary>
        /// Draws two translucent boxes: one 100 units tall over the footprint, and a flat band 100
        /// units long across the width axis whose thickness depends on the scan type. For design
        /// and blueprint, the centre moves forward by half the length plus 0.75; for example, 6
        /// rows give length 3 and a shift of 2.25.
        /// </summary>
        public void Highlight()
        {
            byte alpha = 15;
            float width = (float)this.Width / 2.0F;
            float height = 0.5F;
            float length = (float)this.Length / 2.0F;
            MeshStyle style = this.Valid ? MeshStyle.TRIANGLES_WHITE : MeshStyle.TRIANGLES_RED;
            Vector3 center = Vector3.zero;

            switch (this.Scanner.Constraints.ScanType)
            {
                case ScanType.SIDEWALK:
                    height = 0.2F;
                    center = this.WorldCenter;
                    break;
                case ScanType.ROAD:
                    height = 0.1F;
                    center = this.WorldCenter;
                    break;
                case ScanType.DESIGN:
                    height = 0.5F;
                    center = Utility.CalculateStep(Direction.FORWARD, this.WorldCenter, this.Scanner.Constraints.UnitRotation, (length / 2F) + .75F);
                    break;
                case ScanType.BLUEPRINT:
                    height = 0.5F;
                    center = Utility.CalculateStep(Direction.FORWARD, this.WorldCenter, this.Scanner.Constraints.UnitRotation, (length / 2F) + .75F);
                    break;
                case ScanType.CLEAR:
                    height = 0.5F;
                    center = this.WorldCenter;
                    break;
                default:
                    height = 0.5F;
                    center = this.transform.position;
                    break;
            }

            // DirectionZ decides whether width or length lies along the first box axis.
            if (this.Scanner.Constraints.DirectionZ)
            {
                this.Mesh.DrawCube(center, width, 100F, length, style, alpha);
            }
            else
            {
                this.Mesh.DrawCube(center, length, 100F, width, style, alpha);
            }

            alpha = 51;
            if (this.Scanner.Constraints.DirectionZ)
            {
                this.Mesh.DrawCube(center, 100F, height, length, style, alpha);
            }
            else
            {
                this.Mesh.DrawCube(center, length, height, 100F, style, alpha);
            }
        }

        /// <summary>
        /// Taken from the first row only; it is 0 when there are no rows.
        /// </summary>
        public int Width
        {
            get
            {
                if (this.Rows.Count > 0)
                {
                    return this.Rows[0].Width;
                }
                else
                {
                    return 0;
                }
            }
        }

        public int Length
        {
            get
            {
                return this.Rows.Count;
            }
        }

        public Vector3 Center
        {
            get
            {
                return this.CalculateCenter();
            }
        }

        /// <summary>
        /// The section's own world position, not the average of its rows; Confirm and Highlight use
        /// it.
        /// </summary>
        public Vector3 WorldCenter
        {
            get
            {
                return this.transform.position;
            }
        }

        /// <summary>
        /// Averages the row centres at the section's local height; with no rows, i stays 0 and the
        /// division by zero makes the components NaN.
        /// </summary>
        private Vector3 CalculateCenter()
        {
            Vector3 center = Vector3.zero;

            int i = 0;
            for (; i < this.Rows.Count; ++i)
            {
                center += this.Rows[i].CalculateCenter(this.transform.localPosition.y);
            }

            center /= i;

            return center;
        }

        /// <summary>
        /// With DirectionZ the array is [width, length], indexed [block, row]; otherwise it is
        /// [length, width], indexed [row, block]. For example, width 3 with 4 rows gives 3 by 4 in
        /// the first case and 4 by 3 in the second.
        /// </summary>
        public Vector3[,] GetPositions()
        {
            Vector3[,] positions = null;

            if (this.Scanner.Constraints.DirectionZ)
            {
                positions = new Vector3[this.Width, this.Length];

                for (int i = 0; i < this.Rows.Count; ++i)
                {
                    Vector3[] c_Positions = this.Rows[i].GetPositions();

                    for (int n = 0; n < c_Positions.Length; ++n)
                    {
                        positions[n, i] = c_Positions[n];
                    }
                }
            }
            else
            {
                positions = new Vector3[this.Length, this.Width];

                for (int i = 0; i < this.Rows.Count; ++i)
                {
                    Vector3[] c_Positions = this.Rows[i].GetPositions();

                    for (int n = 0; n < c_Positions.Length; ++n)
                    {
                        positions[i, n] = c_Positions[n];
                    }
                }
            }

            return positions;
        }

        /// <summary>
        /// Uses the same axis layout as GetPositions, so CreatePlacement can index both arrays the
        /// same way.
        /// </summary>
        public bool[,] GetValidPoints()
        {
            bool[,] validPoints = new bool[this.Width, this.Length];

            if (this.Scanner.Constraints.DirectionZ)
            {
                validPoints = new bool[this.Width, this.Length];

                for (int i = 0; i < this.Rows.Count; ++i)
                {
                    bool[] c_Positions = this.Rows[i].GetValidPoints();

                    for (int n = 0; n < c_Positions.Length; ++n)
                    {
                        validPoints[n, i] = c_Positions[n];
                    }
                }
            }
            else
            {
                validPoints = new bool[this.Length, this.Width];

                for (int i = 0; i < this.Rows.Count; ++i)
                {
                    bool[] c_Positions = this.Rows[i].GetValidPoints();

                    for (int n = 0; n < c_Positions.Length; ++n)
                    {
                        validPoints[i, n] = c_Positions[n];
                    }
                }
            }

            return validPoints;
        }

        /// <summary>
        /// Every row is checked with no early exit. The section is valid only if all rows pass, and
        /// the result is reported to the Scanner on every call.
        /// </summary>
        private void IsValid()
        {
            bool isValid = true;

            for (int i = 0; i < this.Rows.Count; ++i)
            {
                if (!this.Rows[i].IsValid()) isValid = false;
            }

            this.Valid = isValid;

            if (this.Valid)
            {
                this.Scanner.Valid();
            }
            else
            {
                this.Scanner.Invalid();
            }
        }
    }
}
