/*
 * Models one cubic block of voxel terrain split into chunks, and resolves chunk ids, including
 * chunks that lie in the up to 26 neighbouring blocks reached through the block's 27-slot indexer,
 * where slot 13 is the block itself. Mesh data from the virtual Generate flows through
 * GenerateChunk to Build, which owns and always closes it; Build attaches it to a pooled
 * TerrainChunkScript or returns that script to the container when the data is empty. HasScript and
 * Chunks.Scripts together record which chunks currently hold a script and must be changed
 * together. Combined tracks groups of chunks drawn as one mesh, whose member renderers are hidden
 * and shown again when the group is dissolved. Once CloseThread sets CLOSED, GenerateChunk and
 * Build return early (Build closing any data it was given), and CheckChunkGameObject returns true
 * without touching the chunk script.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;

using Pathfinding;

namespace TerrainEngine
{
  /// <summary>
  /// Pairs a chunk reference with the mesh data produced for that chunk.
  /// </summary>
  public struct ChunkGenerateInfo
  {
    public TerrainChunkRef ChunkRef;
    public IMeshData Data;

    public ChunkGenerateInfo(TerrainChunkRef ChunkRef,IMeshData Data)
    {
      this.ChunkRef=ChunkRef;
      this.Data=Data;
    }
  }

  public abstract class TerrainBlock:ITerrainBlock
  {
    public PoolInfoRef GraphicPool;
    public TerrainBlockScript Script;
    public TerrainBlockProcessorUpdateAction ProcessorUpdate;
    public ITerrainScript.SubScriptsContainer Chunks;
    public List<CombinedChunks> Combined;
    /// <summary>
    /// One bit per chunk, set while that chunk has a script registered in Chunks; sized to
    /// TotalChunksPerBlock in Init.
    /// </summary>
    public BitArray HasScript;
    [NonSerialized]
    public Bounds bounds;
    
    public TerrainBlock(TerrainInformation Information)
    {
      this.Information=new TerrainInformationData(Information);
    }

    /// <summary>
    /// Prepares the block for reuse. The bit array is reused when present and only cleared, bounds
    /// span the block from WorldPosition, and Chunks is dropped so SetChunkScript fetches a fresh
    /// container on first use.
    /// </summary>
    public override void Init(TerrainInformation Information,VectorI3 Position,ushort UID)
    {
      base.Init(Information,Position,UID);
      SetState(TerrainBlockStates.LOADED,false);

      if (HasScript==null)
        HasScript=new BitArray(Information.TotalChunksPerBlock);
      else
        HasScript.SetAll(false);

      bounds=new Bounds();
      Vector3 Size=new Vector3(Information.BlockSizeX,Information.BlockSizeY,Information.BlockSizeZ);
      // The centre is the minimum corner plus half the size, so the bounds cover exactly
      // [WorldPosition, WorldPosition+Size].
      bounds.center=WorldPosition+Size*0.5f;
      bounds.size=Size;

      Chunks=null;
    }
    public override VoxelTypes GetVoxelType(Byte Id)
    {
      return TerrainManager.Instance.Palette.GetType(Id);
    }
    public virtual void RelocateChunks()
    {
      int rx=0;
      int ry=0;
      int rz=0;
      for (int c=0;c<Information.TotalChunksPerBlock;c++)
      {
        TerrainChunk.GetChunkLocal(Information.ChunkPerBlock,ref rx,ref ry,ref rz,c);
      }
    }
    /// <summary>
    /// Creates the block's GameObject on first use and relocates it on every call; the shown body
    /// always returns true, which CheckChunkGameObject uses as its default result.
    /// </summary>
    public virtual bool CheckGameObject()
    {
      if (Script==null)
      {
        GameObject obj=new GameObject();

        Script=obj.AddComponent<TerrainBlockScript>();

        
        if (ThreadManager.IsEditor)
          obj.transform.parent=TerrainManager.Instance.BlocksParent;
      }
      
      Script.Relocate(this);

      return true;
    }
    public virtual void LoadingDone()
    {
      SetState(TerrainBlockStates.LOADED,true);

    }
    /// <summary>
    /// Linear scan from the end; a match needs both the block id and the chunk id to be equal.
    /// </summary>
    public bool Contains(FList<TerrainChunkRef> L,ushort BlockId,int ChunkId)
    {
      for (int c=L.Count-1;c>=0;c--)
      {
        if (L.array[c].ChunkId==ChunkId && L.array[c].BlockId==BlockId)
        {
          return true;
        }
      }
      return false;
    }
    
    /// <summary>
    /// With REGENERATE_CORNERS on, queues every chunk of a neighbouring block that touches one of
    /// this block's border chunks, so neighbours recalculate their edges. Each chunk is mapped to
    /// its parent first and added only once.
    /// </summary>
    public void InitChunks(FList<TerrainChunkRef> ToAddToCalculate)
    {
      if (TerrainManager.Instance.HasTerrainOption(TerrainManager.TerrainOptions.REGENERATE_CORNERS))
      {
        TerrainBlock TB=null;
        TerrainChunkRef CRef=new TerrainChunkRef();
        for (int c=Information.TotalChunksPerBlock-1;c>=0;c--)
        {
          if (TerrainChunk.IsBorder(Information.ChunkPerBlock,c))
          {
            // Offsets 0..2 become -1..+1 inside GetAroundChunk, so these loops visit the chunk and
            // all 26 around it.
            for (int x=0;x<3;x++)
              for (int y=0;y<3;y++)
                for (int z=0;z<3;z++)
                {
                  // TB is reset each pass because GetAroundChunk overwrites it through ref with
                  // the neighbour it resolved.
                  TB=this;
                  if (GetAroundChunk(ref TB,c,x,y,z,ref CRef) && CRef.BlockId!=BlockId)
                  {
                    // The assignment inside the call stores the parent id in CRef before the
                    // duplicate check, so the parent, not the original chunk, is what gets queued.
                    if (!Contains(ToAddToCalculate,CRef.BlockId,CRef.ChunkId=TB.GetChunkParent(CRef.ChunkId)))
                    {
                      ToAddToCalculate.Add(CRef);
                    }
                  }
                }
          }
        }
      }
    }
    /// <summary>
    /// Integer division maps voxel to chunk coordinates; with VoxelPerChunk 16, voxel (35,0,17)
    /// falls in chunk (2,0,1).
    /// </summary>
    public int GetSafeChunkIdFromVoxel(int vx,int vy,int vz)
    {
      return GetChunkId(vx/Information.VoxelPerChunk,vy/Information.VoxelPerChunk,vz/Information.VoxelPerChunk);
    }
    public TerrainChunkRef GetSafeChunkRefFromVoxel(int vx,int vy,int vz)
    {
      return new TerrainChunkRef(BlockId,GetChunkId(vx/Information.VoxelPerChunk,vy/Information.VoxelPerChunk,vz/Information.VoxelPerChunk));
    }
    /// <summary>
    /// Converts a world position to local chunk coordinates by subtracting the block origin and
    /// dividing by chunk size. Returns false and leaves ChunkId untouched when the linear id falls
    /// outside this block.
    /// </summary>
    public bool GetChunkId(Vector3 WorldPos,ref int ChunkId)
    {

      WorldPos-=WorldPosition;
      WorldPos.x/=Information.ChunkSizeX;
      WorldPos.y/=Information.ChunkSizeY;
      WorldPos.z/=Information.ChunkSizeZ;
      int _ChunkId=GetChunkId((int)WorldPos.x,(int)WorldPos.y,(int)WorldPos.z);
      if (_ChunkId<0 || _ChunkId>=Information.TotalChunksPerBlock)
        return false;
      ChunkId=_ChunkId;
      return true;
    }
    /// <summary>
    /// Resolves chunk coordinates that may lie outside this block. Each axis is shifted by one
    /// block width and its neighbour slot picked (0 below, 1 inside, 2 above), giving slot
    /// x*9+y*3+z. The shifted coordinates are written back to the caller.
    /// </summary>
    public bool GetChunkId(ref int ChunkX,ref int ChunkY,ref int ChunkZ,ref TerrainBlock Block,ref int ChunkId) 
    {
      int x=0;
      int y=0;
      int z=0;
      if (ChunkX>=Information.ChunkPerBlock)
      {
        ChunkX=ChunkX-Information.ChunkPerBlock;
        x=2;
      }
      else
      {
        if (ChunkX<0)
        {
          ChunkX=ChunkX+Information.ChunkPerBlock;
          x=0;
        }
        else
          x=1;
      }
      if (ChunkY>=Information.ChunkPerBlock)
      {
        ChunkY=ChunkY-Information.ChunkPerBlock;
        y=2;
      }
      else
      {
        if (ChunkY<0)
        {
          ChunkY=ChunkY+Information.ChunkPerBlock;
          y=0;
        }
        else
          y=1;
      }
      if (ChunkZ>=Information.ChunkPerBlock)
      {
        ChunkZ=ChunkZ-Information.ChunkPerBlock;
        z=2;
      }
      else
      {
        if (ChunkZ<0)
        {
          ChunkZ=ChunkZ+Information.ChunkPerBlock;
          z=0;
        }
        else
          z=1;
      }
      // Slot 13 is this block; for another slot the neighbour repeats the resolution with the
      // shifted coordinates, so a coordinate more than one block away is handed on block by block.
      // With ChunkPerBlock 4, ChunkX=5 becomes 1 in the slot-2 neighbour.
      Block=this[x*9+y*3+z] as TerrainBlock;
      if (Block==this)
      {
        ChunkId=GetChunkId(ChunkX,ChunkY,ChunkZ);
        return true;
      }
      else if (Block!=null)
      {
        return Block.GetChunkId(ref ChunkX,ref ChunkY,ref ChunkZ,ref Block,ref ChunkId);
      }
      // A missing neighbour yields false with Block set to null.
      return false;
    }
    /// <summary>
    /// Same resolution as the ref overload, but the caller's coordinates stay unchanged.
    /// </summary>
    public bool GetChunkId(int ChunkX,int ChunkY,int ChunkZ,ref TerrainBlock Block,ref int ChunkId) 
    {
      int x=0;
      int y=0;
      int z=0;
      if (ChunkX>=Information.ChunkPerBlock)
      {
        ChunkX-=(int)(Information.ChunkPerBlock);
        x=2;
      }
      else
      {
        if (ChunkX<0)
        {
          ChunkX+=(int)(Information.ChunkPerBlock);
          x=0;
        }
        else
          x=1;
      }
      if (ChunkY>=Information.ChunkPerBlock)
      {
        ChunkY-=Information.ChunkPerBlock;
        y=2;
      }
      else
      {
        if (ChunkY<0)
        {
          ChunkY+=(int)(Information.ChunkPerBlock);
          y=0;
        }
        else
          y=1;
      }
      if (ChunkZ>=Information.ChunkPerBlock)
      {
        ChunkZ-=(int)(Information.ChunkPerBlock);
        z=2;
      }
      else
      {
        if (ChunkZ<0)
        {
          ChunkZ+=(int)(Information.ChunkPerBlock);
          z=0;
        }
        else
          z=1;
      }
      Block=this[x*9+y*3+z] as TerrainBlock;
      if (Block==this)
      {
        ChunkId=GetChunkId(ChunkX,ChunkY,ChunkZ);
        return true;
      }
      else if (Block!=null)
      {
        return Block.GetChunkId(ref ChunkX,ref ChunkY,ref ChunkZ,ref Block,ref ChunkId);
      }
      return false;
    }
    /// <summary>
    /// Converts a global chunk position into this block's local chunk coordinates, which it
    /// returns. ChunkRef gets this block and the local id when valid, otherwise only its ChunkId is
    /// set to int.MaxValue as a not-found marker.
    /// </summary>
    public VectorI3 GetChunkFromGlobalPosition(VectorI3 WorldChunk,ref TerrainChunkRef ChunkRef)
    {
      VectorI3 Chunk=Information.GetChunkGlobalPosition(WorldPosition);
      WorldChunk-=Chunk;

      // For a block whose chunk origin is negative, that axis is moved one further down.
      if (Chunk.x<0)
        WorldChunk.x--;
      if (Chunk.y<0)
        WorldChunk.y--;
      if (Chunk.z<0)
        WorldChunk.z--;

      if (Information.IsValidChunkPositon(WorldChunk))
        ChunkRef.Init(BlockId,GetChunkId(WorldChunk.x,WorldChunk.y,WorldChunk.z));
      else
        ChunkRef.ChunkId=int.MaxValue;
      return WorldChunk;
    }
    public Vector3 GetChunkWorldPosition(int ChunkId)
    {
      return TerrainChunk.GetWorldPosition(this,ChunkId);
    }
    /// <summary>
    /// Hooks for subclasses; here every chunk is its own parent and uses LOD level 0.
    /// </summary>
    public virtual int GetChunkParent(int ChunkId)
    {
      return ChunkId;
    }
    public virtual int GetChunkLODLevel(int ChunkId)
    {
      return 0;
    }
    /// <summary>
    /// Finds the chunk at offset (x-1,y-1,z-1) from ChunkId, where each offset is 0..2. The id is
    /// laid out as X*N*N + Y*N + Z, so the slowest-varying part feeds x and the fastest feeds z.
    /// </summary>
    public bool GetAroundChunk(int ChunkId,int x,int y,int z,ref TerrainChunkRef Ref)
    {

      int Chunks=Information.ChunkPerBlock;
      int lx=ChunkId % Chunks;
      int ly=ChunkId / Chunks % Chunks;
      int lz=ChunkId / (Chunks*Chunks);
      x+=lz-1;
      y+=ly-1;
      z+=lx-1;
      int block=0;
      // Example with ChunkPerBlock 4: chunk 0 with offset (0,1,1) gives x=-1, which wraps to 3 in
      // slot 0*9+1*3+1 = 4.
      if (x>=Chunks)
      {
        x-=Chunks;
        block=2*9;
      }
      else if (x<0)
      {
        x+=Chunks;
        block=0;
      }
      else
        block=1*9;

      if (y>=Chunks)
      {
        y-=Chunks;
        block+=2*3;
      }
      else if (y<0)
      {
        y+=Chunks;
        block+=0*3;
      }
      else
        block+=1*3;

      if (z>=Chunks)
      {
        z-=Chunks;
        block+=2;
      }
      else if (z<0)
      {
        z+=Chunks;
        block+=0;
      }
      else
        block+=1;

      // Unlike the overloads below, this one reads its own block through the indexer at slot 13 as
      // well.
      ITerrainBlock TB=this[block] as TerrainBlock;
      if (TB!=null)
      {
        Ref.BlockId=TB.BlockId;
        Ref.ChunkId=TB.GetChunkId(x,y,z);
        return true;
      }
      // Sentinel values mark a missing neighbour so callers cannot mistake it for a real chunk.
      Ref.BlockId=ushort.MaxValue;
      Ref.ChunkId=int.MaxValue;
      return false;
    }


    /// <summary>
    /// Same lookup as above but starting from slot 13 and stepping by ±9, ±3, ±1. The own block is
    /// handled without the indexer, and the resolved block is returned through Block.
    /// </summary>
    public bool GetAroundChunk(ref TerrainBlock Block,int ChunkId,int x,int y,int z,ref TerrainChunkRef Ref)
    {
      int Chunks=Information.ChunkPerBlock;
      int lx=ChunkId % Chunks;
      int ly=ChunkId / Chunks % Chunks;
      int lz=ChunkId / (Chunks*Chunks);
      x+=lz-1;
      y+=ly-1;
      z+=lx-1;
      int block=13;
      if (x>=Chunks)
      {
        x-=Chunks;
        block+=9;
      }
      else if (x<0)
      {
        x+=Chunks;
        block-=9;
      }

      if (y>=Chunks)
      {
        y-=Chunks;
        block+=3;
      }
      else if (y<0)
      {
        y+=Chunks;
        block-=3;
      }

      if (z>=Chunks)
      {
        z-=Chunks;
        block++;
      }
      else if (z<0)
      {
        z+=Chunks;
        block--;
      }
      
      if (block==13)
      {
        Block=this;
        Ref.BlockId=BlockId;
        Ref.ChunkId=GetChunkId(x,y,z);
        return true;
      }

      Block=this[block] as TerrainBlock;
      if (Block!=null)
      {
        Ref.BlockId=Block.BlockId;
        Ref.ChunkId=Block.GetChunkId(x,y,z);
        return true;
      }
      Ref.BlockId=ushort.MaxValue;
      Ref.ChunkId=int.MaxValue;
      return false;
    }
    /// <summary>
    /// Takes coordinates in a frame shifted by one, where 1..ChunkPerBlock lie inside this block
    /// and 0 or ChunkPerBlock+1 lie in a neighbour. With 4 chunks per block, x=0 becomes 3 in the
    /// -x neighbour.
    /// </summary>
    public bool GetAroundChunk(ref TerrainBlock Block,int x,int y,int z,ref TerrainChunkRef Ref)
    {
      int Chunks=Information.ChunkPerBlock;
      x--;
      y--;
      z--;
      int block=13;
      if (x>=Chunks)
      {
        x-=Chunks;
        block+=9;
      }
      else if (x<0)
      {
        x+=Chunks;
        block-=9;
      }

      if (y>=Chunks)
      {
        y-=Chunks;
        block+=3;
      }
      else if (y<0)
      {
        y+=Chunks;
        block-=3;
      }

      if (z>=Chunks)
      {
        z-=Chunks;
        block++;
      }
      else if (z<0)
      {
        z+=Chunks;
        block--;
      }
      
      if (block==13)
      {
        Block=this;
        Ref.BlockId=BlockId;
        Ref.ChunkId=GetChunkId(x,y,z);
        return true;
      }

      Block=this[block] as TerrainBlock;
      if (Block!=null)
      {
        Ref.BlockId=Block.BlockId;
        Ref.ChunkId=Block.GetChunkId(x,y,z);
        return true;
      }
      Ref.BlockId=ushort.MaxValue;
      Ref.ChunkId=int.MaxValue;
      return false;
    }
    /// <summary>
    /// Returns a chunk's first voxel inside its block using the global terrain settings. With 4
    /// chunks per block and 16 voxels per chunk, id 27 gives Z=3*16=48, Y=(6%4)*16=32, X=1*16=16.
    /// </summary>
    public static void GetChunkStart(int ChunkId,ref int StartX,ref int StartY,ref int StartZ)
    {
      int ChunkPerBlock=TerrainManager.Instance.Informations.ChunkPerBlock;
      int VoxelPerChunk=TerrainManager.Instance.Informations.VoxelPerChunk;
      StartZ=(ChunkId % ChunkPerBlock)*VoxelPerChunk;
      StartY=(ChunkId / ChunkPerBlock%ChunkPerBlock)*VoxelPerChunk;
      StartX=(ChunkId / (ChunkPerBlock*ChunkPerBlock))*VoxelPerChunk;
    }
    public static VectorI3 GetChunkStart(int ChunkId)
    {
      VectorI3 Pos=new VectorI3();
      GetChunkStart(ChunkId,ref Pos.x,ref Pos.y,ref Pos.z);
      return Pos;
    }
    /// <summary>
    /// Null slots are skipped because released scripts leave holes in the list; -1 means no
    /// container or no script for that chunk.
    /// </summary>
    public int GetChunkScriptIndex(int ChunkId)
    {
      if (Chunks==null)
        return -1;
      for (int i=Chunks.Scripts.Count-1;i>=0;i--)
      {
        if (Chunks.Scripts.array[i]!=null && 
            (Chunks.Scripts.array[i] as TerrainChunkScript).ChunkId==ChunkId)
          return i;
      }
      return -1;
    }
    public TerrainChunkScript GetChunkScript(int ChunkId)
    {
      if (Chunks==null)
        return null;
      for (int i=Chunks.Scripts.Count-1;i>=0;i--)
      {
        if (Chunks.Scripts.array[i]!=null && 
           (Chunks.Scripts.array[i] as TerrainChunkScript).ChunkId==ChunkId)
          return Chunks.Scripts.array[i] as TerrainChunkScript;
      }
      return null;
    }
    /// <summary>
    /// Passing null frees the chunk's slot, leaving a hole for reuse. Otherwise the chunk script is
    /// tagged with its id and placed in the last free hole, or appended when there is none.
    /// </summary>
    public void SetChunkScript(int ChunkId,TerrainChunkScript Script)
    {
      if (Script==null)
      {
        ChunkId=GetChunkScriptIndex(ChunkId);
        if (ChunkId!=-1)
          Chunks.Scripts.array[ChunkId]=null;
      }
      else
      {
        if (Chunks==null)
        {
          // The parameter shadows the field, so this.Script is the block's own script, which
          // supplies the container.
          Chunks=this.Script.GetContainer(1,true);
        }
        Script.ChunkId=ChunkId;
        for (int i=Chunks.Scripts.Count-1;i>=0;i--)
        {
          if (Chunks.Scripts.array[i]==null)
          {
            Chunks.Scripts.array[i]=Script;
            return ;
          }
        }
        Chunks.Scripts.Add(Script);
      }
    }
    /// <summary>
    /// Ensures a chunk script exists for ChunkId by taking one from the shared container the first
    /// time. Returns false when a script was just created, otherwise true, including when skipped
    /// for an invalid or closed block, in which case ChunkScript is left as passed in.
    /// </summary>
    public bool CheckChunkGameObject(int ChunkId,ref TerrainChunkScript ChunkScript,bool IsValid)
    {
      if (!IsValid || HasState(TerrainBlockStates.CLOSED))
          return true;
      bool Add=CheckGameObject();
      if (!HasScript[ChunkId])
      {
        ChunkScript=TerrainManager.Instance.Container.GetChunk(false);
        if (ChunkScript==null)
          UnityEngine.Debug.LogError("Invalid Chunk Script "+ChunkId);
        SetChunkScript(ChunkId,ChunkScript);
        // The bit must be set together with SetChunkScript so later calls find the script instead
        // of fetching another.
        HasScript[ChunkId]=true;
        Add=false;
        ChunkScript.transform.parent=Chunks.TR;
      }
      else
      {
        ChunkScript=GetChunkScript(ChunkId);
      }
      return Add;
    }
    /// <summary>
    /// Like the overload above, then moves a found or created script to the chunk's world position.
    /// </summary>
    public bool CheckChunkGameObject(int ChunkId,ref TerrainChunkScript Script)
    {
      bool Add=CheckChunkGameObject(ChunkId,ref Script,true);
      if (Script!=null)
      {
        Script.Relocate(this,TerrainChunk.GetWorldPosition(this,ChunkId),ChunkId);
      }
      return Add;
    }
    /// <summary>
    /// Runs the subclass generator and returns only valid mesh data. Temporary data is always
    /// closed here, and invalid output is closed and turned into null, so callers never receive an
    /// empty mesh.
    /// </summary>
    public IMeshData GenerateChunk(ActionThread Thread,int ChunkId)
    {
      if (HasState(TerrainBlockStates.CLOSED))
        return null;
      TempMeshData Info=null;
      IMeshData Data=null;
      Generate(Thread,ref Info,ref Data,ChunkId);
      if (Info!=null)
        Info.Close();
      if (Data!=null)
      {
        if (!Data.IsValid())
        {
          Data.Close();
          Data=null;
        }
      }
      return Data;
    }
    public virtual void Generate(ActionThread Thread,ref TempMeshData Info,ref IMeshData Data,int ChunkId)
    {
    }
    /// <summary>
    /// Releases the chunk's script to the container and, if the chunk belongs to a combined group,
    /// dissolves the whole group and re-enables the renderers of all its members.
    /// </summary>
    public virtual void DisableMesh(int ChunkId)
    {
      if (HasScript[ChunkId])
      {
        TerrainChunkScript chunk=GetChunkScript(ChunkId);
        Mesh chunkMesh=chunk.GetMesh(false);
        if (chunkMesh!=null)
        {
          chunkMesh.Clear(false);
        }
        // Slot and bit are cleared after returning the script so the two records of ownership stay
        // in step.
        TerrainManager.Instance.Container.CloseChunk(this,ChunkId,chunk);

        int ScriptIndex=GetChunkScriptIndex(ChunkId);
        if (ScriptIndex!=-1)
          Chunks.Scripts.array[ScriptIndex]=null;
        HasScript[ChunkId]=false;
      }
      if (IsCombined(ChunkId))
      {
        // The group has already been removed from Combined, so each member is also removed from
        // any other group still listing it before its renderer is shown again.
        CombinedChunks cbs=CloseCombinedChunk(ChunkId);
        TerrainChunkScript Chunk=null;
        for (int i=cbs.Chunks.Count-1;i>=0;i--)
        {
          int cId=cbs.Chunks[i];
          if (IsCombined(cId))
            RemoveCombined(cId);
          if (HasScript[cId])
          {
            Chunk=GetChunkScript(cId);
            if (Chunk!=null)
              Chunk.CRenderer.enabled=true;
          }
        }
        cbs.Chunks.Clear();
      }
    }
    /// <summary>
    /// Takes ownership of Data and closes it on every path. Empty data tears down the chunk's
    /// script, and valid data is applied to a new or existing one. Original and Combined then
    /// decide whether the chunk is hidden behind a combined mesh or its group is dissolved.
    /// </summary>
    public virtual void Build(IMeshData Data,int ChunkId,bool Original=true,bool Combined=false,bool CanDisableChilds=true)
    {
      if (HasState(TerrainBlockStates.CLOSED))
      {
        if (Data!=null)
          Data.Close();
        return ;
      }
      if (Data==null || !Data.IsValid())
      {
        if (HasScript[ChunkId])
        {
          TerrainChunkScript chunk=GetChunkScript(ChunkId);
          Mesh chunkMesh=chunk.GetMesh(false);
          if (chunkMesh!=null)
          {
            chunkMesh.Clear(false);
          }
          TerrainManager.Instance.Container.CloseChunk(this,ChunkId,chunk);


          int ScriptIndex=GetChunkScriptIndex(ChunkId);
          if (ScriptIndex!=-1)
            Chunks.Scripts.array[ScriptIndex]=null;
          HasScript[ChunkId]=false;

        }
      }
      else
      {
        TerrainChunkScript Chunk=null;
        CheckChunkGameObject(ChunkId,ref Chunk);
        Chunk.Apply(Data);
        // The renderer is only shown while the camera handler reports a camera in use.
        Chunk.CRenderer.enabled=ITerrainCameraHandler.Instance.IsUsingCamera();
        Chunk.IsDirty=true;
      }

      if (Original)
      {
        if (Combined)
        {
          // When this build is a combined mesh, the single chunk's own renderer is hidden so the
          // geometry is not drawn twice.
          if (HasScript[ChunkId])
          {
            GetChunkScript(ChunkId).CRenderer.enabled=false;
          }
        }
        else if (IsCombined(ChunkId))
        {
          CombinedChunks cbs=CloseCombinedChunk(ChunkId);
          TerrainChunkScript Chunk=null;
          for (int i=cbs.Chunks.Count-1;i>=0;i--)
          {
            int cId=cbs.Chunks[i];
            if (IsCombined(cId))
              RemoveCombined(cId);
            if (HasScript[cId])
            {
              Chunk=GetChunkScript(cId);
              if (Chunk!=null)
                Chunk.CRenderer.enabled=true;
            }
          }
          cbs.Chunks.Clear();
        }
      }
      if (Data!=null)
      {
        Data.Close();
      }
    }
    /// <summary>
    /// Scans every group; returns false when there are no groups at all.
    /// </summary>
    public bool IsCombined(int ChunkId)
    {
      if (Combined!=null)
        for (int i=Combined.Count-1;i>=0;i--)
        {
          for (int j=Combined[i].Chunks.Count-1;j>=0;j--)
          {
            if (Combined[i].Chunks[j]==ChunkId)
              return true;
          }
        }
      return false;
    }
    /// <summary>
    /// Removes only the first match and expects Combined to be non-null, which holds where it is
    /// called after IsCombined.
    /// </summary>
    public void RemoveCombined(int ChunkId)
    {
      for (int i=Combined.Count-1;i>=0;i--)
      {
        for (int j=Combined[i].Chunks.Count-1;j>=0;j--)
        {
          if (Combined[i].Chunks[j]==ChunkId)
          {
            Combined[i].Chunks.RemoveAt(j);
            return ;
          }
        }
      }
    }
    /// <summary>
    /// Closes the first group containing the chunk and removes it from Combined; returns null if
    /// none does, which callers avoid by checking IsCombined first.
    /// </summary>
    public CombinedChunks CloseCombinedChunk(int ChunkId)
    {
      CombinedChunks chunk=null;
      for (int i=0;i<(int)Combined.Count;i++)
        if (Combined[i].Chunks.Contains(ChunkId))
        {
          chunk=Combined[i];
          chunk.Script.Close(true);
          Combined.RemoveAt(i);
          return chunk;
        }
      return chunk;
    }
    /// <summary>
    /// After this the CLOSED state makes GenerateChunk and Build return early, and
    /// CheckChunkGameObject return without creating a script.
    /// </summary>
    public virtual void CloseThread()
    {
      ClearAroundBlocks();
      SetState(TerrainBlockStates.LOADED,false);
      SetState(TerrainBlockStates.CLOSED,true);
    }
    /// <summary>
    /// Returns every registered chunk script to the shared container and empties the lists.
    /// HasScript keeps its bits until the next Init clears them.
    /// </summary>
    public virtual void CloseUnity()
    {
      if (Script!=null)
      {
        Script.Close();
      }
      int i=Information.TotalChunksPerBlock-1;
      if (Chunks!=null)
      {
        i=Chunks.Scripts.Count-1;
        for (;i>=0;i--)
        {
          if (Chunks.Scripts.array[i]!=null)
          {
            TerrainManager.Instance.Container.CloseChunk(this,(Chunks.Scripts.array[i] as TerrainChunkScript).ChunkId,Chunks.Scripts.array[i] as TerrainChunkScript);
          }
        }
        Chunks.Scripts.Clear();
      }
      ProcessorUpdate=null;
      if (Combined!=null)
        Combined.Clear();
    }

    /// <summary>
    /// Only the GENERATED state is reset here.
    /// </summary>
    public override void Clear()
    {
      SetState(TerrainBlockStates.GENERATED,false);
    }
  }
}
