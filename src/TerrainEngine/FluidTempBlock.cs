/*
 * Holds one scratch cell for a fluid step. Init loads the cell's voxel type and volume from the
 * terrain block and its fluid data. Flow first pours volume into the cell below and then evens it
 * out with side neighbours that hold less; every change goes through Set, which flags the cell
 * Dirty. Apply then writes each dirty cell back into the chunk's FluidData and the voxel grid.
 * Cells reach each other only through the Bottom, Left, Right, Forward and Backward links, so the
 * grid must be linked and its cells initialised before flow runs.
 */
using System;
using UnityEngine;

namespace TerrainEngine
{
	public class FluidTempBlock
	{
		public delegate void FluidFlowDelegate(FluidTempBlock Fluid);

		/// <summary>
		/// Indexed by the side flags that Flow combines. The order puts FlowLeft at 1, FlowRight at
		/// 2, FlowForward at 4 and FlowBackward at 8, and every other slot at the sum of the sides
		/// it spreads to, such as FlowAll at 15. Slot 0 stays null because Flow handles the no-side
		/// case before it looks anything up.
		/// </summary>
		public static FluidTempBlock.FluidFlowDelegate[] FlowDirection = new FluidTempBlock.FluidFlowDelegate[]
		{
			null,
			new FluidTempBlock.FluidFlowDelegate(FluidTempBlock.FlowLeft),
			new FluidTempBlock.FluidFlowDelegate(FluidTempBlock.FlowRight),
			new FluidTempBlock.FluidFlowDelegate(FluidTempBlock.FlowLeftRight),
			new FluidTempBlock.FluidFlowDelegate(FluidTempBlock.FlowForward),
			new FluidTempBlock.FluidFlowDelegate(FluidTempBlock.FlowForwardLeft),
			new FluidTempBlock.FluidFlowDelegate(FluidTempBlock.FlowForwardRight),
			new FluidTempBlock.FluidFlowDelegate(FluidTempBlock.FlowLeftRightForward),
			new FluidTempBlock.FluidFlowDelegate(FluidTempBlock.FlowBackward),
			new FluidTempBlock.FluidFlowDelegate(FluidTempBlock.FlowBackwardLeft),
			new FluidTempBlock.FluidFlowDelegate(FluidTempBlock.FlowBackwardRight),
			new FluidTempBlock.FluidFlowDelegate(FluidTempBlock.FlowLeftRightBackward),
			new FluidTempBlock.FluidFlowDelegate(FluidTempBlock.FlowForwardBackward),
			new FluidTempBlock.FluidFlowDelegate(FluidTempBlock.FlowForwardBackwardLeft),
			new FluidTempBlock.FluidFlowDelegate(FluidTempBlock.FlowForwardBackwardRight),
			new FluidTempBlock.FluidFlowDelegate(FluidTempBlock.FlowAll)
		};

		/// <summary>
		/// Voxel type now in this cell, where 0 means empty; Init also stores 0 for boundary cells
		/// and cells with a registered volume.
		/// </summary>
		public byte Type;

		/// <summary>
		/// Type of the fluid being simulated; Flow acts only on cells whose Type equals it, and
		/// Apply stamps it onto cells that still hold volume.
		/// </summary>
		public byte FluidType;

		/// <summary>
		/// Working volume that flow changes; OriginalVolume keeps the value Init read from the
		/// fluid data.
		/// </summary>
		public int Volume;

		public int OriginalVolume;

		public FluidDirections Direction;

		/// <summary>
		/// Raised by Set and Evaporate when the volume changes; Apply writes back only cells that
		/// have it raised, then lowers it.
		/// </summary>
		public bool Dirty;

		public TerrainBlock Block;

		/// <summary>
		/// Null for boundary cells; Flow and FlowBottom check it so that no fluid is moved into
		/// such a cell.
		/// </summary>
		public FluidDatas Data;

		public FluidData FData;

		public ushort x;

		public ushort y;

		public ushort z;

		public float TypeVolume;

		/// <summary>
		/// Links assigned by FluidInterpolation.RelinkBlock and null on the grid edge; Flow checks
		/// each one before it picks a spread routine, and those routines read the links without
		/// checking.
		/// </summary>
		public FluidTempBlock Bottom;

		public FluidTempBlock Left;

		public FluidTempBlock Right;

