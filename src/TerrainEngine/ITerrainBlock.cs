/*
 * Base class for one cubic block of a voxel terrain: it holds VoxelsPerAxis voxels per axis and
 * links to the 26 surrounding blocks. The links live in 27 slots addressed as x*9 + y*3 + z, where
 * slot 13 stands for the block itself. Voxel reads and writes go straight to this block's Voxels
 * when the caller passes Safe. Otherwise they pass through GetAroundBlock, which rewrites
 * out-of-range coordinates into the owning neighbor's local frame. Height queries walk a voxel
 * column up or down, crossing into TopBlock or BottomBlock, and turn volumes into world heights
 * with InterpolateHeight; normals are built from eight such heights. Init clears the links and
 * sets the positions that every coordinate conversion here relies on.
 */
using System;
using UnityEngine;

namespace TerrainEngine {

    /// <summary>
    /// Class that represents a block used by the Terrain.
    /// This class can be inherited.
    /// </summary>
    public abstract class ITerrainBlock : ITerrainObject {

        /// <summary>
        ///Position of the block
        ///(Terrain[LocalPosition.x, LocalPosition.y, LocalPosition.z]
        /// </summary>
        public VectorI3 LocalPosition;

        /// <summary>
        /// World voxel position.
        /// (LocalPosition.x,LocalPosition.y,LocalPosition.z) * Information.VoxelsPerAxis
        /// </summary>
        public VectorI3 WorldVoxel;

        /// <summary>
        /// Around block x:-1,y:-1,z:-1
        /// </summary>
        public ITerrainBlock AroundBlocks0;

        /// <summary>
        /// Around block x:-1,y:-1,z:0
        /// </summary>
        public ITerrainBlock AroundBlocks1;

        /// <summary>
        /// Around block x:-1,y:-1,z:1
        /// </summary>
        public ITerrainBlock AroundBlocks2;

        /// <summary>
        /// Around block x:-1,y:0,z:-1
        /// </summary>
        public ITerrainBlock AroundBlocks3;

        /// <summary>
        /// Around block x:-1,y:0,z:0 (Left)
        /// </summary>
        public ITerrainBlock AroundBlocks4;

        /// <summary>
        /// Around block x:-1,y:0,z:1
        /// </summary>
        public ITerrainBlock AroundBlocks5;

        /// <summary>
        /// Around block x:-1,y:1,z:-1
        /// </summary>
        public ITerrainBlock AroundBlocks6;

        /// <summary>
        /// Around block x:-1,y:1,z:0
        /// </summary>
        public ITerrainBlock AroundBlocks7;

        /// <summary>
        /// Around block x:-1,y:1,z:1
        /// </summary>
        public ITerrainBlock AroundBlocks8;

        /// <summary>
        /// Around block x:0,y:-1,z:-1
        /// </summary>
        public ITerrainBlock AroundBlocks9;

        /// <summary>
        /// Around block x:0,y:-1,z:0 (Bottom)
        /// </summary>
        public ITerrainBlock AroundBlocks10;

        /// <summary>
        /// Around block x:0,y:-1,z:1
        /// </summary>
        public ITerrainBlock AroundBlocks11;

        /// <summary>
        /// Around block x:0,y:0,z:-1 (Backward)
        /// </summary>
        public ITerrainBlock AroundBlocks12;

        /// <summary>
        /// Current block
        /// </summary>
        public ITerrainBlock AroundBlocks13;

        /// <summary>
        /// Around block x:0,y:0,z:1 (Forward)
        /// </summary>
        public ITerrainBlock AroundBlocks14;

        /// <summary>
        /// Around block x:0,y:1,z:-1
        /// </summary>
        public ITerrainBlock AroundBlocks15;

        /// <summary>
        /// Around block x:0,y:1,z:0 (Top)
        /// </summary>
        public ITerrainBlock AroundBlocks16;

        /// <summary>
        /// Around block x:0,y:1,z:1
        /// </summary>
        public ITerrainBlock AroundBlocks17;

        /// <summary>
        /// Around block x:1,y:-1,z:-1
        /// </summary>
        public ITerrainBlock AroundBlocks18;

        /// <summary>
        /// Around block x:1,y:-1,z:0
        /// </summary>
        public ITerrainBlock AroundBlocks19;

        /// <summary>
        /// Around block x:1,y:-1,z:1
        /// </summary>
        public ITerrainBlock AroundBlocks20;

        /// <summary>
        /// Around block x:1,y:0,z:-1
        /// </summary>
        public ITerrainBlock AroundBlocks21;

        /// <summary>
        /// Around block x:1,y:0,z:0 (Right)
        /// </summary>
        public ITerrainBlock AroundBlocks22;

        /// <summary>
        /// Around block x:1,y:0,z:1
        /// </summary>
        public ITerrainBlock AroundBlocks23;

        /// <summary>
        /// Around block x:1,y:1,z:-1
        /// </summary>
        public ITerrainBlock AroundBlocks24;

        /// <summary>
        /// Around block x:1,y:1,z:0
        /// </summary>
        public ITerrainBlock AroundBlocks25;

        /// <summary>
        /// Around block x:1,y:1,z:1
        /// </summary>
        public ITerrainBlock AroundBlocks26;

        // Default Constructor
        protected ITerrainBlock() : base() {
        }

        // Returns the Unity3D Left Block (x:-1,y:0,z:0)
        public ITerrainBlock LeftBlock {
            get {
                // Slot 4 is grid cell (0,1,1): x offset -1 with y and z centred. The other
                // direction properties use the same x*9 + y*3 + z rule, which gives 22, 14, 12, 16
                // and 10. Each returns null while no neighbor is linked in that slot.
                return this[4];
            }
        }

        // Returns the Unity3D Right Block (x:1,y:0,z:0)
        public ITerrainBlock RightBlock {
            get {
                return this[22];
            }
        }

        // Returns the Unity3D Forward Block (x:0,y:0,z:1)
        public ITerrainBlock ForwardBlock {
            get {
                return this[14];
            }
        }

        // Returns the Unity3D Backward Block (x:0,y:0,z:-1)
        public ITerrainBlock BackwardBlock {
            get {
                return this[12];
            }
        }

        // Returns the Unity3D Top Block (x:0,y:1,z:0)
        public ITerrainBlock TopBlock {
            get {
                return this[16];
            }
        }

        // Returns the Unity3D Bottom Block (x:0,y:-1,z:0)
        public ITerrainBlock BottomBlock {
            get {
                return this[10];
            }
        }

