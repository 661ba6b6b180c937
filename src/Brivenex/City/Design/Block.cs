/*
 * Models one cell of a layered design grid: a 0.5-unit square footprint with four corner vertices
 * that can each be on or off, a state code in Value that matches the vertex pattern, and nine
 * material keys (eight edge directions plus a top floor). Some editing methods set Value and then
 * derive the vertices from it (SetValue, SetSolid, SetInactive). Others change the vertices and
 * then derive Value through CheckBlock, which keeps the two in step. Legality passes read the
 * block below, or the eight neighbours on the same level, from the shared Design.Instance grid and
 * reshape this block to fit. The state-changing methods call CheckItem with the new state and
 * world centre when Value changes, and get_Value and get_Area turn the current shape into a summed
 * material value and a footprint area.
 */
using UnityEngine;

using Brivenex.Items;
using Brivenex.Data;

using System;
using System.Xml;
using System.Xml.Serialization;

namespace Brivenex.City.Design
{
    /// <summary>
    /// Serialized both by Unity and by XmlSerializer under the root element "Block". Every computed
    /// accessor below carries XmlIgnore, so only the plain fields are written.
    /// </summary>
    [System.Serializable]
    [XmlRoot("Block")]
    public class Block {

        /// <summary>
        /// State code compared against the DesignBlock constants. CheckBlock keeps it consistent
        /// with ActiveVertices, and IsEmpty treats any value of zero or below as empty.
        /// </summary>
        [SerializeField]
        public int Value;

        /// <summary>
        /// Level, column and row locate the block in the Design grid. The Neighbour, BlockBelow and
        /// BlockAbove lookups offset these indices, so they must match the block's real slot for
        /// those lookups to find the right blocks.
        /// </summary>
        [SerializeField]
        public int LevelIndex;

        [SerializeField]
        public int ColumnIndex;

        [SerializeField]
        public int RowIndex;

		/// <summary>
		/// Excluded from XML and starts false on every new instance, so it is not kept across a
		/// save and load.
		/// </summary>
		[XmlIgnore]
        [DoNotSerialize]
        public bool Visited = false;

        /// <summary>
        /// Local-space centre, stored as three floats written as XML attributes. Center rebuilds a
        /// Vector3 from them, and every vertex position and bounds test is measured from this
        /// point.
        /// </summary>
        [SerializeField]
        [XmlAttribute("Center_X")]
        public float Center_X;

        [SerializeField]
        [XmlAttribute("Center_Y")]
        public float Center_Y;

        [SerializeField]
        [XmlAttribute("Center_Z")]
        public float Center_Z;

        /// <summary>
        /// Read only by ConformToNeighbours. Interior blocks are pushed towards solid, and
        /// non-interior blocks are cleared.
        /// </summary>
        [SerializeField]
        public bool Interior;

        /// <summary>
        /// One flag per corner: index 0 is (-x,+z), 1 is (+x,+z), 2 is (+x,-z) and 3 is (-x,-z),
        /// matching Vertex_0 to Vertex_3. The ActiveVertex accessors index it directly, so it must
        /// hold at least four entries.
        /// </summary>
        [SerializeField]
        [XmlArray("ActiveVertices")]
        [XmlArrayItem("ActiveVertex")]
        public bool[] ActiveVertices = new bool[4];

        /// <summary>
        /// Indices 0 to 7 follow the same eight directions as Neighbour_0 to Neighbour_7, and index
        /// 8 is the top floor. The accessors and the rotations index up to 8, so the array needs
        /// nine entries.
        /// </summary>
        [SerializeField]
        [XmlArray("Materials")]
        [XmlArrayItem("Material")]
        public int[] Materials = new int[9];

		#region ACCESSORS
		/// <summary>
		/// True for zero and for any negative code, not just for CLEAR.
		/// </summary>
		[XmlIgnore]
		[DoNotSerialize]
		public bool IsEmpty { get { return Value <= 0; } }

        [XmlIgnore]
        [DoNotSerialize]
        public Vector3 Center { get { return new Vector3(Center_X, Center_Y, Center_Z); } }

        /// <summary>
        /// Passes the local Center through Design.Instance's transform, so it depends on that
        /// singleton existing. CheckItem uses this position.
        /// </summary>
        [XmlIgnore]
        [DoNotSerialize]
        public Vector3 World_Center { get { return Design.Instance.transform.TransformPoint(Center); } }

        /// <summary>
        /// Each local vertex sits 0.25 from the centre on both x and z, which gives a 0.5 by 0.5
        /// square. For example, a centre of (1,0,2) puts Vertex_0 at (0.75,0,2.25) and Vertex_2 at
        /// (1.25,0,1.75).
        /// </summary>
        [XmlIgnore]
        [DoNotSerialize]
        public Vector3 Vertex_0 { get { Vector3 vertex = Center; vertex.x -= 0.25f; vertex.z += 0.25f; return vertex; } }

        [XmlIgnore]
        [DoNotSerialize()]
        public Vector3 Vertex_1 { get { Vector3 vertex = Center; vertex.x += 0.25f; vertex.z += 0.25f; return vertex; } }

        [XmlIgnore]
        [DoNotSerialize]
        public Vector3 Vertex_2 { get { Vector3 vertex = Center; vertex.x += 0.25f; vertex.z -= 0.25f; return vertex; } }

        [XmlIgnore]
        [DoNotSerialize]
        public Vector3 Vertex_3 { get { Vector3 vertex = Center; vertex.x -= 0.25f; vertex.z -= 0.25f; return vertex; } }

        /// <summary>
        /// Transforms the centre first and then adds the ±0.25 offsets in world units along the
        /// world axes, so the design transform's rotation and scale do not affect the offsets.
        /// </summary>
        [XmlIgnore]
        [DoNotSerialize]
        public Vector3 World_Vertex_0 { get { Vector3 vertex = Design.Instance.transform.TransformPoint(Center); vertex.x -= 0.25f; vertex.z += 0.25f; return vertex; } }

        [XmlIgnore]
        [DoNotSerialize]
        public Vector3 World_Vertex_1 { get { Vector3 vertex = Design.Instance.transform.TransformPoint(Center); vertex.x += 0.25f; vertex.z += 0.25f; return vertex; } }

        [XmlIgnore]
        [DoNotSerialize]
        public Vector3 World_Vertex_2 { get { Vector3 vertex = Design.Instance.transform.TransformPoint(Center); vertex.x += 0.25f; vertex.z -= 0.25f; return vertex; } }

        [XmlIgnore]
        [DoNotSerialize]
        public Vector3 World_Vertex_3 { get { Vector3 vertex = Design.Instance.transform.TransformPoint(Center); vertex.x -= 0.25f; vertex.z -= 0.25f; return vertex; } }

        /// <summary>
        /// Named views of ActiveVertices slots 0 to 3. Setting one does not update Value; callers
        /// run CheckBlock or a Set method afterwards.
        /// </summary>
        [XmlIgnore]
        [DoNotSerialize]
        public bool ActiveVertex_0 { get { return ActiveVertices[0]; } set { ActiveVertices[0] = value; } }