		public FluidTempBlock Forward;

		public FluidTempBlock Backward;

		public int ChunkId;

		/// <summary>
		/// Position of this cell inside FData.Blocks, taken from the terrain information in Init.
		/// </summary>
		public int FlattenVoxel;

		/// <summary>
		/// Loads the cell at (x, y, z). Without fluid data it becomes a boundary cell with Data
		/// null, Type 0 and full volume. ChunkId is recomputed only when Block is given and
		/// otherwise keeps its prior value.
		/// </summary>
		public void Init(TerrainBlock Block, FluidDatas Data, int x, int y, int z, int FluidType)
		{
			this.FluidType = (byte)FluidType;
			this.Block = Block;
			this.Data = Data;
			this.x = (ushort)x;
			this.y = (ushort)y;
			this.z = (ushort)z;
			FlattenVoxel = 0;
			FData = null;
			Dirty = false;
			TypeVolume = 0f;
			if (Block != null)
			{
				ChunkId = Block.Information.GetChunkIdFromVoxels(x, y, z);
			}
			if (Data != null)
			{
				FlattenVoxel = Block.Information.GetVoxelFlatten(x, y, z);
				FData = Data.Datas[ChunkId];
				// A registered volume at this voxel makes the cell count as full with Type 0,
				// instead of reading type and volume from the voxels.
				if (!Block.HasRegisterVolume(x, y, z))
				{
					Block.Voxels.GetTypeAndVolume(x, y, z, ChunkId, FlattenVoxel, ref Type, ref TypeVolume);
					// A voxel less than half filled is treated as empty, which matches the 0.5
					// floor that Apply writes for every fluid voxel.
					if ((double)TypeVolume < 0.5)
					{
						Type = 0;
					}
					Data.GetVolumeAndDirection(x, y, z, ChunkId, FlattenVoxel, ref Direction, ref OriginalVolume);
					Volume = OriginalVolume;
					return;
				}
				Volume = FluidData.MaxVolume;
				Type = 0;
			}
			else
			{
				this.Block = null;
				this.Data = null;
				Direction = FluidDirections.NONE;
				Volume = FluidData.MaxVolume;
				Type = 0;
			}
		}

		/// <summary>
		/// Resets the cell data but not the neighbour links, so a linked grid can be reused without
		/// relinking.
		/// </summary>
		public void Clear()
		{
			FluidType = 0;
			Block = null;
			Data = null;
			x = 0;
			y = 0;
			z = 0;
			FlattenVoxel = 0;
			FData = null;
			Dirty = false;
			TypeVolume = 0f;
			ChunkId = 0;
			Direction = FluidDirections.NONE;
			OriginalVolume = 0;
			FlattenVoxel = 0;
			Volume = 0;
			Type = 0;
		}

		/// <summary>
		/// Writes a dirty cell back and returns true; clean cells are skipped and return false.
		/// OnPreApply sees the cell before its volume is clamped to MaxVolume.
		/// </summary>
		public bool Apply(FluidInformation Info)
		{
			if (!Dirty)
			{
				return false;
			}
			Info.Constructor.OnPreApply(this);
			if (Volume > 0)
			{
				Type = FluidType;
				if (Volume > FluidData.MaxVolume)
				{
					Volume = FluidData.MaxVolume;
				}
			}
			Dirty = false;
			// A chunk without fluid data gets a pooled FluidData sized to its voxel count, stored
			// in Data.Datas so that later cells of the same chunk reuse it.
			if (FData == null)
			{
				FData = (this.Data.Datas[this.ChunkId] = PoolManager.Pool.GetData<FluidData>("FluidData", false));
				FData.Init(this.Data.VoxelCount);
			}
			FData.Blocks[this.FlattenVoxel].Init((byte)this.Volume, (byte)this.Direction);
			this.Data.States[this.ChunkId].Dirty = true;
			this.Data.Dirty = true;
			if (this.Block != null && this.Block.Voxels != null)
			{
				// Maps volume 0..MaxVolume onto voxel volume 0.5..1.0. For example, half of
				// MaxVolume gives 0.5 + 0.5*0.5 = 0.75, and even 0 stays at the 0.5 that Init
				// still reads as filled.
				this.Block.Voxels.SetTypeAndVolume((int)this.x, (int)this.y, (int)this.z, this.ChunkId, this.FlattenVoxel, this.Type, 0.5f + (float)this.Volume / (float)FluidData.MaxVolume * 0.5f);
			}
			return true;
		}