        /// <summary>
        /// Maps a slot number 0..26 to its AroundBlocks field. Any other number reads as null, and
        /// writing to it is silently dropped, so a bad index never throws. Slot 13 is an ordinary
        /// field here, separate from the shortcut in GetAroundBlock that returns this.
        /// </summary>
        public ITerrainBlock this[int Index] {
            get {
                switch (Index) {
                    case 0:
                        return this.AroundBlocks0;
                    case 1:
                        return this.AroundBlocks1;
                    case 2:
                        return this.AroundBlocks2;
                    case 3:
                        return this.AroundBlocks3;
                    case 4:
                        return this.AroundBlocks4;
                    case 5:
                        return this.AroundBlocks5;
                    case 6:
                        return this.AroundBlocks6;
                    case 7:
                        return this.AroundBlocks7;
                    case 8:
                        return this.AroundBlocks8;
                    case 9:
                        return this.AroundBlocks9;
                    case 10:
                        return this.AroundBlocks10;
                    case 11:
                        return this.AroundBlocks11;
                    case 12:
                        return this.AroundBlocks12;
                    case 13:
                        return this.AroundBlocks13;
                    case 14:
                        return this.AroundBlocks14;
                    case 15:
                        return this.AroundBlocks15;
                    case 16:
                        return this.AroundBlocks16;
                    case 17:
                        return this.AroundBlocks17;
                    case 18:
                        return this.AroundBlocks18;
                    case 19:
                        return this.AroundBlocks19;
                    case 20:
                        return this.AroundBlocks20;
                    case 21:
                        return this.AroundBlocks21;
                    case 22:
                        return this.AroundBlocks22;
                    case 23:
                        return this.AroundBlocks23;
                    case 24:
                        return this.AroundBlocks24;
                    case 25:
                        return this.AroundBlocks25;
                    case 26:
                        return this.AroundBlocks26;
                    default:
                        return null;
                }
            }
            set {
                switch (Index) {
                    case 0:
                        this.AroundBlocks0 = value;
                        break;
                    case 1:
                        this.AroundBlocks1 = value;
                        break;
                    case 2:
                        this.AroundBlocks2 = value;
                        break;
                    case 3:
                        this.AroundBlocks3 = value;
                        break;
                    case 4:
                        this.AroundBlocks4 = value;
                        break;
                    case 5:
                        this.AroundBlocks5 = value;
                        break;
                    case 6:
                        this.AroundBlocks6 = value;
                        break;
                    case 7:
                        this.AroundBlocks7 = value;
                        break;
                    case 8:
                        this.AroundBlocks8 = value;
                        break;
                    case 9:
                        this.AroundBlocks9 = value;
                        break;
                    case 10:
                        this.AroundBlocks10 = value;
                        break;
                    case 11:
                        this.AroundBlocks11 = value;
                        break;
                    case 12:
                        this.AroundBlocks12 = value;
                        break;
                    case 13:
                        this.AroundBlocks13 = value;
                        break;
                    case 14:
                        this.AroundBlocks14 = value;
                        break;
                    case 15:
                        this.AroundBlocks15 = value;
                        break;
                    case 16:
                        this.AroundBlocks16 = value;
                        break;
                    case 17:
                        this.AroundBlocks17 = value;
                        break;
                    case 18:
                        this.AroundBlocks18 = value;
                        break;
                    case 19:
                        this.AroundBlocks19 = value;
                        break;
                    case 20:
                        this.AroundBlocks20 = value;
                        break;
                    case 21:
                        this.AroundBlocks21 = value;
                        break;
                    case 22:
                        this.AroundBlocks22 = value;
                        break;
                    case 23:
                        this.AroundBlocks23 = value;
                        break;
                    case 24:
                        this.AroundBlocks24 = value;
                        break;
                    case 25:
                        this.AroundBlocks25 = value;
                        break;
                    case 26:
                        this.AroundBlocks26 = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Takes per-axis offsets shifted into 0..2 (0 is minus one block, 1 the same block, 2 plus
        /// one) and flattens them as x*9 + y*3 + z; for example (2,1,1) gives 22, the right
        /// neighbor. Offsets outside 0..2 are not checked and can land on another slot that is
        /// still in 0..26, e.g. (0,0,3) yields 3, the same slot as (0,1,0).
        /// </summary>
        public ITerrainBlock this[int x, int y, int z] {
            get {
                return this[((x * 9) + (y * 3) + z)];
            }
            set {
                this[((x * 9) + (y * 3) + z)] = value;
            }
        }

        // Initializes the block
        public override void Init(TerrainInformation Information, VectorI3 Position, ushort UID) {
            // base.Init is handed Information first, and InitPosition below reads Information, so
            // the position step has to come last.
            base.Init(Information, Position, UID);

            // All 27 slots, the self slot 13 included, start empty. Until neighbors are linked
            // again through the indexer, every cross-block query falls back to its missing-block
            // result.
            for (int i = 0; i < 27; i++) {
                this[i] = null;
            }

            InitPosition(Position);
        }

        // Locates the block
        public virtual void InitPosition(VectorI3 Position) {
            // WorldPosition is taken from Information, while WorldVoxel becomes the block's first
            // voxel in global voxel coordinates; e.g. LocalPosition (2,0,-1) with VoxelsPerAxis 16
            // gives WorldVoxel (32,0,-16).
            this.LocalPosition = Position;
            this.WorldPosition = Information.GetBlockWorldPosition(this.LocalPosition);

            WorldVoxel.x = LocalPosition.x * Information.VoxelsPerAxis;
            WorldVoxel.y = LocalPosition.y * Information.VoxelsPerAxis;
            WorldVoxel.z = LocalPosition.z * Information.VoxelsPerAxis;
        }

        // Gets the Type of the voxel
        public override byte GetByte(int x, int y, int z, bool Safe = false) {
            // With Safe the coordinates go straight to this block's Voxels, so the caller must
            // keep x, y and z each in 0..VoxelsPerAxis-1. Otherwise GetAroundBlock shifts them
            // into the owning block, and a missing block or one without Voxels reads as type 0.
            // For in-range coordinates both paths end in this block's Voxels; Safe only skips the
            // neighbor walk.
            if (Safe) {
                return this.Voxels.GetType(x, y, z);
            } else {
                ITerrainBlock Block = this.GetAroundBlock(ref x, ref y, ref z);

                if (Block == null || Block.Voxels == null) {
                    return 0;
                } else {
                    return Block.Voxels.GetType(x, y, z);
                }
            }
        }

        // Gets the Volume of the voxel
        public override float GetFloat(int x, int y, int z, bool Safe = false) {
            // Same routing as GetByte; a position that resolves to no block, or to one without
            // Voxels, reads as volume 0.
            if (Safe) {
                return this.Voxels.GetVolume(x, y, z);
            } else {
                ITerrainBlock Block = this.GetAroundBlock(ref x, ref y, ref z);

                if (Block == null || Block.Voxels == null) {
                    return 0.0F;
                } else {
                    return Block.Voxels.GetVolume(x, y, z);
                }
            }
        }

        // Sets the Type of the voxel
        public override void SetByte(int x, int y, int z, byte Type, bool Safe = false) {
            // A write that resolves to a missing block, or to one without Voxels, is dropped
            // without any signal to the caller.
            if (Safe) {
                this.Voxels.SetType(x, y, z, Type);
            } else {
                ITerrainBlock Block = this.GetAroundBlock(ref x, ref y, ref z);

                if (Block == null) {
                    return;
                } else
                if (Block.Voxels == null) {
                    return;
                }

                Block.Voxels.SetType(x, y, z, Type);
            }
        }

        // Sets the Volume of the voxel
        public override void SetFloat(int x, int y, int z, float Volume, bool Safe = false) {
            // Same routing and the same silent drop rules as SetByte, applied to volume.
            if (Safe) {
                this.Voxels.SetVolume(x, y, z, Volume);
            } else {
                ITerrainBlock Block = this.GetAroundBlock(ref x, ref y, ref z);

                if (Block == null) {
                    return;
                } else
                if (Block.Voxels == null) {
                    return;
                }

                Block.Voxels.SetVolume(x, y, z, Volume);
            }
        }

        // Gets the Type and Volume of the voxel
        public override void GetByteAndFloat(int x, int y, int z, ref byte Type, ref float Volume, bool Safe = false) {
            // When the coordinates resolve to no block or to one without Voxels, Type and Volume
            // are left exactly as passed in, so the result is whatever the caller stored
            // beforehand. The height searches below reuse the same two variables from one loop
            // step to the next.
            if (Safe) {
                this.Voxels.GetTypeAndVolume(x, y, z, ref Type, ref Volume);
            } else {
                ITerrainBlock Block = this.GetAroundBlock(ref x, ref y, ref z);

                if (Block == null) {
                    return;
                } else
                if (Block.Voxels == null) {
                    return;
                }

                Block.Voxels.GetTypeAndVolume(x, y, z, ref Type, ref Volume);
            }
        }

        // Checks if the voxel has more than 0.5F Volume
        public override bool HasVolume(int x, int y, int z, bool Safe = false) {
            // Unlike the getters, a position that resolves to nothing counts as filled (true), so
            // space past the linked neighbors behaves as solid. A voxel also counts when
            // HasRegisterVolume reports volume there, even if its own voxel volume is too low.
            if (Safe) {
                return this.Voxels.HasVolume(x, y, z, 0.5F) || this.HasRegisterVolume(x, y, z);
            } else {
                ITerrainBlock Block = this.GetAroundBlock(ref x, ref y, ref z);
                if (Block == null || Block.Voxels == null) {
                    return true;
                }
                return Block.Voxels.HasVolume(x, y, z, 0.5F) || Block.HasRegisterVolume(x, y, z);
            }
        }

        // Checks if the voxel has more than MinVolume Volume
        public override bool HasVolume(int x, int y, int z, float MinVolume, bool Safe = false) {
            // Same rules as the 0.5 overload but with a threshold chosen by the caller; positions
            // that resolve to nothing still report true.
            if (Safe) {
                return this.Voxels.HasVolume(x, y, z, MinVolume) || this.HasRegisterVolume(x, y, z);
            } else {
                ITerrainBlock Block = this.GetAroundBlock(ref x, ref y, ref z);
                if (Block == null || Block.Voxels == null) {
                    return true;
                }
                return Block.Voxels.HasVolume(x, y, z, MinVolume) || Block.HasRegisterVolume(x, y, z);
            }
        }

        // Checks if the voxel has more than MinVolume Volume and is not equal to IgnoreType
        public override bool HasVolume(int x, int y, int z, float MinVolume, VoxelTypes IgnoreType, bool Safe = false) {
            // TerrainBlock stays this when Safe is set, so x, y and z must already be local
            // coordinates. Otherwise it becomes the owning block, and GetAroundBlock rewrites the
            // coordinates by ref.
            ITerrainBlock TerrainBlock = this;

            if (!Safe) {
                TerrainBlock = this.GetAroundBlock(ref x, ref y, ref z);
                if (TerrainBlock == null || TerrainBlock.Voxels == null) {
                    return true;
                }
            }

            //Voxel Type and Volume
            byte VType = 0;
            float VVolume = 0;

            // Both values start at zero, so if GetTypeAndVolume leaves them untouched the voxel is
            // taken as type 0 and falls through to the registered-volume check.
            TerrainBlock.Voxels.GetTypeAndVolume(x, y, z, ref VType, ref VVolume);

            //If Type!=Air or with minimum volume
            if (VType != 0 && VVolume >= MinVolume) {
                // A voxel of non-zero type with at least MinVolume counts unless its mapped type
                // equals IgnoreType; then the answer is false and HasRegisterVolume is not
                // consulted. The mapping uses this block's GetVoxelType even when the voxel came
                // from a neighbor.
                if (this.GetVoxelType(VType) == IgnoreType) {
                    return false;
                } else {
                    return true;
                }
            }

            // For type 0 or too little volume, only a registered volume makes the position count.
            return TerrainBlock.HasRegisterVolume(x, y, z);
        }

        // Checks if the voxel has more than MinVolume volume and if the voxel is fluid
        public override bool HasFluid(int x, int y, int z, float MinVolume, bool Safe = false) {
            byte VType = 0;
            float VVolume = 0;

            // Registered volume at the position means it is not fluid. An unresolved position also
            // yields false, which is the reverse of HasVolume's fallback for missing blocks.
            if (Safe) {
                if (this.HasRegisterVolume(x, y, z)) {
                    return false;
                } else {
                    this.Voxels.GetTypeAndVolume(x, y, z, ref VType, ref VVolume);
                }
            } else {
                ITerrainBlock Block = this.GetAroundBlock(ref x, ref y, ref z);

                if (Block == null || Block.Voxels == null || Block.HasRegisterVolume(x, y, z)) {
                    return false;
                } else {
                    Block.Voxels.GetTypeAndVolume(x, y, z, ref VType, ref VVolume);
                }
            }

            // Fluid needs both conditions: enough volume, and a stored type that GetVoxelType maps
            // to FLUID.
            if (VVolume >= MinVolume && this.GetVoxelType(VType) == VoxelTypes.FLUID) {
                return true;
            }
            return false;
        }

        // Checks if the voxel is under ground
        public override bool IsUnderGround(int x, int y, int z) {
            // The coordinates are rewritten into the owning block's frame first, so the y == 0
            // test below refers to that block's bottom row. A position with no owning block counts
            // as underground.
            ITerrainBlock Block = this.GetAroundBlock(ref x, ref y, ref z);

            if (Block == null) {
                return true;
            }

            // A voxel in the lowest row of a block with nothing linked below is treated as
            // underground without looking at Voxels.
            if (y == 0 && Block.BottomBlock == null) { //On lower border
                return true;
            }

            // Block.Voxels is read directly here, so the owning block must have its voxel data.
            return Block.Voxels.IsUnderGround(x, y, z);
        }

        /// <summary>
        /// Returns a block depending of the X,Y,Z position
        /// </summary>
        /// <param name="vx">X voxel</param>
        /// <param name="vy">Y voxel</param>
        /// <param name="vz">Z voxel</param>
        public ITerrainBlock GetAroundBlock(ref int vx, ref int vy, ref int vz) {
            // Starts at the self slot 13 and moves one grid step for each axis that overflows: ±9
            // for x, ±3 for y, ±1 for z, while shifting that coordinate by one VoxelsPerAxis. E.g.
            // with 16 voxels per axis, (17,-1,5) becomes (1,15,5) at slot 13 + 9 - 3 = 19, the
            // neighbor at x+1, y-1.
            int i = 13;
            //Limit of the next block
            if (vx >= Information.VoxelsPerAxis) {
                vx -= Information.VoxelsPerAxis;
                i += 9;
            }
            //Limit of the previous block
            if (vx < 0) {
                vx += Information.VoxelsPerAxis;
                i -= 9;
            }
            //Limit of the block above
            if (vy >= Information.VoxelsPerAxis) {
                vy -= Information.VoxelsPerAxis;
                i += 3;
            }
            //Limit of the block below
            if (vy < 0) {
                vy += Information.VoxelsPerAxis;
                i -= 3;
            }
            //Limit of the next Z block
            if (vz >= Information.VoxelsPerAxis) {
                vz -= Information.VoxelsPerAxis;
                i += 1;
            }
            //Limit of the previous Z block
            if (vz < 0) {
                vz += Information.VoxelsPerAxis;
                i -= 1;
            }
            // Coordinates already inside this block return this without reading slot 13.
            if (i == 13) {
                return this;
            }

            // The neighbor repeats the same check, so positions more than one block away are
            // reached by chaining; e.g. vx = 35 with 16 per axis is shifted to 19 here and to 3 in
            // the next block. The ref parameters end up as local coordinates of whichever block is
            // returned. On a null result they hold whatever partial shift was applied.
            if (this[i] != null) {
                return this[i].GetAroundBlock(ref vx, ref vy, ref vz);
            }

            return null;
        }

        /// <summary>
        /// Same walk as the ref overload, but the rewritten coordinates stay inside this call, so
        /// callers learn only which block owns the voxel, not where the voxel sits in it.
        /// </summary>
        public ITerrainBlock GetAroundBlock(int vx, int vy, int vz) {
            int i = 13;
            //Limit of the next block
            if (vx >= Information.VoxelsPerAxis) {
                vx -= Information.VoxelsPerAxis;
                i += 9;
            }
            //Limit of the previous block
            if (vx < 0) {
                vx += Information.VoxelsPerAxis;
                i -= 9;
            }
            //Limit of the block above
            if (vy >= Information.VoxelsPerAxis) {
                vy -= Information.VoxelsPerAxis;
                i += 3;
            }
            //Limit of the block below
            if (vy < 0) {
                vy += Information.VoxelsPerAxis;
                i -= 3;
            }
            //Limit of the next Z block
            if (vz >= Information.VoxelsPerAxis) {
                vz -= Information.VoxelsPerAxis;
                i += 1;
            }
            //Limit of the previous Z block
            if (vz < 0) {
                vz += Information.VoxelsPerAxis;
                i -= 1;
            }

            if (i == 13) {
                return this;
            }

            if (this[i] != null) {
                return this[i].GetAroundBlock(vx, vy, vz);
            }

            return null;
        }

        // Clears the links with the around blocks, on both sides
        public virtual void ClearAroundBlocks() {
            // Visits the 26 offsets around the centre; (0,0,0) is skipped, so slot 13 is left as
            // it is.
            int x, y, z;
            ITerrainBlock Block = null;
            for (x = -1; x < 2; x++) {
                for (y = -1; y < 2; y++) {
                    for (z = -1; z < 2; z++) {
                        if (!(x == 0 && y == 0 && z == 0)) {
                            Block = this[x + 1, y + 1, z + 1];

                            if (Block != null) {
                                // A neighbor at offset (x,y,z) sees this block at the opposite
                                // offset, which in 0..2 terms is 2 - (x+1); e.g. the right
                                // neighbor in slot 22 loses its slot 4 link. The slot is cleared
                                // on both sides, so neither block keeps the link.
                                Block[2 - (x + 1), 2 - (y + 1), 2 - (z + 1)] = null;
                                this[x + 1, y + 1, z + 1] = null;
                            }
                        }
                    }
                }
            }
        }

        // Gets the voxel position from the world position, Remove means if we Add or Remove
        public virtual VectorI3 GetVoxelFromWorldPosition(Vector3 WorldPosition, bool Remove) {
            // Subtracts this block's world origin, divides by Scale, and turns the result into
            // integer voxel indices through VectorI3's explicit conversion from Vector3. Remove
            // does not enter this base computation.
            return (VectorI3)((WorldPosition - this.WorldPosition) / Information.Scale);
        }

        // Gets the world voxel position on X axis
        public int GetWorldVoxelX(int x) {
            // Local voxel x plus the block's voxel offset; e.g. LocalPosition.x 3, VoxelsPerAxis
            // 16 and x 5 give global voxel 53. An x outside the block still gives the matching
            // global index.
            return LocalPosition.x * Information.VoxelsPerAxis + x;
        }

        // Gets the world voxel position on Y axis
        public int GetWorldVoxelY(int y) {
            return LocalPosition.y * Information.VoxelsPerAxis + y;
        }

        // Gets the world voxel position on Z axis
        public int GetWorldVoxelZ(int z) {
            return LocalPosition.z * Information.VoxelsPerAxis + z;
        }

        // Gets the world position given a voxel position
        public virtual Vector3 GetWorldPosition(VectorI3 VoxelPosition, bool AutoAlignToGround = true) {
            // Unpacks the vector and forwards to the x,y,z overload with the same alignment flag.
            return GetWorldPosition(VoxelPosition.x, VoxelPosition.y, VoxelPosition.z, AutoAlignToGround);
        }

        // Gets the world position given a voxel x,y,z position
        public virtual Vector3 GetWorldPosition(int x, int y, int z, bool AutoAlignToGround = true) {
            // x and z map linearly from voxel to world units. y is either the linear value or,
            // with AutoAlignToGround, the surface height found by GetLowerOrUpperHeight with Type
            // 0 (fluids skipped), which is -1 when the column has no surface.
            return new Vector3((x * Information.Scale) + WorldPosition.x, (AutoAlignToGround ? GetLowerOrUpperHeight(x, y, z, 0).y : (y * Information.Scale) + WorldPosition.y), (z * Information.Scale) + WorldPosition.z);
        }

        // Gets the world position from upper given a voxel x,y,z position
        public virtual Vector3 GetTopWorldPosition(int x, int y, int z, bool AutoAlignToGround = true) {
            // The aligned branch calls GetTopLowerOrUpperHeight(int,int,int,byte), which forwards
            // to GetLowerOrUpperHeight, so its y comes out the same as GetWorldPosition's.
            return new Vector3((x * Information.Scale) + WorldPosition.x, (AutoAlignToGround ? GetTopLowerOrUpperHeight(x, y, z, 0).y : (y * Information.Scale) + WorldPosition.y), (z * Information.Scale) + WorldPosition.z);
        }

        // Gets the voxel world position
        public virtual VectorI3 GetWorldVoxel(VectorI3 CurrentVoxel) {
            // Adds the block's voxel offset to each component; e.g. block (1,2,0) with 16 per axis
            // turns voxel (4,5,6) into (20,37,6).
            CurrentVoxel.x += (this.LocalPosition.x * Information.VoxelsPerAxis);
            CurrentVoxel.y += (this.LocalPosition.y * Information.VoxelsPerAxis);
            CurrentVoxel.z += (this.LocalPosition.z * Information.VoxelsPerAxis);
            return CurrentVoxel;
        }

        /*
         * Normal calculations
         */

        // Gets the normal, safe defines if the block is the same that the terrain block
        public Vector3 GetNormal(VectorI3 Position, bool Safe = false) {
            // Here Safe picks the upper-surface normal instead of the lower-or-upper one; it is
            // not a bounds check.
            if (Safe) {
                return GetNormalUpper(Position.x, Position.y, Position.z);
            } else {
                return GetNormalLowerOrUpper(Position.x, Position.y, Position.z);
            }
        }

        // Gets the normal, safe defines if the block is the same that the terrain block
        public Vector3 GetNormal(int x, int y, int z, bool Safe = false) {
            if (Safe) {
                return GetNormalUpper(x, y, z);
            } else {
                return GetNormalLowerOrUpper(x, y, z);
            }
        }

        // Gets the normal, safe defines if the block is the same that the terrain block
        public Vector3 GetNormal(int x, int y, int z, float Clamp, bool Safe = false) {
            Vector3 Result = Safe ? GetNormalUpper(x, y, z) : GetNormalLowerOrUpper(x, y, z);

            // Clamps x and z into -Clamp..Clamp separately; y is then rebuilt from them instead of
            // being clamped.
            if (Result.x > Clamp) {
                Result.x = Clamp;
            } else if (Result.x < -Clamp) {
                Result.x = -Clamp;
            }

            if (Result.z > Clamp) {
                Result.z = Clamp;
            } else if (Result.z < -Clamp) {
                Result.z = -Clamp;
            }

            //Update Y
            Result.y = 1.0F - Result.x * 0.5F + Result.z * 0.5F;

            // y was recomputed as 1 - x/2 + z/2 and the vector is not renormalized; e.g. (0.3,
            // 0.9, -0.1) with Clamp 0.2 becomes (0.2, 0.85, -0.1).
            return Result;
        }

        // Calculates the normal given the 9 real heights
        public static Vector3 GetNormal(float s0, float s1, float s2, float s3, float s4, float s5, float s6, float s7, float s8) {
            // s0..s8 form a 3×3 grid read row by row, with x varying within a row. The x slope is
            // the right column minus the left, weighted 1,2,1 (a Sobel kernel), and the z slope is
            // the last row minus the first; centre s4 is not used. With y fixed at 4 and the
            // vector normalized, flat ground gives (0,1,0). Heights rising 1 per column along x
            // give a slope of 8, so the normal is (-8,4,0)/√80 ≈ (-0.894, 0.447, 0).
            Vector3 Normal = new Vector3();
            Normal.x = -(s2 - s0 + 2 * (s5 - s3) + s8 - s6);
            Normal.z = -(s6 - s0 + 2 * (s7 - s1) + s8 - s2);
            Normal.y = 4;
            return Normal.normalized;
        }

        // Gets the normal on an upper point
        public Vector3 GetNormalUpper(int x, int y, int z) {
            // Eight columns around (x,z), numbered like the static overload with the centre
            // dropped, so s3/s4 are the left and right middle samples and s5..s7 the far row.
            // Heights are world y values from GetUpperHeight with Type 0. A column without a
            // surface contributes -1 as if that were its height.
            float s0 = GetUpperHeight(x - 1, y, z - 1, 0).y, s1 = GetUpperHeight(x + 0, y, z - 1, 0).y, s2 = GetUpperHeight(x + 1, y, z - 1, 0).y,
                    s3 = GetUpperHeight(x - 1, y, z + 0, 0).y, s4 = GetUpperHeight(x + 1, y, z + 0, 0).y,
                    s5 = GetUpperHeight(x - 1, y, z + 1, 0).y, s6 = GetUpperHeight(x + 0, y, z + 1, 0).y, s7 = GetUpperHeight(x + 1, y, z + 1, 0).y;

            Vector3 Normal = new Vector3();
            Normal.x = -(s2 - s0 + 2 * (s4 - s3) + s7 - s5);
            Normal.z = -(s5 - s0 + 2 * (s6 - s1) + s7 - s2);
            Normal.y = 4;
            return Normal.normalized;
        }

        // Gets the normal on a lower point
        public Vector3 GetNormalLower(int x, int y, int z) {
            // Same kernel over the eight surrounding columns, with each height taken from the
            // downward search GetLowerHeight.
            float s0 = GetLowerHeight(x - 1, y, z - 1, 0).y, s1 = GetLowerHeight(x + 0, y, z - 1, 0).y, s2 = GetLowerHeight(x + 1, y, z - 1, 0).y,
                    s3 = GetLowerHeight(x - 1, y, z + 0, 0).y, s4 = GetLowerHeight(x + 1, y, z + 0, 0).y,
                    s5 = GetLowerHeight(x - 1, y, z + 1, 0).y, s6 = GetLowerHeight(x + 0, y, z + 1, 0).y, s7 = GetLowerHeight(x + 1, y, z + 1, 0).y;

            Vector3 Normal = new Vector3();
            Normal.x = -(s2 - s0 + 2 * (s4 - s3) + s7 - s5);
            Normal.z = -(s5 - s0 + 2 * (s6 - s1) + s7 - s2);
            Normal.y = 4;
            return Normal.normalized;
        }

        // Gets the normal on a lower or upper point
        public Vector3 GetNormalLowerOrUpper(int x, int y, int z) {
            // Same kernel; each of the eight samples picks its own search direction through
            // GetLowerOrUpperHeight.
            float s0 = GetLowerOrUpperHeight(x - 1, y, z - 1, 0).y, s1 = GetLowerOrUpperHeight(x + 0, y, z - 1, 0).y, s2 = GetLowerOrUpperHeight(x + 1, y, z - 1, 0).y,
                    s3 = GetLowerOrUpperHeight(x - 1, y, z + 0, 0).y, s4 = GetLowerOrUpperHeight(x + 1, y, z + 0, 0).y,
                    s5 = GetLowerOrUpperHeight(x - 1, y, z + 1, 0).y, s6 = GetLowerOrUpperHeight(x + 0, y, z + 1, 0).y, s7 = GetLowerOrUpperHeight(x + 1, y, z + 1, 0).y;

            Vector3 Normal = new Vector3();
            Normal.x = -(s2 - s0 + 2 * (s4 - s3) + s7 - s5);
            Normal.z = -(s5 - s0 + 2 * (s6 - s1) + s7 - s2);
            Normal.y = 4;
            return Normal.normalized;
        }

        // Gets the normal Y of the point (safe)
        public float GetNormalY(int x, int y, int z, bool Safe = false) {
            if (Safe) {
                return GetNormalUpperY(x, y, z);
            } else {
                return GetNormalLowerOrUpperY(x, y, z);
            }
        }

        // Gets the normal Y upper surface point
        public float GetNormalUpperY(int x, int y, int z) {
            // Safe is true only when x, y and z all lie in 1..VoxelsPerAxis-2, so every x±1, z±1
            // sample and the row above the start lie inside this block and are read directly. Near
            // the border the reads go through the neighbor walk instead.
            bool Safe = x > 0 && x < Information.VoxelsPerAxis - 1 && y > 0 && y < Information.VoxelsPerAxis - 1 && z > 0 && z < Information.VoxelsPerAxis - 1;
            // HType 0 makes the searches skip fluids; the lower and lower-or-upper variants pass
            // 255, which accepts any type.
            byte HType = 0;

            float s0 = GetUpperHeightY(x - 1, y, z - 1, HType, Safe), s1 = GetUpperHeightY(x + 0, y, z - 1, HType, Safe), s2 = GetUpperHeightY(x + 1, y, z - 1, HType, Safe),
                    s3 = GetUpperHeightY(x - 1, y, z + 0, HType, Safe), s4 = GetUpperHeightY(x + 1, y, z + 0, HType, Safe),
                    s5 = GetUpperHeightY(x - 1, y, z + 1, HType, Safe), s6 = GetUpperHeightY(x + 0, y, z + 1, HType, Safe), s7 = GetUpperHeightY(x + 1, y, z + 1, HType, Safe);

            Vector3 Normal = new Vector3();
            Normal.x = -(s2 - s0 + 2 * (s4 - s3) + s7 - s5);
            Normal.z = -(s5 - s0 + 2 * (s6 - s1) + s7 - s2);
            Normal.y = 4;
            // Only y of the normalized normal comes back: 1 for flat ground and smaller as the
            // slope grows, e.g. about 0.447 for the slope-8 case worked above.
            return Normal.normalized.y;
        }

        // Gets the normal Y lower surface point
        public float GetNormalLowerY(int x, int y, int z) {
            bool Safe = x > 0 && x < Information.VoxelsPerAxis - 1 && y > 0 && y < Information.VoxelsPerAxis - 1 && z > 0 && z < Information.VoxelsPerAxis - 1;
            byte HType = 255;

            float s0 = GetLowerHeightY(x - 1, y, z - 1, HType, Safe), s1 = GetLowerHeightY(x + 0, y, z - 1, HType, Safe), s2 = GetLowerHeightY(x + 1, y, z - 1, HType, Safe),
                    s3 = GetLowerHeightY(x - 1, y, z + 0, HType, Safe), s4 = GetLowerHeightY(x + 1, y, z + 0, HType, Safe),
                    s5 = GetLowerHeightY(x - 1, y, z + 1, HType, Safe), s6 = GetLowerHeightY(x + 0, y, z + 1, HType, Safe), s7 = GetLowerHeightY(x + 1, y, z + 1, HType, Safe);

            Vector3 Normal = new Vector3();
            Normal.x = -(s2 - s0 + 2 * (s4 - s3) + s7 - s5);
            Normal.z = -(s5 - s0 + 2 * (s6 - s1) + s7 - s2);
            Normal.y = 4;
            return Normal.normalized.y;
        }

        // Gets the normal Y upper or lower surface point
        public float GetNormalLowerOrUpperY(int x, int y, int z) {
            bool Safe = x > 0 && x < Information.VoxelsPerAxis - 1 && y > 0 && y < Information.VoxelsPerAxis - 1 && z > 0 && z < Information.VoxelsPerAxis - 1;
            byte HType = 255;

            float s0 = GetLowerOrUpperHeightY(x - 1, y, z - 1, HType, Safe), s1 = GetLowerOrUpperHeightY(x + 0, y, z - 1, HType, Safe), s2 = GetLowerOrUpperHeightY(x + 1, y, z - 1, HType, Safe),
                    s3 = GetLowerOrUpperHeightY(x - 1, y, z + 0, HType, Safe), s4 = GetLowerOrUpperHeightY(x + 1, y, z + 0, HType, Safe),
                    s5 = GetLowerOrUpperHeightY(x - 1, y, z + 1, HType, Safe), s6 = GetLowerOrUpperHeightY(x + 0, y, z + 1, HType, Safe), s7 = GetLowerOrUpperHeightY(x + 1, y, z + 1, HType, Safe);

            Vector3 Normal = new Vector3();
            Normal.x = -(s2 - s0 + 2 * (s4 - s3) + s7 - s5);
            Normal.z = -(s5 - s0 + 2 * (s6 - s1) + s7 - s2);
            Normal.y = 4;
            return Normal.normalized.y;
        }

        /**
         * Height calculations
         */

        // Interpolates a height
        public virtual float InterpolateHeight(byte CurrentType, float TopVolume, float CurrentVolume) {

            // For fluids the stored volume is rescaled into 0.5..1 and the voxel above is ignored,
            // so any fluid amount gives a level; e.g. a volume of 0.5 becomes 0.75.
            if (CurrentType != 0 && this.GetVoxelType(CurrentType) == VoxelTypes.FLUID) {
                CurrentVolume = 0.5F + CurrentVolume * 0.5F;
                TopVolume = 0;
            }

            // Returns the surface offset above the voxel's base. Mathf.Lerp clamps t = (0.5 -
            // Top)/(Current - Top) to 0..1, and the result is (1 - t)*Scale. GetUpperHeight,
            // GetLowerHeight and their Y forms pass Current ≥ 0.5 and Top < 0.5, so the divisor is
            // positive. E.g. Top 0 with Current 0.8 gives t 0.625 and 0.375*Scale; Current 1 gives
            // 0.5*Scale; Current 0.5 gives 0.
            return Mathf.Lerp(1.0F, 0F, (0.5F - TopVolume) / (CurrentVolume - TopVolume)) * Information.Scale; ;
        }

        // Gets the height given a Position
        public Vector3 GetHeight(float x, float y, float z, byte Type) {
            // Converts world coordinates to local voxel indices with int casts, which truncate
            // toward zero, and samples a single column without the four-column interpolation of
            // GetHeight(Vector3, byte). Type is a by-value copy, so the type found is not passed
            // back.
            ITerrainBlock TerrainBlock = null;
            x -= WorldPosition.x;
            y -= this.WorldPosition.y;
            z -= this.WorldPosition.z;
            return GetLowerOrUpperHeight(ref TerrainBlock, (int)(x / Information.Scale), (int)(y / Information.Scale), (int)(z / Information.Scale), ref Type, null);
        }

        // Gets the height given a Position
        public Vector3 GetHeight(Vector3 Position, byte Type) {
            // Interpolates across four columns through GetLocalHeight; the Block and Type results
            // are thrown away.
            ITerrainBlock TerrainBlock = null;
            Position -= WorldPosition;
            return GetLocalHeight(ref TerrainBlock, Position, ref Type, null);
        }

        // Gets the height given a Position
        public Vector3 GetHeight(ref ITerrainBlock Block, Vector3 Position, ref byte Type, object CustomData = null) {
            // Same conversion, but the caller gets back, through the refs, the block holding the
            // surface and the type found.
            Position -= WorldPosition;
            return GetLocalHeight(ref Block, Position, ref Type, CustomData);
        }

        // Gets the upper height given a Position
        public Vector3 GetUpperHeight(ref ITerrainBlock Block, Vector3 Position, ref byte Type, object CustomData = null) {
            // World position to block-local, then the interpolated upward search in
            // GetLocalUpperHeight.
            Position -= WorldPosition;
            return GetLocalUpperHeight(ref Block, Position, ref Type, CustomData);
        }

        // Gets the lower height given a Position
        public Vector3 GetLowerHeight(ref ITerrainBlock Block, Vector3 Position, ref byte Type, object CustomData = null) {
            // World position to block-local, then the interpolated downward search in
            // GetLocalLowerHeight.
            Position -= WorldPosition;
            return GetLocalLowerHeight(ref Block, Position, ref Type, CustomData);
        }

        // Gets the upper height given a x,y,z value
        public Vector3 GetUpperHeight(ref ITerrainBlock Block, int x, int y, int z, ref byte Type, object CustomData = null) {
            //-------Limits---------
            if (y < 0) { //BOTTOM
                // A start below this block continues in BottomBlock with y raised by one
                // VoxelsPerAxis; CustomData is not forwarded. With nothing below, the search
                // starts at row 0.
                if (BottomBlock != null) {
                    return BottomBlock.GetUpperHeight(ref Block, x, Information.VoxelsPerAxis + y, z, ref Type);
                } else {
                    y = 0;
                }
            }

            byte TopType = 0, VType = 0;
            float TopVolume = 0, VVolume = 0;

            // Block is set to this before the walk, so after a hit it names the block whose row
            // Result.x refers to; each recursive step into TopBlock overwrites it again.
            Block = this;
            while (y < Information.VoxelsPerAxis) {
                // Reads use the non-Safe path, so x and z may lie outside this block and are
                // resolved through neighbors.
                this.GetByteAndFloat(x, y, z, ref VType, ref VVolume);

                // Solid means a non-zero type with volume of at least 0.5. With Type 0 fluids are
                // skipped; with a given Type every other type is skipped, and 255 has no special
                // meaning in this overload.
                if (VType != 0 && VVolume >= 0.5F) {

                    //Without a Type, fluids are ignored
                    if (Type == 0) {
                        if (this.GetVoxelType(VType) == VoxelTypes.FLUID) {
                            y++;
                            continue;
                        }
                    } else
                    if (VType != Type) {
                        y++;
                        continue;
                    }

                    // The voxel above decides whether this is a top face. A different type above
                    // counts as empty, so the surface is where a run of the matching type ends.
                    // E.g. with Scale 1 and WorldPosition.y 0, rows 3 and 4 of type 2 with volumes
                    // 1 and 0.8 under air: row 3 sees 0.8 above and moves on, while row 4 sees air
                    // and yields (4, 4.375, 0).
                    this.GetByteAndFloat(x, y + 1, z, ref TopType, ref TopVolume);

                    if (TopType != VType) {
                        TopVolume = 0;
                    }

                    if (TopVolume < 0.5F) {
                        Vector3 Result = new Vector3(-1, -1, -1);
                        // Type is overwritten with the found voxel's type, so a caller that passed
                        // 0 learns it, and later calls that reuse the same ref variable search
                        // only that type.
                        Type = VType;
                        // Result.x carries the local row as a float, Result.y the world height,
                        // and Result.z the volume above after the type check.
                        Result.x = y;
                        Result.y = InterpolateHeight(VType, TopVolume, VVolume) + y * Information.Scale + WorldPosition.y;
                        Result.z = TopVolume;

                        return Result;
                    }
                }
                y++;
            }

            // The loop has left y at VoxelsPerAxis, so TopBlock starts at its row 0.
            if (TopBlock != null) {
                return TopBlock.GetUpperHeight(ref Block, x, y - Information.VoxelsPerAxis, z, ref Type, null);
            }

            // (-1,-1,-1) marks no surface. Callers compare y with -1, so a real surface at world
            // height exactly -1 is taken as not found.
            return new Vector3(-1, -1, -1);
        }

        // Gets the lower height given a x,y,z value
        public Vector3 GetLowerHeight(ref ITerrainBlock Block, int x, int y, int z, ref byte Type, object CustomData = null) {
            //-------Limits---------
            if (y >= Information.VoxelsPerAxis) { //TOP
                // A start above this block continues in TopBlock; with nothing above, the search
                // begins at this block's top row.
                if (TopBlock != null) {
                    return TopBlock.GetLowerHeight(ref Block, x, y - Information.VoxelsPerAxis, z, ref Type);
                } else {
                    y = Information.VoxelsPerAxis - 1;
                }
            }

            byte TopType = 0, VType = 0;

            float TopVolume = 0, VVolume = 0;

            Block = this;
            while (y >= 0) {
                // Finds the first top face at or below the start row, with the same type rules as
                // GetUpperHeight. Reads use Safe only when x and z fall inside this block, since
                // the loop keeps y within 0..VoxelsPerAxis-1.
                this.GetByteAndFloat(x, y, z, ref VType, ref VVolume, x >= 0 && z >= 0 && x < Information.VoxelsPerAxis && z < Information.VoxelsPerAxis);

                if (VType != 0 && VVolume >= 0.5F) {

                    //Without a Type, fluids are ignored
                    if (Type == 0) {
                        if (this.GetVoxelType(VType) == VoxelTypes.FLUID) {
                            y--;
                            continue;
                        }
                    } else
                    if (VType != Type) {
                        y--;
                        continue;
                    }

                    // The row above is read with Safe only below the top row; from the top row it
                    // resolves into TopBlock through the neighbor walk.
                    this.GetByteAndFloat(x, y + 1, z, ref TopType, ref TopVolume, x >= 0 && z >= 0 && x < Information.VoxelsPerAxis && z < Information.VoxelsPerAxis && y < Information.VoxelsPerAxis - 1);

                    if (TopType != VType) {
                        TopVolume = 0;
                    }

                    if (TopVolume < 0.5F) {
                        Vector3 Result = new Vector3(-1, -1, -1);
                        Type = VType;
                        Result.x = y;
                        Result.y = InterpolateHeight(VType, TopVolume, VVolume) + y * Information.Scale + WorldPosition.y;
                        Result.z = TopVolume;

                        return Result;
                    }
                }
                y--;
            }

            // Continues from the top row of BottomBlock; CustomData is not forwarded.
            if (BottomBlock != null) {
                return BottomBlock.GetLowerHeight(ref Block, x, Information.VoxelsPerAxis - 1, z, ref Type);
            }

            return new Vector3(-1, -1, -1);
        }

        // Gets the Y upper height without using x,z
        public float GetUpperHeightY(int x, int y, int z, byte Type, bool Safe) {
            //-------Limits---------
            if (y < 0) { //BOTTOM
                // The Y-only forms mirror GetUpperHeight but take Type by value and return just
                // the world height, or -1. Safe is the caller's promise that x and z lie inside
                // this block, and it is passed unchanged into TopBlock and BottomBlock, which
                // share the same x,z range.
                if (BottomBlock != null) {
                    return BottomBlock.GetUpperHeightY(x, Information.VoxelsPerAxis + y, z, Type, Safe);
                } else {
                    y = 0;
                }
            }

            byte TopType = 0, VType = 0;
            float TopVolume = 0, VVolume = 0;
            while (y < Information.VoxelsPerAxis) {
                this.GetByteAndFloat(x, y, z, ref VType, ref VVolume, Safe);

                if (VType != 0 && VVolume >= 0.5F) {

                    //Without a Type, fluids are ignored
                    if (Type == 0) {
                        if (this.GetVoxelType(VType) == VoxelTypes.FLUID) {
                            y++;
                            continue;
                        }
                    } else
                    //Type 255 accepts any type
                    if (Type != 255 && VType != Type) {
                        y++;
                        continue;
                    }

                    // Safe applies to the row above only below the top row; from the top row the
                    // read crosses into TopBlock.
                    this.GetByteAndFloat(x, y + 1, z, ref TopType, ref TopVolume, Safe && y < Information.VoxelsPerAxis - 1);

                    if (TopType != VType) {
                        TopVolume = 0;
                    }

                    if (TopVolume < 0.5F) {
                        return InterpolateHeight(VType, TopVolume, VVolume) + y * Information.Scale + WorldPosition.y;
                    }
                }
                y++;
            }

            if (TopBlock != null) {
                // The loop ends with y at VoxelsPerAxis, so the search resumes at row 0 of the
                // block above.
                return TopBlock.GetUpperHeightY(x, y - Information.VoxelsPerAxis, z, Type, Safe);
            }
            return -1;
        }

        // Gets the Y lower height without using x,z
        public float GetLowerHeightY(int x, int y, int z, byte Type, bool Safe) {
            //-------Limits---------
            if (y >= Information.VoxelsPerAxis) { //TOP
                if (TopBlock != null) {
                    return TopBlock.GetLowerHeightY(x, y - Information.VoxelsPerAxis, z, Type, Safe);
                } else {
                    y = Information.VoxelsPerAxis - 1;
                }
            }

            byte TopType = 0, VType = 0;

            float TopVolume = 0, VVolume = 0;
            while (y >= 0) {
                // Downward mirror of GetUpperHeightY, with the same 0 and 255 type rules.
                this.GetByteAndFloat(x, y, z, ref VType, ref VVolume, Safe);

                if (VType != 0 && VVolume >= 0.5F) {

                    //Without a Type, fluids are ignored
                    if (Type == 0) {
                        if (this.GetVoxelType(VType) == VoxelTypes.FLUID) {
                            y--;
                            continue;
                        }
                    } else
                    //Type 255 accepts any type
                    if (Type != 255 && VType != Type) {
                        y--;
                        continue;
                    }

                    this.GetByteAndFloat(x, y + 1, z, ref TopType, ref TopVolume, Safe && y < Information.VoxelsPerAxis - 1);

                    if (TopType != VType) {
                        TopVolume = 0;
                    }

                    if (TopVolume < 0.5F) {
                        return InterpolateHeight(VType, TopVolume, VVolume) + y * Information.Scale + WorldPosition.y;
                    }
                }
                y--;
            }

            if (BottomBlock != null) {
                // Resumes at the top row of the block below; -1 means no surface was found all the
                // way down the linked column.
                return BottomBlock.GetLowerHeightY(x, Information.VoxelsPerAxis - 1, z, Type, Safe);
            }
            return -1;
        }

        // Gets the lower or upper height given a Position
        public Vector3 GetLowerOrUpperHeight(ref ITerrainBlock Block, int x, int y, int z, ref byte Type, object CustomData = null) {
            Vector3 Result = new Vector3(-1, -1, -1);
            byte TopType = 0;
            float TopVolume = 0;

            // The voxel above the start sets the search order. A solid non-fluid voxel above means
            // the start is buried, so the upward search runs first; otherwise the downward search
            // runs first. Each falls back to the other when it finds nothing.
            this.GetByteAndFloat(x, y + 1, z, ref TopType, ref TopVolume);

            if (TopType != 0 && TopVolume >= 0.5F && this.GetVoxelType(TopType) != VoxelTypes.FLUID) {
                Result = GetUpperHeight(ref Block, x, y, z, ref Type, CustomData);
                if (Result.y == -1) {
                    return GetLowerHeight(ref Block, x, y, z, ref Type, CustomData);
                }
                return Result;
            }

            Result = GetLowerHeight(ref Block, x, y, z, ref Type, CustomData);
            if (Result.y == -1) {
                return GetUpperHeight(ref Block, x, y, z, ref Type, CustomData);
            }

            return Result;
        }

        // Gets the lower or upper height Y given a Position
        public float GetLowerOrUpperHeightY(int x, int y, int z, byte Type, bool Safe) {
            float Result = -1;
            byte TopType = 0;
            float TopVolume = 0;

            // Same choice using the Y-only searches. Safe also covers this y+1 read, so callers
            // passing Safe must keep y below VoxelsPerAxis-1.
            this.GetByteAndFloat(x, y + 1, z, ref TopType, ref TopVolume, Safe);

            if (TopType != 0 && TopVolume >= 0.5F && this.GetVoxelType(TopType) != VoxelTypes.FLUID) {
                Result = GetUpperHeightY(x, y, z, Type, Safe);
                if (Result == -1) {
                    return GetLowerHeightY(x, y, z, Type, Safe);
                }
                return Result;
            }

            Result = GetLowerHeightY(x, y, z, Type, Safe);
            if (Result == -1) {
                return GetUpperHeightY(x, y, z, Type, Safe);
            }

            return Result;
        }

        // Gets the local upper height given a Position
        public virtual Vector3 GetLocalUpperHeight(ref ITerrainBlock Block, Vector3 Position, ref byte Type, object CustomData = null) {
            // Position is local to this block, and the int casts truncate toward zero. y2 holds
            // z+1, and diffX/diffY are the fractional offsets along x and z inside the voxel cell.
            int x = (int)(Position.x / Information.Scale);
            int z = (int)(Position.z / Information.Scale);
            int y = (int)(Position.y / Information.Scale);

            int x2 = x + 1;
            int y2 = z + 1;

            float diffX = (Position.x / Information.Scale) - x;
            float diffY = (Position.z / Information.Scale) - z;

            // The four corner columns are sampled from the same start row. Type is passed by ref,
            // so once the first hit sets it, the remaining corners search only that type.
            Vector3 P11 = GetUpperHeight(ref Block, x, y, z, ref Type, CustomData);
            float height1 = P11.y;
            float height2 = GetUpperHeight(ref Block, x2, y, z, ref Type, CustomData).y;
            float height3 = GetUpperHeight(ref Block, x, y, y2, ref Type, CustomData).y;
            float height4 = GetUpperHeight(ref Block, x2, y, y2, ref Type, CustomData).y;

            //First correction if the block is air
            if (height1 == -1) {
                // A corner with no surface takes the highest of the other three. The corners are
                // fixed in order, so later ones see the earlier fixes; if all four miss, all stay
                // -1.
                height1 = Mathf.Max(height2, height3, height4);
            }
            if (height2 == -1) {
                height2 = Mathf.Max(height1, height3, height4);
            }
            if (height3 == -1) {
                height3 = Mathf.Max(height2, height1, height4);
            }
            if (height4 == -1) {
                height4 = Mathf.Max(height2, height1, height3);
            }

            // The cell is split along the diagonal from (x+1,z) to (x,z+1). Below the diagonal the
            // height is planar from corner (x,z), above it from corner (x+1,z+1). E.g. heights
            // 2,3,4,5 at (x,z),(x+1,z),(x,z+1),(x+1,z+1): dx 0.25, dz 0.5 gives 3.25; dx 0.75, dz
            // 0.5 gives 5 - 1 - 0.25 = 3.75. Both halves give 3.5 on the diagonal.
            if ((diffX + diffY) < 1) {
                P11.y = height1;
                P11.y += (height2 - height1) * diffX;
                P11.y += (height3 - height1) * diffY;
            } else {
                P11.y = height4;
                P11.y += (height2 - height4) * (1.0f - diffY);
                P11.y += (height3 - height4) * (1.0f - diffX);
            }

            // Only y is interpolated; x and z of the result still hold the first corner's row and
            // volume above.
            return P11;
        }

        // Gets the local lower height given a Position
        public virtual Vector3 GetLocalLowerHeight(ref ITerrainBlock Block, Vector3 Position, ref byte Type, object CustomData = null) {
            int x = (int)(Position.x / Information.Scale);
            int z = (int)(Position.z / Information.Scale);
            int y = (int)(Position.y / Information.Scale);

            int x2 = x + 1;
            int y2 = z + 1;

            float diffX = (Position.x / Information.Scale) - x;
            float diffY = (Position.z / Information.Scale) - z;

            // Same corner sampling, gap filling and triangle interpolation as GetLocalUpperHeight,
            // with downward searches.
            Vector3 P11 = GetLowerHeight(ref Block, x, y, z, ref Type, CustomData);
            float height1 = P11.y;
            float height2 = GetLowerHeight(ref Block, x2, y, z, ref Type, CustomData).y;
            float height3 = GetLowerHeight(ref Block, x, y, y2, ref Type, CustomData).y;
            float height4 = GetLowerHeight(ref Block, x2, y, y2, ref Type, CustomData).y;

            //First correction if the block is air
            if (height1 == -1) {
                height1 = Mathf.Max(height2, height3, height4);
            }
            if (height2 == -1) {
                height2 = Mathf.Max(height1, height3, height4);
            }
            if (height3 == -1) {
                height3 = Mathf.Max(height2, height1, height4);
            }
            if (height4 == -1) {
                height4 = Mathf.Max(height2, height1, height3);
            }

            if ((diffX + diffY) < 1) {
                P11.y = height1;
                P11.y += (height2 - height1) * diffX;
                P11.y += (height3 - height1) * diffY;
            } else {
                P11.y = height4;
                P11.y += (height2 - height4) * (1.0f - diffY);
                P11.y += (height3 - height4) * (1.0f - diffX);
            }
            return P11;
        }

        // Gets the local height given a Position, check all surfaces
        public virtual Vector3 GetLocalHeight(ref ITerrainBlock Block, Vector3 Position, ref byte Type, object CustomData = null) {
            int x = (int)(Position.x / Information.Scale);
            int z = (int)(Position.z / Information.Scale);
            int y = (int)(Position.y / Information.Scale);

            int x2 = x + 1;
            int y2 = z + 1;

            float diffX = (Position.x / Information.Scale) - x;
            float diffY = (Position.z / Information.Scale) - z;

            // The first corner picks its own direction; if it finds nothing, (-1,-1,-1) is
            // returned without sampling the others.
            Vector3 P11 = GetLowerOrUpperHeight(ref Block, x, y, z, ref Type, CustomData);

            if (P11.y == -1) {
                return P11;
            }

            // The other corners start from the row of the first hit, (int)P11.x, and are asked of
            // Block, the block holding that hit, so each looks for the surface nearest that layer.
            // Block is passed by ref, so each later call runs on whichever block the previous
            // corner ended in.
            float height1 = P11.y;

            //Corrections of upper or below voxels
            float height2 = Block.GetLowerOrUpperHeight(ref Block, x2, (int)P11.x, z, ref Type, CustomData).y;
            float height3 = Block.GetLowerOrUpperHeight(ref Block, x, (int)P11.x, y2, ref Type, CustomData).y;
            float height4 = Block.GetLowerOrUpperHeight(ref Block, x2, (int)P11.x, y2, ref Type, CustomData).y;

            //Corrections of empty spaces
            if (height1 == -1) {
                height1 = Mathf.Max(Mathf.Max(height2, height3), height4);
            }
            if (height2 == -1) {
                height2 = Mathf.Max(Mathf.Max(height1, height3), height4);
            }
            if (height3 == -1) {
                height3 = Mathf.Max(Mathf.Max(height2, height1), height4);
            }
            if (height4 == -1) {
                height4 = Mathf.Max(Mathf.Max(height2, height1), height3);
            }

            // Same diagonal split and planar interpolation as the upper variant, over the
            // gap-filled corner heights.
            if ((diffX + diffY) < 1) {
                P11.y = height1;
                P11.y += (height2 - height1) * diffX;
                P11.y += (height3 - height1) * diffY;
            } else {
                P11.y = height4;
                P11.y += (height2 - height4) * (1.0f - diffY);
                P11.y += (height3 - height4) * (1.0f - diffX);
            }
            return P11;
        }

        // Gets the lower height given a Position
        public Vector3 GetLowerHeight(int x, int y, int z, byte Type) {
            // Block is a throwaway and Type a by-value copy, so only the Vector3 comes back.
            ITerrainBlock TerrainBlock = null;
            return GetLowerHeight(ref TerrainBlock, x, y, z, ref Type, null);
        }

        // Gets the upper height given a Position
        public Vector3 GetUpperHeight(int x, int y, int z, byte Type) {
            ITerrainBlock TerrainBlock = null;
            return GetUpperHeight(ref TerrainBlock, x, y, z, ref Type, null);
        }

        // Gets the lower or upper height given a Position
        public Vector3 GetLowerOrUpperHeight(int x, int y, int z, byte Type) {
            ITerrainBlock TerrainBlock = null;
            return GetLowerOrUpperHeight(ref TerrainBlock, x, y, z, ref Type, null);
        }

        // Gets the lower height given a Position
        public Vector3 GetLowerHeight(Vector3 Position, byte Type) {
            ITerrainBlock TerrainBlock = null;
            return GetLowerHeight(ref TerrainBlock, Position, ref Type, null);
        }

        // Gets the upper height given a Position
        public Vector3 GetUpperHeight(Vector3 Position, byte Type) {
            ITerrainBlock TerrainBlock = null;
            return GetUpperHeight(ref TerrainBlock, Position, ref Type, null);
        }

        // Gets the lower or upper height given a Position
        public Vector3 GetTopLowerOrUpperHeight(int x, int y, int z, byte Type) {
            // Forwards to GetLowerOrUpperHeight, not to the ref GetTopLowerOrUpperHeight overload,
            // so the result matches GetLowerOrUpperHeight(x, y, z, Type).
            ITerrainBlock TerrainBlock = null;
            return GetLowerOrUpperHeight(ref TerrainBlock, x, y, z, ref Type, null);
        }

        // Gets the surface given a Position and Type
        public Vector3 GetTopHeight(ref ITerrainBlock Block, Vector3 Position, ref byte Type, object CustomData = null) {
            // World position to block-local, then the interpolated underside search in
            // GetTopLocalHeight.
            Position -= WorldPosition;
            return GetTopLocalHeight(ref Block, Position, ref Type, CustomData);
        }

        // Gets the top upper surface given a Position and Type
        public Vector3 GetTopUpperHeight(ref ITerrainBlock Block, int x, int y, int z, ref byte Type, object CustomData = null) {
            //-------Limits---------
            if (y < 0) { //BOTTOM
                // A start below this block continues in BottomBlock with y raised by one
                // VoxelsPerAxis; with nothing below it, the search starts at row 0.
                if (BottomBlock != null) {
                    return BottomBlock.GetTopUpperHeight(ref Block, x, Information.VoxelsPerAxis + y, z, ref Type, null);
                } else {
                    y = 0;
                }
            }

            byte TopType = 0, VType = 0;
            float TopVolume = 0, VVolume = 0;

            Block = this;
            while (y < Information.VoxelsPerAxis) {
                // Walks upward looking for a non-solid voxel (type 0 or volume below 0.5) with a
                // solid voxel directly above, that is, the underside of material. Solid voxels are
                // stepped over.
                this.GetByteAndFloat(x, y, z, ref VType, ref VVolume);
                if (VType != 0 && VVolume >= 0.5F) {
                    y++;
                    continue;
                }

                // The voxel above must be solid, and with Type 0 a fluid above is skipped. A given
                // non-zero Type is not compared with TopType here.
                this.GetByteAndFloat(x, y + 1, z, ref TopType, ref TopVolume);
                //Without a Type, fluids are ignored
                if (TopType == 0 || TopVolume < 0.5F || (Type == 0 && this.GetVoxelType(TopType) == VoxelTypes.FLUID)) {
                    y++;
                    continue;
                }

                // Type is set to TopType when it was 0, but the assignment below replaces it with
                // VType, so the caller always gets back the type of the empty voxel.
                if (Type == 0) {
                    Type = TopType;
                }

                // TopType equals VType only for a partly filled voxel of that type; otherwise
                // TopVolume drops to 0. For an air voxel with volume up to 0.5, InterpolateHeight
                // clamps to an offset of 0, so the height is the voxel's base, y*Scale +
                // WorldPosition.y.
                if (TopType != VType) {
                    TopVolume = 0;
                }

                Vector3 Result = new Vector3(-1, -1, -1);
                Type = VType;
                Result.x = y;
                Result.y = InterpolateHeight(VType, TopVolume, VVolume) + y * Information.Scale + WorldPosition.y;
                Result.z = TopVolume;

                return Result;
            }

            // The loop leaves y at VoxelsPerAxis, so the search resumes at row 0 of TopBlock,
            // passing Type and Block along.
            if (TopBlock != null) {
                return TopBlock.GetTopUpperHeight(ref Block, x, y - Information.VoxelsPerAxis, z, ref Type, null);
            }

            return new Vector3(-1, -1, -1);

        }

        // Gets the top lower surface given a Position and Type
        public Vector3 GetTopLowerHeight(ref ITerrainBlock Block, int x, int y, int z, ref byte Type, object CustomData = null) {
            /*
             * We need to check below a surface to get the correct value
             */

            //-------Limits---------
            if (y >= Information.VoxelsPerAxis) { //TOP
                if (TopBlock != null) {
                    // A start above this block continues in TopBlock; with nothing above, the
                    // search begins at this block's top row.
                    return TopBlock.GetTopLowerHeight(ref Block, x, y - Information.VoxelsPerAxis, z, ref Type, null);
                } else {
                    y = Information.VoxelsPerAxis - 1;
                }
            }

            byte TopType = 0, VType = 0;

            float TopVolume = 0, VVolume = 0;

            Block = this;
            while (y >= 0) {
                //we get the voxel before analyzing
                this.GetByteAndFloat(x, y, z, ref VType, ref VVolume);
                // Downward mirror of GetTopUpperHeight. Every read uses the neighbor walk, so x
                // and z may lie outside this block.
                if (VType != 0 && VVolume >= 0.5F) {
                    y--;
                    continue;
                }

                this.GetByteAndFloat(x, y + 1, z, ref TopType, ref TopVolume);
                //Without a Type, fluids are ignored
                if (TopType == 0 || TopVolume < 0.5F || (Type == 0 && this.GetVoxelType(TopType) == VoxelTypes.FLUID)) {
                    y--;
                    continue;
                }

                if (Type == 0) {
                    Type = TopType;
                }

                if (TopType != VType) {
                    TopVolume = 0;
                }

                Vector3 Result = new Vector3(-1, -1, -1);
                Type = VType;
                Result.x = y;
                Result.y = InterpolateHeight(VType, TopVolume, VVolume) + y * Information.Scale + WorldPosition.y;
                Result.z = TopVolume;

                return Result;
            }

            if (BottomBlock != null) {
                // Resumes at the top row of BottomBlock; (-1,-1,-1) means no underside was found
                // down the linked column.
                return BottomBlock.GetTopLowerHeight(ref Block, x, Information.VoxelsPerAxis - 1, z, ref Type, null);
            }

            return new Vector3(-1, -1, -1);
        }

        // Gets the top lower or upper surface given a Position and Type
        public Vector3 GetTopLowerOrUpperHeight(ref ITerrainBlock Block, int x, int y, int z, ref byte Type, object CustomData = null) {
            Vector3 Result = new Vector3(-1, -1, -1);
            byte TopType = 0;
            float TopVolume = 0;

            // When the voxel above is solid non-fluid, the upward search starts at y+1, that solid
            // voxel itself, which it steps over to find the next empty voxel under material higher
            // up. The downward search starts at y.
            this.GetByteAndFloat(x, y + 1, z, ref TopType, ref TopVolume);

            if (TopType != 0 && TopVolume >= 0.5F && this.GetVoxelType(TopType) != VoxelTypes.FLUID) {
                Result = GetTopUpperHeight(ref Block, x, y + 1, z, ref Type, CustomData);
                if (Result.y == -1) {
                    return GetTopLowerHeight(ref Block, x, y, z, ref Type, CustomData);
                }
                return Result;
            }

            Result = GetTopLowerHeight(ref Block, x, y, z, ref Type, CustomData);
            if (Result.y == -1) {
                return GetTopUpperHeight(ref Block, x, y + 1, z, ref Type, CustomData);
            }
            return Result;
        }

        // Gets the local top surface given a Position and Type
        public virtual Vector3 GetTopLocalHeight(ref ITerrainBlock Block, Vector3 Position, ref byte Type, object CustomData = null) {
            int x = (int)(Position.x / Information.Scale);
            int z = (int)(Position.z / Information.Scale);
            int y = (int)(Position.y / Information.Scale);

            int x2 = x + 1;
            int y2 = z + 1;

            float diffX = (Position.x / Information.Scale) - x;
            float diffY = (Position.z / Information.Scale) - z;

            // Same corner sampling as GetLocalHeight but with the underside searches; a miss at
            // the first corner returns (-1,-1,-1) at once.
            Vector3 P11 = GetTopLowerOrUpperHeight(ref Block, x, y, z, ref Type, CustomData);
            float height1 = P11.y;

            if (height1 == -1) {
                return P11;
            }

            // The other corners start at the first hit's row in the block that holds it. Block is
            // updated by ref after each corner.
            float height2 = Block.GetTopLowerOrUpperHeight(ref Block, x2, (int)P11.x, z, ref Type, CustomData).y;
            float height3 = Block.GetTopLowerOrUpperHeight(ref Block, x, (int)P11.x, y2, ref Type, CustomData).y;
            float height4 = Block.GetTopLowerOrUpperHeight(ref Block, x2, (int)P11.x, y2, ref Type, CustomData).y;

            if (height1 == -1) {
                height1 = Mathf.Max(Mathf.Max(height2, height3), height4);
            }
            if (height2 == -1) {
                height2 = Mathf.Max(Mathf.Max(height1, height3), height4);
            }
            if (height3 == -1) {
                height3 = Mathf.Max(Mathf.Max(height2, height1), height4);
            }
            if (height4 == -1) {
                height4 = Mathf.Max(Mathf.Max(height2, height1), height3);
            }

            // Same diagonal split and planar interpolation over the gap-filled corner heights.
            if ((diffX + diffY) < 1) {
                P11.y = height1;
                P11.y += (height2 - height1) * diffX;
                P11.y += (height3 - height1) * diffY;
            } else {
                P11.y = height4;
                P11.y += (height2 - height4) * (1.0f - diffY);
                P11.y += (height3 - height4) * (1.0f - diffX);
            }

            return P11;
        }

        /// <summary>
        /// Gets the offset x,y,z for the POSITION (NOT VERTEX)
        /// </summary>
        public virtual void GetPositionOffset(ref float x, ref float y, ref float z) {

        }

        // Clears the block
        public override void Clear() {
            // Only base.Clear runs; the neighbor links are left as they are. ClearAroundBlocks
            // removes them on both sides, and Init empties them.
            base.Clear();
        }

        public override string ToString() {
            // e.g. LocalPosition (2,0,-1) gives "Terrain-[2,0,-1].bin".
            return "Terrain-[" + LocalPosition.x + "," + LocalPosition.y + "," + LocalPosition.z + "].bin";
        }
    }
}