        [XmlIgnore]
        [DoNotSerialize]
        public bool ActiveVertex_1 { get { return ActiveVertices[1]; } set { ActiveVertices[1] = value; } }

        [XmlIgnore]
        [DoNotSerialize]
        public bool ActiveVertex_2 { get { return ActiveVertices[2]; } set { ActiveVertices[2] = value; } }

        [XmlIgnore]
        [DoNotSerialize]
        public bool ActiveVertex_3 { get { return ActiveVertices[3]; } set { ActiveVertices[3] = value; } }

        /// <summary>
        /// Each neighbour is fetched fresh from Design.Instance.GetBlock on every read, at the same
        /// level. Column steps by -1, 0 or +1 and row by -1, 0 or +1, going clockwise from
        /// column-1/row+1 (index 0) to column-1/row+0 (index 7). A null result means there is no
        /// block in that slot.
        /// </summary>
        [XmlIgnore]
        [DoNotSerialize]
        public Block Neighbour_0 { get { return Design.Instance.GetBlock(LevelIndex, ColumnIndex - 1, RowIndex + 1); } }

        [XmlIgnore]
        [DoNotSerialize]
        public Block Neighbour_1 { get { return Design.Instance.GetBlock(LevelIndex, ColumnIndex + 0, RowIndex + 1); } }

        [XmlIgnore]
        [DoNotSerialize]
        public Block Neighbour_2 { get { return Design.Instance.GetBlock(LevelIndex, ColumnIndex + 1, RowIndex + 1); } }

        [XmlIgnore]
        [DoNotSerialize]
        public Block Neighbour_3 { get { return Design.Instance.GetBlock(LevelIndex, ColumnIndex + 1, RowIndex + 0); } }

        [XmlIgnore]
        [DoNotSerialize]
        public Block Neighbour_4 { get { return Design.Instance.GetBlock(LevelIndex, ColumnIndex + 1, RowIndex - 1); } }

        [XmlIgnore]
        [DoNotSerialize]
        public Block Neighbour_5 { get { return Design.Instance.GetBlock(LevelIndex, ColumnIndex + 0, RowIndex - 1); } }

        [XmlIgnore]
        [DoNotSerialize]
        public Block Neighbour_6 { get { return Design.Instance.GetBlock(LevelIndex, ColumnIndex - 1, RowIndex - 1); } }

        [XmlIgnore]
        [DoNotSerialize]
        public Block Neighbour_7 { get { return Design.Instance.GetBlock(LevelIndex, ColumnIndex - 1, RowIndex + 0); } }

        /// <summary>
        /// MaterialKey_0 to MaterialKey_7 are named views of Materials slots 0 to 7, one per
        /// neighbour direction.
        /// </summary>
        [XmlIgnore]
        [DoNotSerialize]
        public int MaterialKey_0 { get { return Materials[0]; } set { Materials[0] = value; } }

        [XmlIgnore]
        [DoNotSerialize]
        public int MaterialKey_1 { get { return Materials[1]; } set { Materials[1] = value; } }

        [XmlIgnore]
        [DoNotSerialize]
        public int MaterialKey_2 { get { return Materials[2]; } set { Materials[2] = value; } }

        [XmlIgnore]
        [DoNotSerialize]
        public int MaterialKey_3 { get { return Materials[3]; } set { Materials[3] = value; } }

        [XmlIgnore]
        [DoNotSerialize]
        public int MaterialKey_4 { get { return Materials[4]; } set { Materials[4] = value; } }

        [XmlIgnore]
        [DoNotSerialize]
        public int MaterialKey_5 { get { return Materials[5]; } set { Materials[5] = value; } }

        [XmlIgnore]
        [DoNotSerialize]
        public int MaterialKey_6 { get { return Materials[6]; } set { Materials[6] = value; } }

        [XmlIgnore]
        [DoNotSerialize]
        public int MaterialKey_7 { get { return Materials[7]; } set { Materials[7] = value; } }

		/// <summary>
		/// Slot 8 holds the floor key. get_Value looks it up as FLOORING, while slots 0 to 7 are
		/// looked up as WALLS.
		/// </summary>
		[XmlIgnore]
		[DoNotSerialize]
		public int MaterialKey_Top { get { return Materials[8]; } set { Materials[8] = value; } }

		/// <summary>
		/// Reports the state the block directly underneath is treated as having. When no block
		/// exists below, a block on level 0 counts as standing on WALL unless its own Value is -1,
		/// and any higher level counts as standing on CLEAR.
		/// </summary>
		[XmlIgnore]
		[DoNotSerialize]
		public int BlockBelow
		{
			get
			{
				Block below = Design.Instance.GetBlock(LevelIndex - 1, ColumnIndex, RowIndex);

				if (below == null )
				{
					// The fallback depends on this block's own Value, not on anything below, so
					// the same empty slot under level 0 can read as WALL or CLEAR.
					if (LevelIndex == 0 && Value != -1 )
						return (int)DesignBlock.WALL;
					else return (int)DesignBlock.CLEAR;
				}
				else return below.Value;
			}
		}

		/// <summary>
		/// True as soon as GetBlock returns any block one level up, whatever that block's Value is.
		/// </summary>
		[XmlIgnore]
		[DoNotSerialize]
		public bool BlockAbove { get { return (Design.Instance.GetBlock(LevelIndex + 1, ColumnIndex, RowIndex) == null ) ? false : true; } }
		#endregion

		/// <summary>
		/// Sets only the grid indices and the centre. Value, vertices and materials keep whatever
		/// they already held.
		/// </summary>
		public void Initialize( int levelIndex, int columnIndex, int rowIndex, Vector3 center )
        {
            LevelIndex = levelIndex;
            ColumnIndex = columnIndex;
            RowIndex = rowIndex;
            Center_X = center.x;
            Center_Y = center.y; 
            Center_Z = center.z;
        }

        /// <summary>
        /// Copies level, Value, Interior and the two arrays, but leaves ColumnIndex, RowIndex and
        /// the centre unchanged.
        /// </summary>
        public void Initialize( Block block )
        {
            LevelIndex = block.LevelIndex;
            Value = block.Value;
            Interior = block.Interior;
            // Arrays are reference types, so this block and the source share the same
            // ActiveVertices and Materials arrays from here on, and a change through either block
            // shows in both.
            ActiveVertices = block.ActiveVertices;
            Materials = block.Materials;
        }

