using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// A queued voxel edit. Flush walks the operator's voxels (world voxel coordinates), asks
    /// CanModify, writes the voxel into the block found in the container, tells OnModify, and
    /// queues the touched chunks on the flush action when there is one.
    /// </summary>
    public abstract class ITerrainOperator
    {
        public delegate bool CanModifyVoxel(ITerrainOperator Operator, ref VoxelFlush Flush);
        public delegate void OnOperatorFlushDelegate(ITerrainOperator Operator);

        public uint ObjectId;

        public abstract void Flush(TerrainFlushAction Action, ITerrainContainer Container, CanModifyVoxel CanModify, CanModifyVoxel OnModify);

        /// <summary>
        /// Resulting type and volume of an edit. Volumes added or removed start from the current
        /// volume clamped to [0,1], so an edit always acts on the surface value.
        /// </summary>
        public static void GetNewValue(VoxelModificationType ModType, byte OldType, float OldVolume, byte Type, float Volume, ref byte NewType, ref float NewVolume)
        {
            NewType = OldType;
            NewVolume = OldVolume;
            float Current = Mathf.Clamp01(OldVolume);
            switch (ModType)
            {
                case VoxelModificationType.SET_TYPE:
                    NewType = Type;
                    break;
                case VoxelModificationType.SET_VOLUME:
                    NewVolume = Volume;
                    break;
                case VoxelModificationType.ADD_VOLUME:
                    NewVolume = Mathf.Clamp01(Current + Volume);
                    break;
                case VoxelModificationType.REMOVE_VOLUME:
                    NewVolume = Mathf.Clamp01(Current - Volume);
                    break;
                case VoxelModificationType.REMOVE_VOLUME_IF_TYPE:
                    if (OldType == Type)
                        NewVolume = Mathf.Clamp01(Current - Volume);
                    break;
                case VoxelModificationType.SET_TYPE_SET_VOLUME:
                    NewType = Type;
                    NewVolume = Volume;
                    break;
                case VoxelModificationType.SET_TYPE_ADD_VOLUME:
                    NewType = Type;
                    NewVolume = Mathf.Clamp01((OldType == 0 ? 0f : Current) + Volume);
                    break;
                case VoxelModificationType.SET_TYPE_REMOVE_VOLUME:
                    NewVolume = Mathf.Clamp01(Current - Volume);
                    if (NewVolume >= 0.5f)
                        NewType = Type;
                    break;
            }
        }

        public static int FloorDiv(int v, int d)
        {
            return v >= 0 ? v / d : -((-v + d - 1) / d);
        }

        /// <summary>
        /// Applies one edit at world voxel (wx,wy,wz). Returns false when no loaded block holds it
        /// or CanModify refused it.
        /// </summary>
        public bool ModifyVoxel(TerrainFlushAction Action, ITerrainContainer Container, CanModifyVoxel CanModify, CanModifyVoxel OnModify, int wx, int wy, int wz, byte Type, float Volume, VoxelModificationType ModType)
        {
            ITerrainBlock Any = Container.Blocks.Count > 0 ? Container.Blocks[0] : null;
            if (Any == null)
                return false;
            int V = Any.Information.VoxelsPerAxis;
            ITerrainBlock Block = Container.GetBlock(new VectorI3(FloorDiv(wx, V), FloorDiv(wy, V), FloorDiv(wz, V)));
            if (Block == null || Block.Voxels == null || Block.HasState(TerrainBlockStates.CLOSED))
                return false;
            int x = wx - Block.WorldVoxel.x, y = wy - Block.WorldVoxel.y, z = wz - Block.WorldVoxel.z;
            byte OldType = 0, NewType = 0;
            float OldVolume = 0, NewVolume = 0;
            Block.Voxels.GetTypeAndVolume(x, y, z, ref OldType, ref OldVolume);
            GetNewValue(ModType, OldType, OldVolume, Type, Volume, ref NewType, ref NewVolume);

            VoxelFlush Flush = new VoxelFlush();
            Flush.Init(Block, Block.GetChunkIdFromVoxel(x, y, z), x, y, z, OldType, NewType, OldVolume, NewVolume, ModType);
            if (CanModify != null && !CanModify(this, ref Flush))
                return false;
            if (Flush.NewType != OldType || Flush.NewVolume != OldVolume)
                Block.Voxels.SetTypeAndVolume(x, y, z, Flush.NewType, Flush.NewVolume);
            if (OnModify != null)
                OnModify(this, ref Flush);
            if (Action != null && Block is TerrainBlock && ModType != VoxelModificationType.SEND_EVENTS && ModType != VoxelModificationType.WorldFlame)
                TerrainFlushAction.AddChunkVoxelToGenerate(null, Block as TerrainBlock, Flush.ChunkId, x, y, z, Action.ModifiedChunks);
            return true;
        }
    }

    /// <summary>
    /// Base of the shape operators: an origin voxel (set from a block and a local voxel), a type,
    /// a volume and the edit kind.
    /// </summary>
    public abstract class IShapeOperator : ITerrainOperator
    {
        public VectorI3 Origin;
        public byte Type;
        public float Volume = 1f;
        public VoxelModificationType ModType = VoxelModificationType.SET_TYPE_SET_VOLUME;
        public bool Network;

        public void InitPosition(ITerrainBlock Block, VectorI3 LocalVoxel)
        {
            Origin = Block.GetWorldVoxel(LocalVoxel);
        }

        public void Init(byte Type, float Volume, VoxelModificationType ModType, bool Network)
        {
            this.Type = Type;
            this.Volume = Volume;
            this.ModType = ModType;
            this.Network = Network;
        }
    }

    /// <summary>
    /// Edits the voxels of the box Origin ± Size (Size 0 on an axis is one voxel thick).
    /// </summary>
    public class BoxOperator : IShapeOperator
    {
        public int SizeX, SizeY, SizeZ;

        public override void Flush(TerrainFlushAction Action, ITerrainContainer Container, CanModifyVoxel CanModify, CanModifyVoxel OnModify)
        {
            for (int x = -SizeX; x <= SizeX; x++)
                for (int y = -SizeY; y <= SizeY; y++)
                    for (int z = -SizeZ; z <= SizeZ; z++)
                        ModifyVoxel(Action, Container, CanModify, OnModify, Origin.x + x, Origin.y + y, Origin.z + z, Type, Volume, ModType);
        }
    }

    /// <summary>
    /// Edits the voxels within Radius of Origin.
    /// </summary>
    public class SphereOperator : IShapeOperator
    {
        public int Radius = 1;

        public override void Flush(TerrainFlushAction Action, ITerrainContainer Container, CanModifyVoxel CanModify, CanModifyVoxel OnModify)
        {
            int R2 = Radius * Radius;
            for (int x = -Radius; x <= Radius; x++)
                for (int y = -Radius; y <= Radius; y++)
                    for (int z = -Radius; z <= Radius; z++)
                        if (x * x + y * y + z * z <= R2)
                            ModifyVoxel(Action, Container, CanModify, OnModify, Origin.x + x, Origin.y + y, Origin.z + z, Type, Volume, ModType);
        }
    }

    /// <summary>
    /// A list of single voxel edits given in block-local coordinates.
    /// </summary>
    public class VoxelsOperator : ITerrainOperator
    {
        public System.Collections.Generic.List<VoxelPoint> Voxels = new System.Collections.Generic.List<VoxelPoint>();

        public void Add(System.Collections.Generic.List<ComplexVoxelPoint> Points)
        {
            for (int i = 0; i < Points.Count; i++)
                Voxels.Add(new VoxelPoint(Points[i].BlockId, Points[i].x, Points[i].y, Points[i].z, Points[i].Type));
        }

        public override void Flush(TerrainFlushAction Action, ITerrainContainer Container, CanModifyVoxel CanModify, CanModifyVoxel OnModify)
        {
            for (int i = 0; i < Voxels.Count; i++)
            {
                VoxelPoint P = Voxels[i];
                ITerrainBlock Block = Container.GetBlock(P.BlockId);
                if (Block == null)
                    continue;
                ModifyVoxel(Action, Container, CanModify, OnModify, Block.WorldVoxel.x + P.x, Block.WorldVoxel.y + P.y, Block.WorldVoxel.z + P.z, P.Type, P.Volume, P.ModType);
            }
        }
    }

    /// <summary>
    /// Queue of operators waiting for the next flush.
    /// </summary>
    public class TerrainOperatorContainer
    {
        private FList<ITerrainOperator> Operators = new FList<ITerrainOperator>(4);

        public int Count
        {
            get { return Operators.Count; }
        }

        public void AddOperator(ITerrainOperator Operator)
        {
            lock (Operators)
            {
                Operators.Add(Operator);
            }
        }

        /// <summary>
        /// Applies and removes every queued operator, in queue order.
        /// </summary>
        public void Flush(TerrainFlushAction Action, ITerrainContainer Container, ITerrainOperator.CanModifyVoxel CanModify, ITerrainOperator.CanModifyVoxel OnModify, ITerrainOperator.OnOperatorFlushDelegate OnFlush)
        {
            ITerrainOperator[] ToFlush;
            lock (Operators)
            {
                ToFlush = Operators.ToArray();
                Operators.Clear();
            }
            for (int i = 0; i < ToFlush.Length; i++)
            {
                ToFlush[i].Flush(Action, Container, CanModify, OnModify);
                if (OnFlush != null)
                    OnFlush(ToFlush[i]);
            }
        }
    }
}
