/*
 * Moves fluid between the cells of one cube of Size cells per axis, stored flat at x * Size * Size
 * + y * Size + z. Flow handles one cell per call. It pours as much of the cell's volume as fits
 * into the cell one step down in y, then levels what is left with the open, lower sideways
 * neighbours along x and, unless IgnoreZ is set, along z. Writes go through Set, which records a
 * direction and marks the cell in Dirty, so the caller can tell which cells changed since the last
 * Init or Clear. Each move keeps the summed volume of the cells it touches.
 */
using UnityEngine;
using System.Collections;
using System;

namespace TerrainEngine
{
    /// <summary>
    /// Size is the cube's edge in cells, and all of Flow's neighbour offsets derive from it.
    /// </summary>
    public class AdvancedFluidFlow : IPoolable
    {
        /// <summary>
        /// Volume of a full cell; the downward pour never fills a cell past it.
        /// </summary>
        public static byte MaxVolume = 255;

        /// <summary>
        /// Cube of Size cells per axis, laid out x * Size * Size + y * Size + z.
        /// </summary>
        public FluidInfo[]                  Fluids;
        /// <summary>
        /// Marks cells written through Set. Loading a cell with the per-cell Init leaves its bit
        /// clear.
        /// </summary>
        public BitArray                     Dirty;
        public int                          Size;

        public AdvancedFluidFlow()
        {

        }

        /// <summary>
        /// Arrays are reused when they are already large enough. The loop resets every element of
        /// the array, including any beyond Size cubed, to type 0, volume 0 and direction NONE.
        /// </summary>
        public void Init(int VoxelPerChunk)
        {
            Size = VoxelPerChunk;
            if(Fluids == null || Fluids.Length < VoxelPerChunk * VoxelPerChunk * VoxelPerChunk)
            {
                Fluids = new FluidInfo[VoxelPerChunk * VoxelPerChunk * VoxelPerChunk];
            }
            if(Dirty == null || Dirty.Length < VoxelPerChunk * VoxelPerChunk * VoxelPerChunk)
            {
                Dirty = new BitArray(VoxelPerChunk * VoxelPerChunk * VoxelPerChunk);
            }else
            {
                Dirty.SetAll(false);
            }
            for (int z = Fluids.Length - 1; z >= 0; z--)
            {
                Fluids[z] = new FluidInfo();
            }
        }

        /// <summary>
        /// Loads one cell without touching Dirty, so loading does not count as a change. x, y and z
        /// must each be below Size.
        /// </summary>
        public void Init(int x, int y, int z, int ChunkId, byte Type, byte Volume, AdvancedFastFluidData.FluidDirections Direction)
        {
            x = x * Size * Size + y * Size + z;
            Fluids[x].ChunkId = ChunkId;
            Fluids[x].Type = Type;
            Fluids[x].Volume = Volume;
            Fluids[x].Direction = Direction;
        }

        /// <summary>
        /// Resets only Dirty; cell contents stay until the next Init.
        /// </summary>
        public override void Clear()
        {
            if(Dirty != null)
            {
                Dirty.SetAll(false);
            }
        }

        /// <summary>
        /// Volume is cast to byte, so callers keep it within 0 to 255. ChunkId is left as it was.
        /// </summary>
        public void Set(int Index, byte Type, int Volume, AdvancedFastFluidData.FluidDirections Direction)
        {
            Fluids[Index].Type      = Type;
            Fluids[Index].Volume    = (byte)( Volume );
            Fluids[Index].Direction = Direction;
            Dirty[Index] = true;
        }