        /// <summary>
        /// Stores a state code and then sets the vertex pattern that CheckBlock maps back to the
        /// same code, so Value and the vertices agree for the six handled codes.
        /// </summary>
        public void SetValue( int value )
        {
            if (Value == (int)DesignBlock.VOID) // Cannot change or build on void block
            {
                SetInactive();
                return;
            }

            // CheckItem runs before Value changes, and only when the code really differs, so
            // repeating the current value triggers nothing.
            if (Value != value)
                CheckItem(value);

            Value = value;

            // Each corner code turns exactly one vertex off: CORNER_0 turns off 2, CORNER_1 turns
            // off 3, CORNER_2 turns off 0 and CORNER_3 turns off 1. Any other code leaves the
            // vertices as they were.
            switch (Value)
            {
                case (int)DesignBlock.CLEAR: // Fully inactive
                    ActiveVertex_0 = ActiveVertex_1 = ActiveVertex_2 = ActiveVertex_3 = false;
                    break;

                case (int)DesignBlock.WALL:  // Fully active
                    ActiveVertex_0 = ActiveVertex_1 = ActiveVertex_2 = ActiveVertex_3 = true;
                    break;

                case (int)DesignBlock.CORNER_0: // Corner split inactive
                    ActiveVertex_0 = ActiveVertex_1 = ActiveVertex_3 = true;
                    ActiveVertex_2 = false;
                    break;

                case (int)DesignBlock.CORNER_1:  // Corner split inactive
                    ActiveVertex_0 = ActiveVertex_1 = ActiveVertex_2 = true;
                    ActiveVertex_3 = false;
                    break;

                case (int)DesignBlock.CORNER_2: // Corner split inactive
                    ActiveVertex_1 = ActiveVertex_2 = ActiveVertex_3 = true;
                    ActiveVertex_0 = false;
                    break;

                case (int)DesignBlock.CORNER_3: // Corner split inactive
                    ActiveVertex_0 = ActiveVertex_2 = ActiveVertex_3 = true;
                    ActiveVertex_1 = false;
                    break;

                default: // Nothing changed
                    break;
            }
        }

        /// <summary>
        /// Fills all four vertices and marks the block WALL, then lets SetLegal trim it to what the
        /// block below allows. The final Value can therefore be a corner or CLEAR rather than WALL.
        /// </summary>
        public void SetSolid()
        {
            if (Value == (int)DesignBlock.VOID) // Cannot change or build on void block - ignore
            {
                SetInactive();
                return;
            }

            // The vertices are set before the VOID-free path changes Value, so SetLegal sees a
            // consistent full block.
            ActiveVertex_0 = ActiveVertex_1 = ActiveVertex_2 = ActiveVertex_3 = true;

            if (Value != (int)DesignBlock.WALL)
                CheckItem( (int)DesignBlock.WALL );

            Value = (int)DesignBlock.WALL;
            // For example, if the block below is CORNER_1, SetLegal calls SetValue(CORNER_1),
            // which turns vertex 3 back off.
            SetLegal();
        }

        /// <summary>
        /// Turns every vertex off. It is also the common exit for VOID blocks throughout this
        /// class.
        /// </summary>
        public void SetInactive()
        {
            ActiveVertex_0 = ActiveVertex_1 = ActiveVertex_2 = ActiveVertex_3 = false;

            // VOID keeps its code so it stays unbuildable, and CLEAR needs no change. Only these
            // two codes skip the CheckItem call.
            if (Value != (int)DesignBlock.VOID &&
                Value != (int)DesignBlock.CLEAR)
            {
                Value = (int)DesignBlock.CLEAR;
                CheckItem( (int)DesignBlock.CLEAR );
            }
        }

        /// <summary>
        /// Changes one corner and lets CheckBlock pick the matching code. For example, clearing
        /// index 2 on a WALL leaves 0, 1 and 3 on, which gives CORNER_0. Indices outside 0 to 3
        /// change nothing, but CheckBlock still runs.
        /// </summary>
        public void SetVertex( int index, bool state )
        {
            if (Value == (int)DesignBlock.VOID) // Cannot change or build on void block
            {
                SetInactive();
                return;
            }

            switch (index)
            {
                case 0: ActiveVertex_0 = state; break;
                case 1: ActiveVertex_1 = state; break;
                case 2: ActiveVertex_2 = state; break;
                case 3: ActiveVertex_3 = state; break;
                default: break;
            }

            // Needed because the vertex setter above does not touch Value.
            CheckBlock();
        }

        /// <summary>
        /// Reshapes this block to fit what BlockBelow reports. Below CLEAR or VOID, the block is
        /// cleared. Below WALL, anything is allowed. Below a corner, only the same corner can stand
        /// on it.
        /// </summary>
        public void SetLegal()
        {
            if (Value == (int)DesignBlock.VOID) // Cannot change or build on void block - ignore
            {
                SetInactive();
                return;
            }	

            // BlockBelow is read once for the switch. Any code not listed here, such as a negative
            // one, leaves the block unchanged.
            switch (BlockBelow)
            {
                // SetInactive is skipped only when the block is already CLEAR, because the call
                // would change nothing.
                case (int)DesignBlock.CLEAR: // Cannot build on non valid block - ignore
                    if (Value != (int)DesignBlock.CLEAR)
                        SetInactive();

                    break;

                case (int)DesignBlock.WALL:  // Build on wall
                    break;

                // A WALL on top of a corner is cut down to that same corner. Any other state
                // except that corner, including CLEAR, goes through SetInactive, which for an
                // already CLEAR block only re-clears the vertices.
                case (int)DesignBlock.CORNER_0: // Check interior build
                    if (Value == (int)DesignBlock.WALL)
                        SetValue( (int)DesignBlock.CORNER_0 );

                    else if (Value != (int)DesignBlock.CORNER_0)
                        SetInactive();

                    break;

                case (int)DesignBlock.CORNER_1:
                    if (Value == (int)DesignBlock.WALL)
                        SetValue( (int)DesignBlock.CORNER_1 );

                    else if (Value != (int)DesignBlock.CORNER_1)
                        SetInactive();

                    break;

                case (int)DesignBlock.CORNER_2:
                    if (Value == (int)DesignBlock.WALL)
                        SetValue( (int)DesignBlock.CORNER_2 );

                    else if (Value != (int)DesignBlock.CORNER_2)
                        SetInactive();

                    break;

                case (int)DesignBlock.CORNER_3:
                    if (Value == (int)DesignBlock.WALL)
                        SetValue( (int)DesignBlock.CORNER_3 );

                    else if (Value != (int)DesignBlock.CORNER_3)
                        SetInactive();

                    break;

                // This checks the block below; the VOID guard at the top of the method checks this
                // block itself.
                case (int)DesignBlock.VOID: // Cannot build on void block - set inactive
                    SetInactive();
                    break;

                default: break;
            }
        }