		/// <summary>
		/// Any non-empty type other than Info.VoxelID counts as solid; empty cells and cells of
		/// that ID do not.
		/// </summary>
		public bool IsSolid(FluidInformation Info)
		{
			return this.Type != 0 && (int)this.Type != (int)Info.VoxelID;
		}

		public bool IsEmpty()
		{
			return this.Type == 0 || (double)this.Volume < 0.5;
		}

		/// <summary>
		/// Removes the fluid only when the cell rests on a solid cell, holds less than
		/// Info.Evaporation and has Type Info.VoxelID; a cell over empty space or on the bottom
		/// edge keeps its fluid.
		/// </summary>
		public void Evaporate(FluidInformation Info)
		{
			if (this.Bottom != null && this.Bottom.IsSolid(Info) && (float)this.Volume < Info.Evaporation && this.Type == Info.VoxelID)
			{
				this.Dirty = true;
				this.Volume = 0;
				this.Type = 0;
			}
		}

		/// <summary>
		/// Moves this cell's fluid for one step, first down through FlowBottom and then sideways
		/// into neighbours that hold less. IgnoreZ limits the sideways spread to Left and Right.
		/// </summary>
		public void Flow(FluidInformation Info, int ChunkId, bool IgnoreZ = false)
		{
			// Boundary cells are skipped, as are cells whose Type differs from FluidType, which
			// includes empty cells when FluidType is non-zero.
			if (this.Data == null || this.Type != this.FluidType)
			{
				return;
			}
			// A cell that starts at MaxVolume or more is set back to MaxVolume at the end,
			// directly rather than through Set, so flowing out does not lower it.
			bool WasFull = false;
			if (this.Volume >= FluidData.MaxVolume)
			{
				WasFull = true;
			}
			FluidTempBlock.FlowBottom(this);
			// When the volume left after falling equals FluidData.RiverVolume, the constructor's
			// OnCascade takes the cell and sideways flow is skipped for this step.
			if (this.Volume == FluidData.RiverVolume)
			{
				Info.Constructor.OnCascade(this, ChunkId);
				return;
			}
			if (this.Volume > 0)
			{
				FluidDirections FluidDirections = FluidDirections.NONE;
				// A side qualifies when it exists, is empty or of the same type, has fluid data
				// and holds less than this cell's volume minus Info.Viscosity. With Viscosity 2
				// and a volume of 10, a neighbour holding 7 qualifies and one holding 8 does not.
				if (this.Left != null && (this.Left.Type == 0 || (int)this.Left.Type == (int)this.Type) && (int)this.Left.Volume < (int)this.Volume - Info.Viscosity && this.Left.Data != null)
				{
					FluidDirections |= FluidDirections.LEFT;
				}
				if (this.Right != null && (this.Right.Type == 0 || (int)this.Right.Type == (int)this.Type) && (int)this.Right.Volume < (int)this.Volume - Info.Viscosity && this.Right.Data != null)
				{
					FluidDirections |= FluidDirections.RIGHT;
				}
				if (!IgnoreZ)
				{
					if (this.Forward != null && (this.Forward.Type == 0 || (int)this.Forward.Type == (int)this.Type) && (int)this.Forward.Volume < (int)this.Volume - Info.Viscosity && this.Forward.Data != null)
					{
						FluidDirections |= FluidDirections.FORWARD;
					}
					if (this.Backward != null && (this.Backward.Type == 0 || (int)this.Backward.Type == (int)this.Type) && (int)this.Backward.Volume < (int)this.Volume - Info.Viscosity && this.Backward.Data != null)
					{
						FluidDirections |= FluidDirections.BACKWARD;
					}
				}
				if (FluidDirections == FluidDirections.NONE)
				{
					this.Direction = FluidDirections.NONE;
				}
				else
				{
					// The combined flags select the matching spread routine from FlowDirection.
					FluidTempBlock.FlowDirection[(int)((byte)FluidDirections)](this);
				}
			}
			if (WasFull)
			{
				this.Volume = FluidData.MaxVolume;
			}
		}