        /// <summary>
        /// Nothing checks bounds. The caller must pick a cell whose neighbours one step down in y
        /// and one step either way in x and z all lie inside the cube. The z neighbours are read
        /// even when IgnoreZ is set.
        /// </summary>
        public void Flow(FastFluidInformation Info, int x, int y, int z, bool IgnoreZ)
        {
            int          Index         = x * Size * Size + y * Size + z;
            byte         Type          = Info.VoxelId;
            AdvancedFastFluidData.FluidDirections newDir = AdvancedFastFluidData.FluidDirections.NONE;

            FluidInfo    Core          = Fluids[Index];

            // Cells holding any other type are skipped, and that includes empty ones unless
            // VoxelId is 0.
            if (Core.Type != Type) { return; }
            // In this layout, -Size is one cell down in y, plus or minus Size * Size steps along
            // x, and plus or minus 1 steps along z. So Bottom is y - 1, Left and Right are x - 1
            // and x + 1, and Backward and Forward are z - 1 and z + 1.
            int OffsetX = -Size;
            int OffsetY = Size * Size, OffsetY_Reverse = -Size * Size;
            int OffsetZ = -1, OffsetZ_Reverse = 1;
            // The pour goes first. The lower cell takes as much as fits if it is empty-typed or
            // holds the same fluid. A core of 200 over a bottom of 100 gives min(155, 200) = 155,
            // leaving 45 in the core and the bottom full at 255; both cells are tagged BOTTOM.
            if (Core.Volume != 0)
            {
                    {
                        FluidInfo Bottom = Fluids[Index + OffsetX];
                        if (Bottom.Volume < AdvancedFluidFlow.MaxVolume && ( Bottom.Type == 0 || Bottom.Type == Core.Type) )
                        {
                            int toGive = Math.Min(AdvancedFluidFlow.MaxVolume - Bottom.Volume, (int)Core.Volume);
                            Set(Index + OffsetX, Type, Bottom.Volume + toGive, AdvancedFastFluidData.FluidDirections.BOTTOM);
                            Set(Index, Type, Core.Volume - toGive, AdvancedFastFluidData.FluidDirections.BOTTOM);
                        }
                    }
            }
            // FluidInfo is a struct, so Core is a copy. It must be read again after the pour, or
            // the sideways split would use the volume from before the pour.
            Core      = Fluids[Index];
            FluidInfo Left      = Fluids[Index + OffsetY_Reverse];
            FluidInfo Right     = Fluids[Index + OffsetY];
            FluidInfo Backward  = Fluids[Index + OffsetZ];
            FluidInfo Forward   = Fluids[Index + OffsetZ_Reverse];

            // A cell emptied by the pour keeps BOTTOM and newDir stays NONE, which no case
            // matches, so nothing more happens to it.
            if (Core.Volume > 0)
            {
                AdvancedFastFluidData.FluidDirections Possibilities = AdvancedFastFluidData.FluidDirections.NONE;
                // A neighbour qualifies when it is empty-typed or the same fluid and strictly
                // lower. Equal volumes do not flow, so a level surface settles.
                if (Left.Type == 0 || Left.Type == Type)
                {
                    if (Left.Volume < Core.Volume)
                    {
                        Possibilities |= AdvancedFastFluidData.FluidDirections.LEFT;
                    }
                }

                if (Right.Type == 0 || Right.Type == Type)
                {
                    if (Right.Volume < Core.Volume)
                    {
                        Possibilities |= AdvancedFastFluidData.FluidDirections.RIGHT;
                    }
                }
                // With IgnoreZ only Left and Right can be chosen, so only the LEFT, RIGHT and LEFT
                // | RIGHT cases can run.
                if (!IgnoreZ)
                {

                    if (Forward.Type == 0 || Forward.Type == Type)
                    {
                        if (Forward.Volume < Core.Volume)
                        {
                            Possibilities |= AdvancedFastFluidData.FluidDirections.FORWARD;
                        }
                    }


                    if (Backward.Type == 0 || Backward.Type == Type)
                    {

                        if (Backward.Volume < Core.Volume)
                        {
                            Possibilities |= AdvancedFastFluidData.FluidDirections.BACKWARD;
                        }
                    }
                }

                if (Possibilities == AdvancedFastFluidData.FluidDirections.NONE)
                {
                    // Written directly rather than through Set, so a cell that cannot spread is
                    // not marked in Dirty.
                    Fluids[Index].Direction = AdvancedFastFluidData.FluidDirections.NONE;
                    return;
                }
                newDir = Possibilities;
            }

            // There is one case for each of the 15 non-empty sets of the four sideways bits. Each
            // case pools the core with the chosen neighbours, gives each cell the floor of the
            // mean and places the remainder so the total is kept. The base writes tag each
            // neighbour with its own side, while the core keeps its previous direction.
            switch (newDir)
            {
                case AdvancedFastFluidData.FluidDirections.LEFT:
                    // Two cells: a core of 100 and a left cell of 31 pool to 131, so the core
                    // keeps 65 and the left cell takes 65 + 1 = 66.
                    int CoreVolume  = (Left.Volume + Core.Volume) / 2;
                    int Toremove    = (Left.Volume + Core.Volume) % 2;
                    Set(Index + OffsetY_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.LEFT);
                    Set(Index, Type, CoreVolume, Core.Direction);
                    break;
                case AdvancedFastFluidData.FluidDirections.RIGHT:
                    CoreVolume      = (Right.Volume + Core.Volume) / 2;
                    Toremove        = (Right.Volume + Core.Volume) % 2;
                    Set(Index + OffsetY, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.RIGHT);
                    Set(Index, Type, CoreVolume, Core.Direction);
                    break;
                case AdvancedFastFluidData.FluidDirections.FORWARD:
                    CoreVolume      = (Forward.Volume + Core.Volume) / 2;
                    Toremove        = (Forward.Volume + Core.Volume) % 2;
                    Set(Index + OffsetZ_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.FORWARD);
                    Set(Index, Type, CoreVolume, Core.Direction);
                    break;
                case AdvancedFastFluidData.FluidDirections.BACKWARD:
                    CoreVolume      = (Backward.Volume + Core.Volume) / 2;
                    Toremove        = (Backward.Volume + Core.Volume) % 2;
                    Set(Index + OffsetZ, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.BACKWARD);
                    Set(Index, Type, CoreVolume, Core.Direction);
                    break;
                case AdvancedFastFluidData.FluidDirections.LEFT | AdvancedFastFluidData.FluidDirections.RIGHT:
                    // Core 100 with both sides empty: 100 / 3 is 33 with 1 left over. All three
                    // cells get 33, then one side is raised to 34.
                    CoreVolume      = (Left.Volume + Right.Volume + Core.Volume) / 3;
                    Toremove        = (Left.Volume + Right.Volume + Core.Volume) % 3;
                    Set(Index + OffsetY_Reverse, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.LEFT);
                    Set(Index + OffsetY, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.RIGHT);
                    Set(Index, Type, CoreVolume, Core.Direction);
                    // When there is a leftover, the core's previous direction chooses which
                    // neighbour takes it on top of its share. Any other direction falls back to
                    // the first listed neighbour.
                    if (Toremove > 0)
                    {
                        // Right after a pour the core's direction is BOTTOM, which matches neither
                        // side, so the leftover takes the fallback.
                        if (Core.Direction == AdvancedFastFluidData.FluidDirections.LEFT)
                        {
                            Set(Index + OffsetY_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.LEFT);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.RIGHT)
                        {
                            Set(Index + OffsetY, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.RIGHT);
                        }else
                        {
                            Set(Index + OffsetY_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.LEFT);
                        }

                    }
                    break;

                // Same three-way split along z. The leftover falls back to the z + 1 cell tagged
                // FORWARD.
                case AdvancedFastFluidData.FluidDirections.FORWARD | AdvancedFastFluidData.FluidDirections.BACKWARD:
                    CoreVolume = (Forward.Volume + Backward.Volume + Core.Volume) / 3;
                    Toremove = (Forward.Volume + Backward.Volume + Core.Volume) % 3;
                    Set(Index + OffsetZ_Reverse, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.FORWARD);
                    Set(Index + OffsetZ, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.BACKWARD);
                    Set(Index, Type, CoreVolume, Core.Direction);
                    if (Toremove > 0)
                    {
                        if (Core.Direction == AdvancedFastFluidData.FluidDirections.FORWARD)
                        {
                            Set(Index + OffsetZ_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.FORWARD);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.BACKWARD)
                        {
                            Set(Index + OffsetZ, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.BACKWARD);
                        }
                        else
                        {
                            Set(Index + OffsetZ_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.FORWARD);
                        }

                    }
                    break;

                // Mixed pair of one x and one z neighbour. The leftover follows a LEFT or FORWARD
                // core direction and otherwise goes to the x - 1 cell.
                case AdvancedFastFluidData.FluidDirections.LEFT | AdvancedFastFluidData.FluidDirections.FORWARD:
                    CoreVolume = (Left.Volume + Forward.Volume + Core.Volume) / 3;
                    Toremove = (Left.Volume + Forward.Volume + Core.Volume) % 3;
                    Set(Index + OffsetY_Reverse, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.LEFT);
                    Set(Index + OffsetZ_Reverse, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.FORWARD);
                    Set(Index, Type, CoreVolume, Core.Direction);
                    if (Toremove > 0)
                    {
                        if (Core.Direction == AdvancedFastFluidData.FluidDirections.LEFT)
                        {
                            Set(Index + OffsetY_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.LEFT);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.FORWARD)
                        {
                            Set(Index + OffsetZ_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.FORWARD);
                        }
                        else
                        {
                            Set(Index + OffsetY_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.LEFT);
                        }
                    }
                    break;
                // Mixed pair with the x + 1 cell. Any core direction other than RIGHT or FORWARD
                // sends the leftover to the x + 1 cell.
                case AdvancedFastFluidData.FluidDirections.RIGHT | AdvancedFastFluidData.FluidDirections.FORWARD:
                    CoreVolume = (Right.Volume + Forward.Volume + Core.Volume) / 3;
                    Toremove = (Right.Volume + Forward.Volume + Core.Volume) % 3;
                    Set(Index + OffsetY, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.RIGHT);
                    Set(Index + OffsetZ_Reverse, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.FORWARD);
                    Set(Index, Type, CoreVolume, Core.Direction);
                    if (Toremove > 0)
                    {
                        if (Core.Direction == AdvancedFastFluidData.FluidDirections.RIGHT)
                        {
                            Set(Index + OffsetY, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.RIGHT);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.FORWARD)
                        {
                            Set(Index + OffsetZ_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.FORWARD);
                        }
                        else
                        {
                            Set(Index + OffsetY, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.RIGHT);
                        }
                    }
                    break;
                // Mixed pair with the z - 1 cell. The fallback for the leftover is the x - 1 cell.
                case AdvancedFastFluidData.FluidDirections.LEFT | AdvancedFastFluidData.FluidDirections.BACKWARD:
                    CoreVolume = (Left.Volume + Backward.Volume + Core.Volume) / 3;
                    Toremove = (Left.Volume + Backward.Volume + Core.Volume) % 3;
                    Set(Index + OffsetY_Reverse, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.LEFT);
                    Set(Index + OffsetZ, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.BACKWARD);
                    Set(Index, Type, CoreVolume, Core.Direction);
                    if (Toremove > 0)
                    {
                        if (Core.Direction == AdvancedFastFluidData.FluidDirections.LEFT)
                        {
                            Set(Index + OffsetY_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.LEFT);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.BACKWARD)
                        {
                            Set(Index + OffsetZ, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.BACKWARD);
                        }
                        else
                        {
                            Set(Index + OffsetY_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.LEFT);
                        }
                    }
                    break;
                // Mixed pair of the x + 1 and z - 1 cells. The fallback for the leftover is the x
                // + 1 cell.
                case AdvancedFastFluidData.FluidDirections.RIGHT | AdvancedFastFluidData.FluidDirections.BACKWARD:
                    CoreVolume = (Right.Volume + Backward.Volume + Core.Volume) / 3;
                    Toremove = (Right.Volume + Backward.Volume + Core.Volume) % 3;
                    Set(Index + OffsetY, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.RIGHT);
                    Set(Index + OffsetZ, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.BACKWARD);
                    Set(Index, Type, CoreVolume, Core.Direction);
                    if (Toremove > 0)
                    {
                        if (Core.Direction == AdvancedFastFluidData.FluidDirections.RIGHT)
                        {
                            Set(Index + OffsetY, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.RIGHT);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.BACKWARD)
                        {
                            Set(Index + OffsetZ, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.BACKWARD);
                        }
                        else
                        {
                            Set(Index + OffsetY, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.RIGHT);
                        }
                    }
                    break;
                case AdvancedFastFluidData.FluidDirections.LEFT | AdvancedFastFluidData.FluidDirections.RIGHT | AdvancedFastFluidData.FluidDirections.FORWARD:
                    // Four cells: a core of 103 with three empty neighbours gives 25 each with 3
                    // left over. The core takes 3 / 2 = 1 for 26 and one neighbour (3 + 1) / 2 = 2
                    // for 27, and 26 + 27 + 25 + 25 = 103.
                    CoreVolume = (Left.Volume + Right.Volume + Forward.Volume + Core.Volume) / 4;
                    Toremove = (Left.Volume + Right.Volume + Forward.Volume + Core.Volume) % 4;
                    Set(Index + OffsetY_Reverse, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.LEFT);
                    Set(Index + OffsetY, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.RIGHT);
                    Set(Index + OffsetZ_Reverse, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.FORWARD);
                    Set(Index, Type, CoreVolume + Toremove / 2, Core.Direction);
                    // The core keeps half the leftover: a whole leftover of up to 4 could lift the
                    // neighbour past 255, which Set would wrap.
                    Toremove = (Toremove + 1) / 2;
                    // The core's rem / 2 and this (rem + 1) / 2 add up to the remainder for every
                    // value: 0 + 1 for 1, 1 + 1 for 2 and 1 + 2 for 3.
                    if (Toremove > 0)
                    {
                        if (Core.Direction == AdvancedFastFluidData.FluidDirections.LEFT)
                        {
                            Set(Index + OffsetY_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.LEFT);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.RIGHT)
                        {
                            Set(Index + OffsetY, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.RIGHT);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.FORWARD)
                        {
                            Set(Index + OffsetZ_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.FORWARD);
                        }
                        else
                        {
                            Set(Index + OffsetY_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.LEFT);
                        }
                    }
                    break;
                // Same four-way split with the z - 1 cell in place of z + 1. The fallback for the
                // leftover is the x - 1 cell.
                case AdvancedFastFluidData.FluidDirections.LEFT | AdvancedFastFluidData.FluidDirections.RIGHT | AdvancedFastFluidData.FluidDirections.BACKWARD:
                    CoreVolume = (Left.Volume + Right.Volume + Backward.Volume + Core.Volume) / 4;
                    Toremove = (Left.Volume + Right.Volume + Backward.Volume + Core.Volume) % 4;
                    Set(Index + OffsetY_Reverse, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.LEFT);
                    Set(Index + OffsetY, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.RIGHT);
                    Set(Index + OffsetZ, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.BACKWARD);
                    Set(Index, Type, CoreVolume + Toremove / 2, Core.Direction);
                    // The core keeps half the leftover: a whole leftover of up to 4 could lift the
                    // neighbour past 255, which Set would wrap.
                    Toremove = (Toremove + 1) / 2;
                    if (Toremove > 0)
                    {
                        if (Core.Direction == AdvancedFastFluidData.FluidDirections.LEFT)
                        {
                            Set(Index + OffsetY_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.LEFT);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.RIGHT)
                        {
                            Set(Index + OffsetY, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.RIGHT);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.BACKWARD)
                        {
                            Set(Index + OffsetZ, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.BACKWARD);
                        }
                        else
                        {
                            Set(Index + OffsetY_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.LEFT);
                        }
                    }
                    break;
                // Four-way split over x - 1 and both z neighbours. The fallback for the leftover
                // is the x - 1 cell.
                case AdvancedFastFluidData.FluidDirections.LEFT | AdvancedFastFluidData.FluidDirections.FORWARD | AdvancedFastFluidData.FluidDirections.BACKWARD:
                    CoreVolume = (Left.Volume + Forward.Volume + Backward.Volume + Core.Volume) / 4;
                    Toremove = (Left.Volume + Forward.Volume + Backward.Volume + Core.Volume) % 4;
                    Set(Index + OffsetY_Reverse, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.LEFT);
                    Set(Index + OffsetZ_Reverse, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.FORWARD);
                    Set(Index + OffsetZ, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.BACKWARD);
                    Set(Index, Type, CoreVolume + Toremove / 2, Core.Direction);
                    // The core keeps half the leftover: a whole leftover of up to 4 could lift the
                    // neighbour past 255, which Set would wrap.
                    Toremove = (Toremove + 1) / 2;
                    if (Toremove > 0)
                    {
                        if (Core.Direction == AdvancedFastFluidData.FluidDirections.LEFT)
                        {
                            Set(Index + OffsetY_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.LEFT);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.FORWARD)
                        {
                            Set(Index + OffsetZ_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.FORWARD);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.BACKWARD)
                        {
                            Set(Index + OffsetZ, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.BACKWARD);
                        }
                        else
                        {
                            Set(Index + OffsetY_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.LEFT);
                        }
                    }
                    break;
                case AdvancedFastFluidData.FluidDirections.RIGHT | AdvancedFastFluidData.FluidDirections.FORWARD | AdvancedFastFluidData.FluidDirections.BACKWARD:
                    CoreVolume = (Right.Volume + Forward.Volume + Backward.Volume + Core.Volume) / 4;
                    Toremove = (Right.Volume + Forward.Volume + Backward.Volume + Core.Volume) % 4;
                    Set(Index + OffsetY, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.RIGHT);
                    Set(Index + OffsetZ_Reverse, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.FORWARD);
                    Set(Index + OffsetZ, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.BACKWARD);
                    Set(Index, Type, CoreVolume + Toremove / 2, Core.Direction);
                    // The core keeps half the leftover: a whole leftover of up to 4 could lift the
                    // neighbour past 255, which Set would wrap.
                    Toremove = (Toremove + 1) / 2;
                    if (Toremove > 0)
                    {
                        if (Core.Direction == AdvancedFastFluidData.FluidDirections.RIGHT)
                        {
                            Set(Index + OffsetY, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.RIGHT);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.FORWARD)
                        {
                            Set(Index + OffsetZ_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.FORWARD);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.BACKWARD)
                        {
                            Set(Index + OffsetZ, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.BACKWARD);
                        }
                        else
                        {
                            // Unlike the other three-neighbour cases, the fallback here is the z +
                            // 1 cell, not the x neighbour listed first.
                            Set(Index + OffsetZ_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.FORWARD);
                        }
                    }
                    break;
                case AdvancedFastFluidData.FluidDirections.LEFT | AdvancedFastFluidData.FluidDirections.RIGHT | AdvancedFastFluidData.FluidDirections.FORWARD | AdvancedFastFluidData.FluidDirections.BACKWARD:
                    // Five cells: a core of 254 with four empty neighbours gives 50 each with 4
                    // left over. The core ends at 52, one neighbour at 52 and the other three at
                    // 50, which is 254 in all.
                    CoreVolume = (Left.Volume + Right.Volume + Forward.Volume + Backward.Volume + Core.Volume) / 5;
                    Toremove = (Left.Volume + Right.Volume + Forward.Volume + Backward.Volume + Core.Volume) % 5;
                    Set(Index + OffsetY_Reverse, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.LEFT);
                    Set(Index + OffsetY, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.RIGHT);
                    Set(Index + OffsetZ_Reverse, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.FORWARD);
                    Set(Index + OffsetZ, Type, CoreVolume, AdvancedFastFluidData.FluidDirections.BACKWARD);
                    Set(Index, Type, CoreVolume + Toremove / 2, Core.Direction);
                    // The core keeps half the leftover: a whole leftover of up to 4 could lift the
                    // neighbour past 255, which Set would wrap.
                    Toremove = (Toremove + 1) / 2;
                    if (Toremove > 0)
                    {
                        if (Core.Direction == AdvancedFastFluidData.FluidDirections.LEFT)
                        {
                            Set(Index + OffsetY_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.LEFT);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.RIGHT)
                        {
                            Set(Index + OffsetY, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.RIGHT);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.FORWARD)
                        {
                            Set(Index + OffsetZ_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.FORWARD);
                        }
                        else if (Core.Direction == AdvancedFastFluidData.FluidDirections.BACKWARD)
                        {
                            Set(Index + OffsetZ, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.BACKWARD);
                        }
                        else
                        {
                            Set(Index + OffsetY_Reverse, Type, CoreVolume + Toremove, AdvancedFastFluidData.FluidDirections.FORWARD);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// ChunkId is set only by the per-cell Init. In Flow, Type 0 accepts any fluid. Volume runs
        /// from 0 to MaxVolume. Direction records the last move that wrote the cell as a receiver,
        /// or BOTTOM on both cells of a pour.
        /// </summary>
        public struct FluidInfo
        {
            public int ChunkId;
            public byte Type;
            public byte Volume;
            public AdvancedFastFluidData.FluidDirections Direction;
        }

    }
}