        /// <summary>
        /// Switches a group of three vertices on or off. When switching off, FixShape first
        /// restores vertices that the current Value says should stay, then CheckBlock derives the
        /// new code and SetLegal applies the block below.
        /// </summary>
        public void SetRegion( int region, bool state )
        {
            if (Value == (int)DesignBlock.VOID) // Cannot change or build on void block - ignore
            {
                SetInactive();
                return;
            }
	
            // Each region index names a fixed set of three vertices. Indices outside 0 to 7 change
            // no vertices, but the later steps still run.
            switch (region)
            {
                case 0: ActiveVertex_0 = state; ActiveVertex_1 = state; ActiveVertex_2 = state; break;
                case 1: ActiveVertex_0 = state; ActiveVertex_1 = state; ActiveVertex_3 = state; break;
                case 2: ActiveVertex_1 = state; ActiveVertex_2 = state; ActiveVertex_3 = state; break;
                case 3: ActiveVertex_0 = state; ActiveVertex_1 = state; ActiveVertex_2 = state; break;
                case 4: ActiveVertex_0 = state; ActiveVertex_2 = state; ActiveVertex_3 = state; break;
                case 5: ActiveVertex_1 = state; ActiveVertex_2 = state; ActiveVertex_3 = state; break;
                case 6: ActiveVertex_0 = state; ActiveVertex_1 = state; ActiveVertex_3 = state; break;
                case 7: ActiveVertex_0 = state; ActiveVertex_2 = state; ActiveVertex_3 = state; break;
                default: break;
            }

            // FixShape has to run before CheckBlock because it decides what to restore from the
            // old Value. Example: a WALL with region 1 cleared has only vertex 2 left on.
            // FixShape(1) sees WALL with vertex 2 on and restores 1, 2 and 3, so CheckBlock ends
            // at CORNER_2.
            if (!state)
                FixShape( region );

            // If FixShape made no restore, usually only one vertex remains on, and CheckBlock then
            // gives CLEAR.
            CheckBlock();
            SetLegal();
        }       
        
        /// <summary>
        /// Applies the vertex pattern for a state code, with the meaning of state depending on
        /// whether the block is currently a WALL. No VOID guard is needed here because CheckBlock
        /// at the end clears VOID blocks.
        /// </summary>
        public void SetVertices(int value, bool state)
        {
            // On a WALL, state true replaces the pattern with the shape of the given code, the
            // same mapping as SetValue.
            if (Value == (int)DesignBlock.WALL)
            {
                if (state)
                {
                    switch (value)
                    {
                        case (int)DesignBlock.CLEAR: // Fully inactive
                            ActiveVertex_0 = ActiveVertex_1 = ActiveVertex_2 = ActiveVertex_3 = false;
                            break;

                        case (int)DesignBlock.WALL:  // Fully active
                            ActiveVertex_0 = ActiveVertex_1 = ActiveVertex_2 = ActiveVertex_3 = true;
                            break;

                        case (int)DesignBlock.CORNER_0: // Corner split inactive
                            ActiveVertex_0 = ActiveVertex_1 = ActiveVertex_3 = true;
                            ActiveVertex_2 = false;
                            break;

                        case (int)DesignBlock.CORNER_1:  // Corner split inactive
                            ActiveVertex_0 = ActiveVertex_1 = ActiveVertex_2 = true;
                            ActiveVertex_3 = false;
                            break;

                        case (int)DesignBlock.CORNER_2: // Corner split inactive
                            ActiveVertex_1 = ActiveVertex_2 = ActiveVertex_3 = true;
                            ActiveVertex_0 = false;
                            break;

                        case (int)DesignBlock.CORNER_3: // Corner split inactive
                            ActiveVertex_0 = ActiveVertex_2 = ActiveVertex_3 = true;
                            ActiveVertex_1 = false;
                            break;

                        default: // Nothing changed
                            break;
                    }
                }
                else
                {
                    // On a WALL with state false, the given corner is removed and exactly one
                    // vertex is switched off. For example, CORNER_0 switches off vertex 0, which
                    // CheckBlock reads as CORNER_2, and CORNER_2 switches off vertex 2, giving
                    // CORNER_0. CLEAR and WALL both empty the block.
                    switch (value)
                    {
                        case (int)DesignBlock.CLEAR: 
                            ActiveVertex_0 = false;
	                        ActiveVertex_1 = false;
	                        ActiveVertex_2 = false;
	                        ActiveVertex_3 = false;
                            break;

                        case (int)DesignBlock.WALL:
                            ActiveVertex_0 = false;
                            ActiveVertex_1 = false;
                            ActiveVertex_2 = false;
                            ActiveVertex_3 = false;
                            break;

                        case (int)DesignBlock.CORNER_0:
                            ActiveVertex_0 = false;
                            ActiveVertex_1 = true;
                            ActiveVertex_2 = true;
                            ActiveVertex_3 = true;
                            break;

                        case (int)DesignBlock.CORNER_1:
                            ActiveVertex_0 = true;
                            ActiveVertex_1 = false;
                            ActiveVertex_2 = true;
                            ActiveVertex_3 = true;
                            break;

                        case (int)DesignBlock.CORNER_2:
                            ActiveVertex_0 = true;
                            ActiveVertex_1 = true;
                            ActiveVertex_2 = false;
                            ActiveVertex_3 = true;
                            break;

                        case (int)DesignBlock.CORNER_3:
                            ActiveVertex_0 = true;
                            ActiveVertex_1 = true;
                            ActiveVertex_2 = true;
                            ActiveVertex_3 = false;
                            break;

                        default: // Nothing changed
                            break;
                    }
                }            
            }
            else
            {
                // On any other block, CLEAR always empties it, WALL sets all four vertices to
                // state, and a corner code sets only its own three vertices, leaving the fourth as
                // it was.
                switch (value)
                {
                    case (int)DesignBlock.CLEAR:
                        ActiveVertex_0 = false;
                        ActiveVertex_1 = false;
                        ActiveVertex_2 = false;
                        ActiveVertex_3 = false;
                        break;

                    case (int)DesignBlock.WALL:
                        ActiveVertex_0 = state;
                        ActiveVertex_1 = state;
                        ActiveVertex_2 = state;
                        ActiveVertex_3 = state;
                        break;

                    case (int)DesignBlock.CORNER_0:
                        ActiveVertex_0 = state;
                        ActiveVertex_1 = state;
                        ActiveVertex_3 = state;
                        break;

                    case (int)DesignBlock.CORNER_1:
                        ActiveVertex_0 = state;
                        ActiveVertex_1 = state;
                        ActiveVertex_2 = state;
                        break;

                    case (int)DesignBlock.CORNER_2:
                        ActiveVertex_1 = state;
                        ActiveVertex_2 = state;
                        ActiveVertex_3 = state;
                        break;

                    case (int)DesignBlock.CORNER_3:
                        ActiveVertex_0 = state;
                        ActiveVertex_2 = state;
                        ActiveVertex_3 = state;
                        break;
                    default:
                        break;
                }
            } 

            // Value is only brought in line with the new vertices here.
            CheckBlock();
        }	

        /// <summary>
        /// Maps a direction index 0 to 7 to the matching Neighbour property. Any other index
        /// returns null, the same result as a missing block.
        /// </summary>
        public Block get_Neighbour( int direction )
        {
            switch (direction)
            {
                case 0: return Neighbour_0; // Z_Pos X_Neg
                case 1: return Neighbour_1; // Z_Pos X_Zer
                case 2: return Neighbour_2; // Z_Pos X_Pos
                case 3: return Neighbour_3; // Z_Zer X_Pos
                case 4: return Neighbour_4; // Z_Neg X_Pos
                case 5: return Neighbour_5; // Z_Neg X_Zer
                case 6: return Neighbour_6; // Z_Neg X_Neg
                case 7: return Neighbour_7; // Z_Zer X_Neg
                default: return null;
            }
        }
        