		/// <summary>
		/// The cell is marked Dirty only when its volume changes; a new Direction alone does not
		/// make Apply write it.
		/// </summary>
		public void Set(int Volume, FluidDirections Direction)
		{
			if (this.Volume != Volume)
			{
				this.Volume = Volume;
				this.Dirty = true;
			}
			this.Direction = Direction;
		}

		/// <summary>
		/// Pours as much as fits into the cell below and returns whether anything moved. The cell
		/// below must have fluid data and room under MaxVolume, and must be empty or of the same
		/// type. With room for 3 below and 5 here, 3 move down and 2 stay; both cells then point
		/// BOTTOM.
		/// </summary>
		public static bool FlowBottom(FluidTempBlock Fluid)
		{
			if (Fluid.Bottom != null && Fluid.Bottom.Data != null && (int)Fluid.Volume != 0 && Fluid.Bottom.Volume < FluidData.MaxVolume && (Fluid.Bottom.Type == 0 || (int)Fluid.Bottom.Type == (int)Fluid.Type))
			{
				int MovedVolume = Math.Min(FluidData.MaxVolume - Fluid.Bottom.Volume, (int)Fluid.Volume);
				Fluid.Bottom.Set((int)Fluid.Bottom.Volume + MovedVolume, FluidDirections.BOTTOM);
				Fluid.Set((int)Fluid.Volume - MovedVolume, FluidDirections.BOTTOM);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the first side, tried in the order Left, Right, Forward, Backward, that is
		/// empty, has fluid data and sits over an empty cell with fluid data, or null when none
		/// does. Orientation receives that side's angle in degrees: -90, 90, 0 or -180.
		/// </summary>
		public FluidTempBlock GetEmptyAround(ref float Orientation)
		{
			if (this.Left != null && this.Left.Type == 0 && this.Left.Data != null && this.Left.Bottom != null && this.Left.Bottom.Type == 0 && this.Left.Bottom.Data != null)
			{
				Orientation = -90f;
				return this.Left;
			}
			if (this.Right != null && this.Right.Type == 0 && this.Right.Data != null && this.Right.Bottom != null && this.Right.Bottom.Type == 0 && this.Right.Bottom.Data != null)
			{
				Orientation = 90f;
				return this.Right;
			}
			if (this.Forward != null && this.Forward.Type == 0 && this.Forward.Data != null && this.Forward.Bottom != null && this.Forward.Bottom.Type == 0 && this.Forward.Bottom.Data != null)
			{
				Orientation = 0f;
				return this.Forward;
			}
			if (this.Backward != null && this.Backward.Type == 0 && this.Backward.Data != null && this.Backward.Bottom != null && this.Backward.Bottom.Type == 0 && this.Backward.Bottom.Data != null)
			{
				Orientation = -180f;
				return this.Backward;
			}
			return null;
		}

		/// <summary>
		/// Splits the pair's total evenly and gives an odd unit to the neighbour: with 3 on the
		/// left and 8 here, the total of 11 leaves the left with 6 and this cell with 5. This cell
		/// keeps its Direction, and the neighbour's Direction becomes LEFT.
		/// </summary>
		public static void FlowLeft(FluidTempBlock Fluid)
		{
			int Share = (int)(Fluid.Left.Volume + Fluid.Volume) / 2;
			int Remainder = (int)(Fluid.Left.Volume + Fluid.Volume) % 2;
			Fluid.Left.Set(Share + Remainder, FluidDirections.LEFT);
			Fluid.Set(Share, Fluid.Direction);
		}

		/// <summary>
		/// Same even split as FlowLeft, toward the Right neighbour.
		/// </summary>
		public static void FlowRight(FluidTempBlock Fluid)
		{
			int Share = (int)(Fluid.Right.Volume + Fluid.Volume) / 2;
			int Remainder = (int)(Fluid.Right.Volume + Fluid.Volume) % 2;
			Fluid.Right.Set(Share + Remainder, FluidDirections.RIGHT);
			Fluid.Set(Share, Fluid.Direction);
		}

		/// <summary>
		/// Same even split as FlowLeft, toward the Forward neighbour.
		/// </summary>
		public static void FlowForward(FluidTempBlock Fluid)
		{
			int Share = (int)(Fluid.Forward.Volume + Fluid.Volume) / 2;
			int Remainder = (int)(Fluid.Forward.Volume + Fluid.Volume) % 2;
			Fluid.Forward.Set(Share + Remainder, FluidDirections.FORWARD);
			Fluid.Set(Share, Fluid.Direction);
		}

		/// <summary>
		/// Same even split as FlowLeft, toward the Backward neighbour.
		/// </summary>
		public static void FlowBackward(FluidTempBlock Fluid)
		{
			int Share = (int)(Fluid.Backward.Volume + Fluid.Volume) / 2;
			int Remainder = (int)(Fluid.Backward.Volume + Fluid.Volume) % 2;
			Fluid.Backward.Set(Share + Remainder, FluidDirections.BACKWARD);
			Fluid.Set(Share, Fluid.Direction);
		}

		/// <summary>
		/// Gives each of the three cells a third of their total, then adds the remainder of 1 or 2
		/// to one neighbour. That is the neighbour matching this cell's Direction when it is LEFT
		/// or RIGHT, and Left otherwise. With 2, 4 and 10, the total of 16 gives 5 each, and if
		/// Direction is RIGHT the right side ends with 6.
		/// </summary>
		public static void FlowLeftRight(FluidTempBlock Fluid)
		{
			int Share = (int)(Fluid.Left.Volume + Fluid.Right.Volume + Fluid.Volume) / 3;
			int Remainder = (int)(Fluid.Left.Volume + Fluid.Right.Volume + Fluid.Volume) % 3;
			Fluid.Left.Set(Share, FluidDirections.LEFT);
			Fluid.Right.Set(Share, FluidDirections.RIGHT);
			Fluid.Set(Share, Fluid.Direction);
			if (Remainder != 0)
			{
				if (Fluid.Direction == FluidDirections.LEFT)
				{
					Fluid.Left.Set((int)Fluid.Left.Volume + Remainder, FluidDirections.LEFT);
					return;
				}
				if (Fluid.Direction == FluidDirections.RIGHT)
				{
					Fluid.Right.Set((int)Fluid.Right.Volume + Remainder, FluidDirections.RIGHT);
					return;
				}
				Fluid.Left.Set((int)Fluid.Left.Volume + Remainder, FluidDirections.LEFT);
			}
		}

		/// <summary>
		/// Splits the total of this cell and its Forward and Backward neighbours into three equal
		/// shares; a non-zero remainder is added to one of those neighbours, chosen from this
		/// cell's Direction.
		/// </summary>
		public static void FlowForwardBackward(FluidTempBlock Fluid)
		{
			int Share = (int)(Fluid.Forward.Volume + Fluid.Backward.Volume + Fluid.Volume) / 3;
			int Remainder = (int)(Fluid.Forward.Volume + Fluid.Backward.Volume + Fluid.Volume) % 3;
			Fluid.Forward.Set(Share, FluidDirections.FORWARD);
			Fluid.Backward.Set(Share, FluidDirections.BACKWARD);
			Fluid.Set(Share, Fluid.Direction);
			if (Remainder != 0)
			{
				if (Fluid.Direction == FluidDirections.FORWARD)
				{
					Fluid.Forward.Set((int)Fluid.Forward.Volume + Remainder, FluidDirections.FORWARD);
					return;
				}
				if (Fluid.Direction == FluidDirections.RIGHT)
				{
					Fluid.Backward.Set((int)Fluid.Backward.Volume + Remainder, FluidDirections.BACKWARD);
					return;
				}
				Fluid.Forward.Set((int)Fluid.Forward.Volume + Remainder, FluidDirections.FORWARD);
			}
		}

		/// <summary>
		/// Three-way split like FlowLeftRight over Left and Forward; the remainder goes to the side
		/// named by Direction when it is LEFT or FORWARD, and to Left otherwise.
		/// </summary>
		public static void FlowForwardLeft(FluidTempBlock Fluid)
		{
			int Share = (int)(Fluid.Left.Volume + Fluid.Forward.Volume + Fluid.Volume) / 3;
			int Remainder = (int)(Fluid.Left.Volume + Fluid.Forward.Volume + Fluid.Volume) % 3;
			Fluid.Left.Set(Share, FluidDirections.LEFT);
			Fluid.Forward.Set(Share, FluidDirections.FORWARD);
			Fluid.Set(Share, Fluid.Direction);
			if (Remainder != 0)
			{
				if (Fluid.Direction == FluidDirections.LEFT)
				{
					Fluid.Left.Set((int)Fluid.Left.Volume + Remainder, FluidDirections.LEFT);
					return;
				}
				if (Fluid.Direction == FluidDirections.FORWARD)
				{
					Fluid.Forward.Set((int)Fluid.Forward.Volume + Remainder, FluidDirections.FORWARD);
					return;
				}
				Fluid.Left.Set((int)Fluid.Left.Volume + Remainder, FluidDirections.LEFT);
			}
		}

		/// <summary>
		/// Three-way split over Right and Forward; the remainder goes to the side named by
		/// Direction when it is RIGHT or FORWARD, and to Right otherwise.
		/// </summary>
		public static void FlowForwardRight(FluidTempBlock Fluid)
		{
			int Share = (int)(Fluid.Right.Volume + Fluid.Forward.Volume + Fluid.Volume) / 3;
			int Remainder = (int)(Fluid.Right.Volume + Fluid.Forward.Volume + Fluid.Volume) % 3;
			Fluid.Right.Set(Share, FluidDirections.RIGHT);
			Fluid.Forward.Set(Share, FluidDirections.FORWARD);
			Fluid.Set(Share, Fluid.Direction);
			if (Remainder != 0)
			{
				if (Fluid.Direction == FluidDirections.RIGHT)
				{
					Fluid.Right.Set((int)Fluid.Right.Volume + Remainder, FluidDirections.RIGHT);
					return;
				}
				if (Fluid.Direction == FluidDirections.FORWARD)
				{
					Fluid.Forward.Set((int)Fluid.Forward.Volume + Remainder, FluidDirections.FORWARD);
					return;
				}
				Fluid.Right.Set((int)Fluid.Right.Volume + Remainder, FluidDirections.RIGHT);
			}
		}

		/// <summary>
		/// Three-way split over Left and Backward; the remainder goes to the side named by
		/// Direction when it is LEFT or BACKWARD, and to Left otherwise.
		/// </summary>
		public static void FlowBackwardLeft(FluidTempBlock Fluid)
		{
			int Share = (int)(Fluid.Left.Volume + Fluid.Backward.Volume + Fluid.Volume) / 3;
			int Remainder = (int)(Fluid.Left.Volume + Fluid.Backward.Volume + Fluid.Volume) % 3;
			Fluid.Left.Set(Share, FluidDirections.LEFT);
			Fluid.Backward.Set(Share, FluidDirections.BACKWARD);
			Fluid.Set(Share, Fluid.Direction);
			if (Remainder != 0)
			{
				if (Fluid.Direction == FluidDirections.LEFT)
				{
					Fluid.Left.Set((int)Fluid.Left.Volume + Remainder, FluidDirections.LEFT);
					return;
				}
				if (Fluid.Direction == FluidDirections.BACKWARD)
				{
					Fluid.Backward.Set((int)Fluid.Backward.Volume + Remainder, FluidDirections.BACKWARD);
					return;
				}
				Fluid.Left.Set((int)Fluid.Left.Volume + Remainder, FluidDirections.LEFT);
			}
		}

		/// <summary>
		/// Three-way split over Right and Backward; the remainder goes to the side named by
		/// Direction when it is RIGHT or BACKWARD, and to Right otherwise.
		/// </summary>
		public static void FlowBackwardRight(FluidTempBlock Fluid)
		{
			int Share = (int)(Fluid.Right.Volume + Fluid.Backward.Volume + Fluid.Volume) / 3;
			int Remainder = (int)(Fluid.Right.Volume + Fluid.Backward.Volume + Fluid.Volume) % 3;
			Fluid.Right.Set(Share, FluidDirections.RIGHT);
			Fluid.Backward.Set(Share, FluidDirections.BACKWARD);
			Fluid.Set(Share, Fluid.Direction);
			if (Remainder != 0)
			{
				if (Fluid.Direction == FluidDirections.RIGHT)
				{
					Fluid.Right.Set((int)Fluid.Right.Volume + Remainder, FluidDirections.RIGHT);
					return;
				}
				if (Fluid.Direction == FluidDirections.BACKWARD)
				{
					Fluid.Backward.Set((int)Fluid.Backward.Volume + Remainder, FluidDirections.BACKWARD);
					return;
				}
				Fluid.Right.Set((int)Fluid.Right.Volume + Remainder, FluidDirections.RIGHT);
			}
		}

		/// <summary>
		/// Four-way split over Left, Right and Forward; the remainder, at most 3, goes to the side
		/// named by Direction, or to Left. With 4, 5, 6 and 8, the total of 23 gives 5 each and
		/// leaves 3.
		/// </summary>
		public static void FlowLeftRightForward(FluidTempBlock Fluid)
		{
			int Share = (int)(Fluid.Left.Volume + Fluid.Right.Volume + Fluid.Forward.Volume + Fluid.Volume) / 4;
			int Remainder = (int)(Fluid.Left.Volume + Fluid.Right.Volume + Fluid.Forward.Volume + Fluid.Volume) % 4;
			Fluid.Left.Set(Share, FluidDirections.LEFT);
			Fluid.Right.Set(Share, FluidDirections.RIGHT);
			Fluid.Forward.Set(Share, FluidDirections.FORWARD);
			Fluid.Set(Share, Fluid.Direction);
			if (Remainder != 0)
			{
				if (Fluid.Direction == FluidDirections.LEFT)
				{
					Fluid.Left.Set((int)Fluid.Left.Volume + Remainder, FluidDirections.LEFT);
					return;
				}
				if (Fluid.Direction == FluidDirections.RIGHT)
				{
					Fluid.Right.Set((int)Fluid.Right.Volume + Remainder, FluidDirections.RIGHT);
					return;
				}
				if (Fluid.Direction == FluidDirections.FORWARD)
				{
					Fluid.Forward.Set((int)Fluid.Forward.Volume + Remainder, FluidDirections.FORWARD);
					return;
				}
				Fluid.Left.Set((int)Fluid.Left.Volume + Remainder, FluidDirections.LEFT);
			}
		}

		/// <summary>
		/// Four-way split over Left, Right and Backward; the remainder goes to the side named by
		/// Direction when it is one of those three, and to Left otherwise.
		/// </summary>
		public static void FlowLeftRightBackward(FluidTempBlock Fluid)
		{
			int Share = (int)(Fluid.Left.Volume + Fluid.Right.Volume + Fluid.Backward.Volume + Fluid.Volume) / 4;
			int Remainder = (int)(Fluid.Left.Volume + Fluid.Right.Volume + Fluid.Backward.Volume + Fluid.Volume) % 4;
			Fluid.Left.Set(Share, FluidDirections.LEFT);
			Fluid.Right.Set(Share, FluidDirections.RIGHT);
			Fluid.Backward.Set(Share, FluidDirections.BACKWARD);
			Fluid.Set(Share, Fluid.Direction);
			if (Remainder != 0)
			{
				if (Fluid.Direction == FluidDirections.LEFT)
				{
					Fluid.Left.Set((int)Fluid.Left.Volume + Remainder, FluidDirections.LEFT);
					return;
				}
				if (Fluid.Direction == FluidDirections.RIGHT)
				{
					Fluid.Right.Set((int)Fluid.Right.Volume + Remainder, FluidDirections.RIGHT);
					return;
				}
				if (Fluid.Direction == FluidDirections.BACKWARD)
				{
					Fluid.Backward.Set((int)Fluid.Backward.Volume + Remainder, FluidDirections.BACKWARD);
					return;
				}
				Fluid.Left.Set((int)Fluid.Left.Volume + Remainder, FluidDirections.LEFT);
			}
		}

		/// <summary>
		/// Four-way split over Left, Forward and Backward; a non-zero remainder is added to one
		/// neighbour chosen from this cell's Direction.
		/// </summary>
		public static void FlowForwardBackwardLeft(FluidTempBlock Fluid)
		{
			int Share = (int)(Fluid.Left.Volume + Fluid.Forward.Volume + Fluid.Backward.Volume + Fluid.Volume) / 4;
			int Remainder = (int)(Fluid.Left.Volume + Fluid.Forward.Volume + Fluid.Backward.Volume + Fluid.Volume) % 4;
			Fluid.Left.Set(Share, FluidDirections.LEFT);
			Fluid.Forward.Set(Share, FluidDirections.FORWARD);
			Fluid.Backward.Set(Share, FluidDirections.BACKWARD);
			Fluid.Set(Share, Fluid.Direction);
			if (Remainder != 0)
			{
				if (Fluid.Direction == FluidDirections.LEFT)
				{
					Fluid.Left.Set((int)Fluid.Left.Volume + Remainder, FluidDirections.LEFT);
					return;
				}
				if (Fluid.Direction == FluidDirections.FORWARD)
				{
					Fluid.Forward.Set((int)Fluid.Forward.Volume + Remainder, FluidDirections.FORWARD);
					return;
				}
				if (Fluid.Direction == FluidDirections.BACKWARD)
				{
					Fluid.Backward.Set((int)Fluid.Forward.Volume + Remainder, FluidDirections.BACKWARD);
					return;
				}
				Fluid.Left.Set((int)Fluid.Left.Volume + Remainder, FluidDirections.LEFT);
			}
		}

		/// <summary>
		/// Four-way split over Right, Forward and Backward; a non-zero remainder is added to one
		/// neighbour chosen from this cell's Direction.
		/// </summary>
		public static void FlowForwardBackwardRight(FluidTempBlock Fluid)
		{
			int Share = (int)(Fluid.Right.Volume + Fluid.Forward.Volume + Fluid.Backward.Volume + Fluid.Volume) / 4;
			int Remainder = (int)(Fluid.Right.Volume + Fluid.Forward.Volume + Fluid.Backward.Volume + Fluid.Volume) % 4;
			Fluid.Right.Set(Share, FluidDirections.RIGHT);
			Fluid.Forward.Set(Share, FluidDirections.FORWARD);
			Fluid.Backward.Set(Share, FluidDirections.BACKWARD);
			Fluid.Set(Share, Fluid.Direction);
			if (Remainder != 0)
			{
				if (Fluid.Direction == FluidDirections.RIGHT)
				{
					Fluid.Right.Set((int)Fluid.Right.Volume + Remainder, FluidDirections.RIGHT);
					return;
				}
				if (Fluid.Direction == FluidDirections.FORWARD)
				{
					Fluid.Forward.Set((int)Fluid.Forward.Volume + Remainder, FluidDirections.FORWARD);
					return;
				}
				if (Fluid.Direction == FluidDirections.BACKWARD)
				{
					Fluid.Backward.Set((int)Fluid.Forward.Volume + Remainder, FluidDirections.BACKWARD);
					return;
				}
				Fluid.Forward.Set((int)Fluid.Forward.Volume + Remainder, FluidDirections.FORWARD);
			}
		}

		/// <summary>
		/// Five-way split over all four sides and this cell; the remainder, at most 4, is added to
		/// one neighbour chosen from Direction. With 3, 4, 5, 6 and 9, the total of 27 gives 5 each
		/// and leaves 2.
		/// </summary>
		public static void FlowAll(FluidTempBlock Fluid)
		{
			int Share = (int)(Fluid.Left.Volume + Fluid.Right.Volume + Fluid.Forward.Volume + Fluid.Backward.Volume + Fluid.Volume) / 5;
			int Remainder = (int)(Fluid.Left.Volume + Fluid.Right.Volume + Fluid.Forward.Volume + Fluid.Backward.Volume + Fluid.Volume) % 5;
			Fluid.Left.Set(Share, FluidDirections.LEFT);
			Fluid.Right.Set(Share, FluidDirections.RIGHT);
			Fluid.Forward.Set(Share, FluidDirections.FORWARD);
			Fluid.Backward.Set(Share, FluidDirections.BACKWARD);
			Fluid.Set(Share, Fluid.Direction);
			if (Remainder != 0)
			{
				if (Fluid.Direction == FluidDirections.LEFT)
				{
					Fluid.Left.Set((int)Fluid.Left.Volume + Remainder, FluidDirections.LEFT);
					return;
				}
				if (Fluid.Direction == FluidDirections.RIGHT)
				{
					Fluid.Right.Set((int)Fluid.Right.Volume + Remainder, FluidDirections.RIGHT);
					return;
				}
				if (Fluid.Direction == FluidDirections.FORWARD)
				{
					Fluid.Forward.Set((int)Fluid.Forward.Volume + Remainder, FluidDirections.FORWARD);
					return;
				}
				if (Fluid.Direction == FluidDirections.BACKWARD)
				{
					Fluid.Backward.Set((int)Fluid.Forward.Volume + Remainder, FluidDirections.BACKWARD);
					return;
				}
				Fluid.Left.Set((int)Fluid.Left.Volume + Remainder, FluidDirections.FORWARD);
			}
		}
	}
}