        /// <summary>
        /// Sums material data values for the surfaces this shape exposes. A straight edge counts
        /// only when the neighbour on that side is null, has a Value of 0 or below, or holds one of
        /// the two codes listed for that side. The || checks short-circuit, so a null neighbour is
        /// never dereferenced.
        /// </summary>
        public float get_Value()
        {
            float value = 0;

            switch (Value)
            {
                case (int)DesignBlock.CLEAR: // Fully inactive = 0
                    break;

                case (int)DesignBlock.WALL:  // Fully active = 4
                    {	
                        // Each Neighbour read calls GetBlock again, so one condition can look up
                        // the same slot up to four times. Example for a WALL with no neighbours,
                        // where every wall key's data value is 10 and the floor key's is 8: the
                        // result is 10+10+10+10+8 = 48.
                        if (Neighbour_1 == null || Neighbour_1.Value <= 0 || Neighbour_1.Value == 2 || Neighbour_1.Value == 3)
                            value += DataManager.GetData(MaterialKey_1, ItemType.WALLS).Value;

                        if (Neighbour_3 == null || Neighbour_3.Value <= 0 || Neighbour_3.Value == 3 || Neighbour_3.Value == 4)
                            value += DataManager.GetData(MaterialKey_3, ItemType.WALLS).Value;

                        if (Neighbour_5 == null || Neighbour_5.Value <= 0 || Neighbour_5.Value == 4 || Neighbour_5.Value == 5)
                            value += DataManager.GetData(MaterialKey_5, ItemType.WALLS).Value;

                        if (Neighbour_7 == null || Neighbour_7.Value <= 0 || Neighbour_7.Value == 2 || Neighbour_7.Value == 5)
                            value += DataManager.GetData(MaterialKey_7, ItemType.WALLS).Value;

                        value += DataManager.GetData(MaterialKey_Top, ItemType.FLOORING).Value;
                    }
                    break;

                // A corner counts its two straight edges on the kept side with the same neighbour
                // rule, plus one diagonal edge key that is always counted, plus half the floor.
                case (int)DesignBlock.CORNER_0: // Corner split inactive = 3
                    {
                        if (Neighbour_1 == null || Neighbour_1.Value <= 0 || Neighbour_1.Value == 2 || Neighbour_1.Value == 3)
                            value += DataManager.GetData(MaterialKey_1, ItemType.WALLS).Value;

                        if (Neighbour_7 == null || Neighbour_7.Value <= 0 || Neighbour_7.Value == 2 || Neighbour_7.Value == 5)
                            value += DataManager.GetData(MaterialKey_7, ItemType.WALLS).Value;

                        // The diagonal slot is always added, with no neighbour test. It is slot 4
                        // for CORNER_0, 6 for CORNER_1, 0 for CORNER_2 and 2 for CORNER_3.
                        value += DataManager.GetData(MaterialKey_4, ItemType.WALLS).Value;

                        // Half the floor value matches the half footprint in get_Area. With the
                        // numbers above and no neighbours, the total is 10+10+10+4 = 34.
                        value += DataManager.GetData( MaterialKey_Top, ItemType.FLOORING).Value * 0.5f;
                    }
                    break;

                case (int)DesignBlock.CORNER_1:  // Corner split inactive = 3
                    {
                        if (Neighbour_1 == null || Neighbour_1.Value <= 0 || Neighbour_1.Value == 2 || Neighbour_1.Value == 3)
                            value += DataManager.GetData(MaterialKey_1, ItemType.WALLS).Value;

                        if (Neighbour_3 == null || Neighbour_3.Value <= 0 || Neighbour_3.Value == 3 || Neighbour_3.Value == 4)
                            value += DataManager.GetData(MaterialKey_3, ItemType.WALLS).Value;

                        value += DataManager.GetData(MaterialKey_6, ItemType.WALLS).Value;

                        value += DataManager.GetData(MaterialKey_Top, ItemType.FLOORING).Value * 0.5f;
                    }
                    break;

                case (int)DesignBlock.CORNER_2: // Corner split inactive = 3
                    {
                        if (Neighbour_3 == null || Neighbour_3.Value <= 0 || Neighbour_3.Value == 3 || Neighbour_3.Value == 4)
                            value += DataManager.GetData(MaterialKey_3, ItemType.WALLS).Value;

                        if (Neighbour_5 == null || Neighbour_5.Value <= 0 || Neighbour_5.Value == 4 || Neighbour_5.Value == 5)
                            value += DataManager.GetData(MaterialKey_5,ItemType.WALLS).Value;

                        value += DataManager.GetData(MaterialKey_0, ItemType.WALLS).Value;

                        value += DataManager.GetData(MaterialKey_Top, ItemType.FLOORING).Value * 0.5f;
                    }
                    break;

                case (int)DesignBlock.CORNER_3: // Corner split inactive = 3
                    {
                        if (Neighbour_5 == null || Neighbour_5.Value <= 0 || Neighbour_5.Value == 4 || Neighbour_5.Value == 5)
                            value += DataManager.GetData(MaterialKey_5, ItemType.WALLS).Value;

                        if (Neighbour_7 == null || Neighbour_7.Value <= 0 || Neighbour_7.Value == 2 || Neighbour_7.Value == 5)
                            value += DataManager.GetData(MaterialKey_7, ItemType.WALLS).Value;

                        value += DataManager.GetData(MaterialKey_2, ItemType.WALLS).Value;

                        value += DataManager.GetData(MaterialKey_Top, ItemType.FLOORING).Value * 0.5f;
                    }
                    break;

                default: // Non-valuable or unknown block value returned as 0
                    break;
            }

            return value;
        }

        /// <summary>
        /// Returns the floor area of the current shape. The full square is 0.5 by 0.5, so a WALL is
        /// 0.25 and each corner, being half the square, is 0.125.
        /// </summary>
        public float get_Area()
        {
            switch (Value)
            {
                case (int)DesignBlock.CLEAR: // Fully inactive = 0
                    {
                        return 0.0f;
                    }

                // These areas ignore the design transform's scale; they are local units from the
                // fixed ±0.25 vertex offsets.
                case (int)DesignBlock.WALL: // Fully active = 4
                    {
                        return 0.25f;
                    }

                case (int)DesignBlock.CORNER_0: // Corner split inactive = 3
                    {
                        return 0.125f;
                    }

                case (int)DesignBlock.CORNER_1:  // Corner split inactive = 3
                    {
                        return 0.125f;
                    }

                case (int)DesignBlock.CORNER_2: // Corner split inactive = 3
                    {
                        return 0.125f;
                    }

                case (int)DesignBlock.CORNER_3: // Corner split inactive = 3
                    {
                        return 0.125f;
                    }

                default: // Non-valuable or unknown block value returned as 0
                    return 0.0f;
            }
        }

        /// <summary>
        /// Adds the vertices needed for the requested shape and lets CheckBlock decide the final
        /// code. Nothing happens when the requested code equals the current one.
        /// </summary>
        public void UpdateValue(int value)
        {
	        if (Value == (int)DesignBlock.VOID) // Cannot change or build on void block - ignore
            {
                SetInactive();
                return;
            }

            // CheckItem is told about the requested code; CheckBlock below may report again if it
            // settles on a different one.
            if (Value != value)
            {
                CheckItem(value);

                // Apart from CLEAR, these cases only switch vertices on. For example, from CLEAR,
                // requesting CORNER_0 turns on 0, 1 and 3, leaving 2 off, which gives CORNER_0.
                // From WALL the same request leaves vertex 2 on, so CheckBlock keeps WALL.
                switch (value)
                {
                    case (int)DesignBlock.CLEAR: // Fully inactive
                        ActiveVertex_0 = ActiveVertex_1 = ActiveVertex_2 = ActiveVertex_3 = false;
                        break;

                    case (int)DesignBlock.WALL:  // Fully active
                        ActiveVertex_0 = ActiveVertex_1 = ActiveVertex_2 = ActiveVertex_3 = true;
                        break;

                    case (int)DesignBlock.CORNER_0: // Corner split inactive
                        ActiveVertex_0 = ActiveVertex_1 = ActiveVertex_3 = true;
                        break;

                    case (int)DesignBlock.CORNER_1:  // Corner split inactive
                        ActiveVertex_0 = ActiveVertex_1 = ActiveVertex_2 = true;
                        break;

                    case (int)DesignBlock.CORNER_2: // Corner split inactive
                        ActiveVertex_1 = ActiveVertex_2 = ActiveVertex_3 = true;
                        break;

                    case (int)DesignBlock.CORNER_3: // Corner split inactive
                        ActiveVertex_0 = ActiveVertex_2 = ActiveVertex_3 = true;
                        break;

                    default: // Nothing changed
                        break;
                }

                // Value is never assigned directly here; it always comes from the resulting vertex
                // pattern.
                CheckBlock();
            }
        }	

        /// <summary>
        /// State 0 rotates clockwise, 1 counter-clockwise and 2 by 180 degrees. Any other state
        /// does nothing.
        /// </summary>
        public void Rotate( int state )
        {
	        if (state == 0)
		        Rotate_90_CW();
            else if (state == 1)
		        Rotate_90_CCW();
            else if ( state == 2 )
		        Rotate_180();
        }

        /// <summary>
        /// Moves vertex i to slot i+1 (mod 4) and each edge material two slots forward (mod 8),
        /// which is one quarter turn of the eight directions. The floor key in slot 8 stays where
        /// it is.
        /// </summary>
        public void Rotate_90_CW()
        {
            bool flipper = ActiveVertices[0];
            ActiveVertices[0] = ActiveVertices[3];
            ActiveVertices[3] = ActiveVertices[2];
            ActiveVertices[2] = ActiveVertices[1];
            ActiveVertices[1] = flipper;

            // A new array is built from the old one in one expression, so no element is
            // overwritten before it is read. For example, old slot 0 ends up in slot 2 and old
            // slot 6 in slot 0.
            Materials = new int[]  
                {   Materials[6], Materials[7], Materials[0], Materials[1], // X-Z Edges
                    Materials[2], Materials[3], Materials[4], Materials[5], // X-Z Edges
                    Materials[8]    }; // Floor

            CheckBlock();
        }	

        /// <summary>
        /// The exact inverse of Rotate_90_CW: vertex i moves to slot i-1 (mod 4) and each edge
        /// material moves two slots back, so a CW followed by a CCW restores the block.
        /// </summary>
        public void Rotate_90_CCW()
        {
            bool flipper = ActiveVertices[0];
            ActiveVertices[0] = ActiveVertices[1];
            ActiveVertices[1] = ActiveVertices[2];
            ActiveVertices[2] = ActiveVertices[3];
            ActiveVertices[3] = flipper;

            Materials = new int[]  
                {   Materials[2], Materials[3], Materials[4], Materials[5], // X-Z Edges
                    Materials[6], Materials[7], Materials[0], Materials[1], // X-Z Edges
                    Materials[8]    }; // Floor

            CheckBlock();
        }	

        /// <summary>
        /// Swaps opposite vertices (0 with 2, 1 with 3) and shifts edge materials by four slots, so
        /// each edge faces the opposite direction. CheckBlock then turns, for example, CORNER_0
        /// into CORNER_2.
        /// </summary>
        public void Rotate_180()
        {   
            bool flipper = ActiveVertices[0];
            ActiveVertices[0] = ActiveVertices[2];
            ActiveVertices[2] = flipper;

            flipper = ActiveVertices[1];
            ActiveVertices[1] = ActiveVertices[3];
            ActiveVertices[3] = flipper;

            Materials = new int[]  
                {   Materials[4], Materials[5], Materials[6], Materials[7], // X-Z Edges
                    Materials[0], Materials[1], Materials[2], Materials[3], // X-Z Edges
                    Materials[8]    }; // Floor

            CheckBlock();
        }

        /// <summary>
        /// Derives Value from the four vertex flags and is the one place that maps vertex patterns
        /// back to codes. CheckItem is called only when the derived code differs from the current
        /// one, and before the assignment.
        /// </summary>
        public void CheckBlock()
        {
	        if (Value == (int)DesignBlock.VOID)
	        {
		        SetInactive();
		        return;
	        }

	        // Only five patterns keep material: all four on, or exactly one off. Any pattern with
	        // two or more vertices off falls through to CLEAR.
	        if (ActiveVertex_0 && ActiveVertex_1 && ActiveVertex_2 && ActiveVertex_3 )
	        {		
                if (Value != (int)DesignBlock.WALL)
                    CheckItem( (int)DesignBlock.WALL );

		        Value = (int)DesignBlock.WALL;
	        }
	        else if (ActiveVertex_0 && ActiveVertex_1 && ActiveVertex_2 && !ActiveVertex_3 )
	        {
                if (Value != (int)DesignBlock.CORNER_1)
                    CheckItem( (int)DesignBlock.CORNER_1 );

		        Value = (int)DesignBlock.CORNER_1;
	        }
	        else if (ActiveVertex_0 && ActiveVertex_1 && !ActiveVertex_2 && ActiveVertex_3 )
	        {
                if (Value != (int)DesignBlock.CORNER_0)
                    CheckItem( (int)DesignBlock.CORNER_0 );

		        Value = (int)DesignBlock.CORNER_0;
	        }
	        else if (ActiveVertex_0 && !ActiveVertex_1 && ActiveVertex_2 && ActiveVertex_3 )
	        {
                if (Value != (int)DesignBlock.CORNER_3)
                    CheckItem( (int)DesignBlock.CORNER_3 );

		        Value = (int)DesignBlock.CORNER_3;
	        }
	        else if (!ActiveVertex_0 && ActiveVertex_1 && ActiveVertex_2 && ActiveVertex_3 )
	        {
                if (Value != (int)DesignBlock.CORNER_2)
                    CheckItem( (int)DesignBlock.CORNER_2 );

                Value = (int)DesignBlock.CORNER_2;
	        }
	        else
	        {
                // For example, vertices 0 and 2 on with 1 and 3 off land here, and the block
                // becomes CLEAR.
                if (Value != (int)DesignBlock.CLEAR)
                    CheckItem( (int)DesignBlock.CLEAR );

                Value = (int)DesignBlock.CLEAR;
            }
        }

        /// <summary>
        /// Tests whether a point lies on this block's footprint in local x/z, edges included. With
        /// the default true flag, CLEAR and VOID blocks never contain a point. Example: for a
        /// centre of (1,0,2), x must be within 0.75 to 1.25 and z within 1.75 to 2.25.
        /// </summary>
        public bool WithinBounds( float position_X, float position_Z, bool includeInvalid = true )
        {
            // With the flag false, the test is purely geometric, whatever the Value is.
            if (includeInvalid)
            {
	            if (Value == (int)DesignBlock.CLEAR || Value == (int)DesignBlock.VOID)
		            return false;
            }

            // Uses the local Vertex values, not the World ones, so the position must be given in
            // the design's local space.
            if (position_X < Vertex_0.x || position_X > Vertex_1.x)
		            return false;
            else if (position_Z < Vertex_3.z || position_Z > Vertex_0.z)
		            return false;
							
	        return true;
        }

        /// <summary>
        /// Sets one material slot: 0 to 7 are edges and 8 is the floor. Any other state leaves
        /// every slot unchanged.
        /// </summary>
        public void SetSectionMaterial( byte state, int key )
        {
            switch (state)
            {
                case 0: MaterialKey_0 = key; break;
                case 1: MaterialKey_1 = key; break;
                case 2: MaterialKey_2 = key; break;
                case 3: MaterialKey_3 = key; break;
                case 4: MaterialKey_4 = key; break;
                case 5: MaterialKey_5 = key; break;
                case 6: MaterialKey_6 = key; break;
                case 7: MaterialKey_7 = key; break;
                case 8: MaterialKey_Top = key; break;
            }
        }

        /// <summary>
        /// With overwrite, every edge gets sidingKey and the floor gets floorKey. Without it, only
        /// slots holding 0 or a negative key are filled, so keys already chosen are kept.
        /// </summary>
        public void SetMaterial( int floorKey, int sidingKey, bool overwrite = false )
        {  
            if (overwrite)
            {
		        MaterialKey_0 = MaterialKey_1 = MaterialKey_2 = MaterialKey_3 = MaterialKey_4 = MaterialKey_5 = MaterialKey_6 = MaterialKey_7 = sidingKey; 
                MaterialKey_Top = floorKey;
            }
            else
            {
                if (MaterialKey_0 <= 0) MaterialKey_0 = sidingKey; 
                if (MaterialKey_1 <= 0) MaterialKey_1 = sidingKey; 
                if (MaterialKey_2 <= 0) MaterialKey_2 = sidingKey; 
                if (MaterialKey_3 <= 0) MaterialKey_3 = sidingKey;
                if (MaterialKey_4 <= 0) MaterialKey_4 = sidingKey; 
                if (MaterialKey_5 <= 0) MaterialKey_5 = sidingKey; 
                if (MaterialKey_6 <= 0) MaterialKey_6 = sidingKey; 
                if (MaterialKey_7 <= 0) MaterialKey_7 = sidingKey;
                if (MaterialKey_Top <= 0) MaterialKey_Top = floorKey;
            }
        }

        /// <summary>
        /// Replaces every slot that equals currentKey with newKey. With floor set, only slot 8 is
        /// checked; otherwise all eight edge slots are checked, so several edges can change in one
        /// call.
        /// </summary>
        public void UpdateMaterialKey( bool floor, int currentKey, int newKey )
        {
            if (floor)
            {
                if (MaterialKey_Top == currentKey)
                    MaterialKey_Top = newKey;
            }
            else
            {
                if (MaterialKey_0 == currentKey) MaterialKey_0 = newKey;
                if (MaterialKey_1 == currentKey) MaterialKey_1 = newKey;
                if (MaterialKey_2 == currentKey) MaterialKey_2 = newKey;
                if (MaterialKey_3 == currentKey) MaterialKey_3 = newKey;
                if (MaterialKey_4 == currentKey) MaterialKey_4 = newKey;
                if (MaterialKey_5 == currentKey) MaterialKey_5 = newKey;
                if (MaterialKey_6 == currentKey) MaterialKey_6 = newKey;
                if (MaterialKey_7 == currentKey) MaterialKey_7 = newKey;
            }
        }

        /// <summary>
        /// Forwards the state code and this block's world centre to Design.Instance.CheckItemsAt;
        /// what that call does is up to Design.
        /// </summary>
        void CheckItem(int state)
        {
            Design.Instance.CheckItemsAt(state, World_Center);
        }

        /// <summary>
        /// Applies the same rules as SetLegal against the block below, but returns true whenever it
        /// calls SetInactive or SetValue and false when nothing was done. It has no guard for this
        /// block being VOID.
        /// </summary>
        public bool MakeLegal()
        {
            switch (BlockBelow)
            {
                // This returns true even when this block is already CLEAR, so a true result does
                // not always mean Value changed.
                case (int)DesignBlock.VOID: // Cannot build on void block - set inactive
                    SetInactive();
                    return true;

                case (int)DesignBlock.CLEAR: // Cannot build on non valid block - ignore
                    if (Value != (int)DesignBlock.CLEAR)
                    {
                        SetInactive();
                        return true;
                    }

                    break;

                case (int)DesignBlock.WALL:  // Build on wall
                    break;

                // Same corner rule as in SetLegal: a WALL is cut to the corner below, and any
                // other state except that corner is cleared.
                case (int)DesignBlock.CORNER_0: // Check interior build
                    if (Value == (int)DesignBlock.WALL)
                    {
                        SetValue( (int)DesignBlock.CORNER_0 );
                        return true;
                    }
                    else if (Value != (int)DesignBlock.CORNER_0)
                    {
                        SetInactive();
                        return true;
                    }

                    break;

                case (int)DesignBlock.CORNER_1:
                    if (Value == (int)DesignBlock.WALL)
                    {
                        SetValue( (int)DesignBlock.CORNER_1 );
                        return true;
                    }
                    else if (Value != (int)DesignBlock.CORNER_1)
                    {
                        SetInactive( );
                        return true;
                    }

                    break;

                case (int)DesignBlock.CORNER_2:
                    if (Value == (int)DesignBlock.WALL)
                    {
                        SetValue( (int)DesignBlock.CORNER_2 );
                        return true;
                    }
                    else if (Value != (int)DesignBlock.CORNER_2)
                    {
                        SetInactive();
                        return true;
                    }

                    break;

                case (int)DesignBlock.CORNER_3:
                    if (Value == (int)DesignBlock.WALL)
                    {
                        SetValue( (int)DesignBlock.CORNER_3 );
                        return true;
                    }
                    else if (Value != (int)DesignBlock.CORNER_3)
                    {
                        SetInactive();
                        return true;
                    }

                    break;

                default: break;
            }

            // Reached below WALL, below an unlisted code, or when the block already fits the
            // corner or CLEAR case below it.
            return false;
        }

        /// <summary>
        /// Called by SetRegion after three vertices were switched off. It uses the still-unchanged
        /// Value to restore the three vertices of one corner shape, so removing a region can leave
        /// a corner instead of an empty block.
        /// </summary>
        void FixShape( int region )
        {
	        if (Value == (int)DesignBlock.VOID)
	        {
		        SetInactive();
		        return;
	        }

	        // On a WALL, the restore happens only if the named vertex outside the cleared region
	        // is still on, and it then switches on that corner's three vertices.
	        if (Value == (int)DesignBlock.WALL)
	        {
		        switch (region)
		        {
                    case 0: if (ActiveVertex_3) { ActiveVertex_0 = true; ActiveVertex_2 = true; ActiveVertex_3 = true; } break;
                    case 1: if (ActiveVertex_2) { ActiveVertex_1 = true; ActiveVertex_2 = true; ActiveVertex_3 = true; } break;
                    case 2: if (ActiveVertex_0) { ActiveVertex_0 = true; ActiveVertex_1 = true; ActiveVertex_3 = true; } break;
                    case 3: if (ActiveVertex_3) { ActiveVertex_0 = true; ActiveVertex_2 = true; ActiveVertex_3 = true; } break;
                    case 4: if (ActiveVertex_1) { ActiveVertex_0 = true; ActiveVertex_1 = true; ActiveVertex_2 = true; } break;
                    case 5: if (ActiveVertex_0) { ActiveVertex_0 = true; ActiveVertex_1 = true; ActiveVertex_3 = true; } break;
                    case 6: if (ActiveVertex_2) { ActiveVertex_1 = true; ActiveVertex_2 = true; ActiveVertex_3 = true; } break;
                    case 7: if (ActiveVertex_1) { ActiveVertex_0 = true; ActiveVertex_1 = true; ActiveVertex_2 = true; } break;
		            default: break;
		        }
	        }
	        else
	        {
		        // On a non-WALL block, the restore happens only when the current code is the
		        // corner paired with this region. The shape then returns to that same corner;
		        // otherwise nothing is restored and CheckBlock usually ends at CLEAR.
		        switch (region)
		        {
                    case 0: if (Value == (int)DesignBlock.CORNER_3) { ActiveVertex_0 = true; ActiveVertex_2 = true; ActiveVertex_3 = true; } break;
                    case 1: if (Value == (int)DesignBlock.CORNER_2) { ActiveVertex_1 = true; ActiveVertex_2 = true; ActiveVertex_3 = true; } break;
                    case 2: if (Value == (int)DesignBlock.CORNER_0) { ActiveVertex_0 = true; ActiveVertex_1 = true; ActiveVertex_3 = true; } break;
                    case 3: if (Value == (int)DesignBlock.CORNER_3) { ActiveVertex_0 = true; ActiveVertex_2 = true; ActiveVertex_3 = true; } break;
                    case 4: if (Value == (int)DesignBlock.CORNER_1) { ActiveVertex_0 = true; ActiveVertex_1 = true; ActiveVertex_2 = true; } break;
                    case 5: if (Value == (int)DesignBlock.CORNER_0) { ActiveVertex_0 = true; ActiveVertex_1 = true; ActiveVertex_3 = true; } break;
                    case 6: if (Value == (int)DesignBlock.CORNER_2) { ActiveVertex_1 = true; ActiveVertex_2 = true; ActiveVertex_3 = true; } break;
                    case 7: if (Value == (int)DesignBlock.CORNER_1) { ActiveVertex_0 = true; ActiveVertex_1 = true; ActiveVertex_2 = true; } break;
                    default: break;
                }
	        }
        }

        /// <summary>
        /// Pushes interior blocks towards solid and clears everything that is not interior. Returns
        /// true when it called SetSolid or SetInactive, and false otherwise, including for VOID
        /// blocks, which are still cleared.
        /// </summary>
        public bool ConformToNeighbours()
        {
            if (Value == (int)DesignBlock.VOID) // Cannot change or build on void block - ignore
            {
                SetInactive();
                return false;
            }

            // An interior WALL, or an interior block with a code not listed below, is left alone
            // and returns false.
            if (Interior && Value != (int)DesignBlock.WALL )
            {
                switch (Value)
                {
                    case (int)DesignBlock.CLEAR: // Fully inactive = 0
                        SetSolid();
                        return true;

                    case (int)DesignBlock.CORNER_0: // Corner split inactive = 3
                        // A corner is filled only when both neighbours on its missing side exist
                        // and are above CLEAR. CORNER_0 lacks vertex 2 (+x,-z), so it checks
                        // Neighbour_3 (+x) and Neighbour_5 (-z). The other corners check the pair
                        // beside their own missing vertex.
                        if (Neighbour_3 != null && Neighbour_5 != null && Neighbour_3.Value > (int)DesignBlock.CLEAR && Neighbour_5.Value > (int)DesignBlock.CLEAR)
                        {
                            SetSolid();
                            return true;
                        }

                        break;

                    case (int)DesignBlock.CORNER_1:  // Corner split inactive = 3
                        if (Neighbour_5 != null && Neighbour_7 != null && Neighbour_5.Value > (int)DesignBlock.CLEAR && Neighbour_7.Value > (int)DesignBlock.CLEAR)
                        {
                            SetSolid();
                            return true;
                        }

                        break;

                    case (int)DesignBlock.CORNER_2: // Corner split inactive = 3
                        if (Neighbour_1 != null && Neighbour_7 != null && Neighbour_1.Value > (int)DesignBlock.CLEAR && Neighbour_7.Value > (int)DesignBlock.CLEAR)
                        {
                            SetSolid();
                            return true;
                        }                            

                        break;

                    case (int)DesignBlock.CORNER_3: // Corner split inactive = 3
                        if (Neighbour_1 != null && Neighbour_3 != null && Neighbour_1.Value > (int)DesignBlock.CLEAR && Neighbour_3.Value > (int)DesignBlock.CLEAR)
                        {
                            SetSolid();
                            return true;
                        }

                        break;

                    default: // Non-valuable or unknown block - ignore
                        break;
                }
            }
            else if (!Interior && Value != (int)DesignBlock.CLEAR)
            {
                // A non-interior block with any code other than CLEAR is cleared.
                SetInactive();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Two blocks count as equal when their centres match exactly, using float equality on each
        /// coordinate; Value, indices and materials are not compared. The argument must not be
        /// null, since its fields are read directly.
        /// </summary>
        public bool IsEqual( Block block )
        {
            if (block.Center_X != Center_X || block.Center_Y != Center_Y || block.Center_Z != Center_Z )
                return false;

            return true;
        }       
    }
}
