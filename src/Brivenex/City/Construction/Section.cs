/*
 * Tracks a construction site and its queue of build work, and draws each stage in the scene while
 * it is built. Each Section is one serializable work step. It carries a payload (mesh data, design
 * item, roof, or road or sidewalk frame), a target point and the positions where builders stand,
 * and it counts builders as they arrive. SiteData owns the ordered list of sections, the records
 * of everything built so far, and its Site MonoBehaviour, which creates the meshes, items,
 * staircases, roofs and dust particles under one GameObject. OnDeserialized replays those records
 * to rebuild the scene after loading. CompleteSection counts finished steps and, at the total,
 * hands the records to StructureControl and tears the site down.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Brivenex;
using Brivenex.Items;
using Brivenex.Items.Staircase;
using Brivenex.Mesh;
using Brivenex.City;
using Brivenex.City.Construction;
using Brivenex.City.Construction.Structure;
using Brivenex.City.Infrastructure.Road;
using Brivenex.City.Infrastructure.Sidewalk;

namespace Brivenex.City.Construction
{
    /// <summary>
    /// One unit of construction work. The Initialize overload that is called fixes SectionType and
    /// the payload and resets the progress flags. BuildPositions lists where builders must stand;
    /// ReadyCount counts builders at those positions, and ActiveCount counts builders assigned
    /// through AddBuilder.
    /// </summary>
    [System.Serializable]
	public class Section
	{
		[SerializeField]
		public int Key;
		[SerializeField]
		public SectionType SectionType;
		[SerializeField]
		public SectionAction SectionAction;
        [SerializeField]
        public SerializableVector3 Target;
		[SerializeField]
		public SerializableVector3[] BuildPositions;
		[SerializeField]
		public int ActiveCount;
		[SerializeField]
		public int ReadyCount;
		[SerializeField]
		public bool InProgress;
		[SerializeField]
		public bool Completed;
		
		[SerializeField]
		public Brivenex.Items.Data MaterialData;
		[SerializeField]
		public Brivenex.Mesh.Data Data;
		[SerializeField]
		public Brivenex.City.Infrastructure.Road.FrameData RoadFrameData;
		[SerializeField]
		public Brivenex.City.Infrastructure.Sidewalk.FrameData SidewalkFrameData;
		[SerializeField]
		public DesignData Item;
		[SerializeField]
		public Roof Roof;
		/// <summary>
		/// Framing overload: SetBuilderData(center) adds center to the mesh data's own center, so
		/// data given relative to a structure origin is placed in world space.
		/// </summary>
		public void Initialize( int key,  SectionAction action,  Brivenex.Mesh.Data data,  Vector3 center )
		{
			Key = key;
			SectionType = SectionType.MESH;
			SectionAction = action;
			Data = data;
			InProgress = false;
			Completed = false;
			SetBuilderData( center );
		}
		/// <summary>
		/// The material data stored here is what GetPath reads, and no other overload sets it.
		/// </summary>
		public void Initialize( int key , SectionAction action , Brivenex.Mesh.Data data , Brivenex.Items.Data materialData )
		{
			Key = key;
			SectionType = SectionType.MESH;
			SectionAction = action;
			Data = data;
			MaterialData = materialData;
			InProgress = false;
			Completed = false;
			SetBuilderData();
		}
		public void Initialize(int key, SectionAction action, DesignData item)
		{
			Key = key;
			SectionType = SectionType.ITEM;
			SectionAction = action;
			Item = item;
			InProgress = false;
			Completed = false;
			SetBuilderData();
		}
		public void Initialize( int key , SectionAction action , Brivenex.City.Infrastructure.Road.FrameData frameData )
		{
			Key = key;
			SectionType = SectionType.ROAD_FRAME;
			SectionAction = action;
			RoadFrameData = frameData;
			InProgress = false;
			Completed = false;
			SetBuilderData();
		}
		public void Initialize( int key , SectionAction action , Brivenex.City.Infrastructure.Sidewalk.FrameData frameData )
		{
			Key = key;
			SectionType = SectionType.SIDEWALK_FRAME;
			SectionAction = action;
			SidewalkFrameData = frameData;
			InProgress = false;
			Completed = false;
			SetBuilderData();
		}
		/// <summary>
		/// Unlike the other overloads this one does not call SetBuilderData, so BuildPositions
		/// keeps whatever value it already had.
		/// </summary>
		public void Initialize(int key, SectionAction action, Roof roof)
		{
			Key = key;
			SectionType = SectionType.ITEM;
			SectionAction = action;
			Roof = roof;
			InProgress = false;
			Completed = false;
		}
		
		/// <summary>
		/// True while fewer builders are ready than there are build positions. With no positions at
		/// all it returns false, so such a section never takes a builder.
		/// </summary>
		public bool IsAvailable()
		{
			if( BuildPositions != null )
			{
				return ReadyCount < BuildPositions.Length;
			}

			return false;
		}

		/// <summary>
		/// Works out Target and BuildPositions from the payload for non-framing actions. Actions
		/// that break out without code leave both unchanged. ITEM and STAIRCASE need Item set, and
		/// WALL_PAINT and FLOOR_PAINT need Data set.
		/// </summary>
		public void SetBuilderData()
		{
			switch( SectionAction )
			{
				case SectionAction.FOUNDATION:break;
				case SectionAction.SOLE_PLATE:break;
				case SectionAction.TOP_PLATE:break;
				case SectionAction.CORNER_STUD:break;
				case SectionAction.STUD:break;
				case SectionAction.KING_STUD:break;
				case SectionAction.TRIMMER:break;
				case SectionAction.HEADER:break;
				case SectionAction.CRIPPLE_STUD:break;
				case SectionAction.SILL:break;
				case SectionAction.ITEM:
					Target = Item.Position;
					// The builder stands one unit above the item and is pushed 0.5 along the
					// direction derived from the item's Y rotation.
					SetBuilderPosition( (Vector3)Target + Vector3.up , Brivenexf.GetUnitDirection( Item.Rotation.y ) , 0.5f );
					break;
				case SectionAction.WALL_COVER:break;
				case SectionAction.FLOOR_COVER:break;
				case SectionAction.WALL_PAINT:
					Target = Data.GetCenter();
					SetBuilderPosition( Target , Data.UnitDirection , 0.5f );
					break;
				case SectionAction.FLOOR_PAINT:
					Target = Data.GetCenter();
					// Floor paint aims two units above the mesh center before the builder offset
					// is applied.
					Target = new Vector3( Target.x , Target.y + 2 , Target.z );
					SetBuilderPosition( Target , Data.UnitDirection , 0.5f );
					break;
				case SectionAction.ROOF:break;
				case SectionAction.STAIRCASE:
					Target = Item.Position;
					SetBuilderPosition( (Vector3)Target + Vector3.up , Brivenexf.GetUnitDirection( Item.Rotation.y ) , 0.5f );
					break;
				case SectionAction.ROAD:
					// Without a frame, Target keeps its previous value, so the build position is
					// based on whatever Target already held.
					if( RoadFrameData != null && RoadFrameData.Frame != null )
                    {
						Target = RoadFrameData.Frame.transform.position;
					}
					BuildPositions = new SerializableVector3[]{ Target + Vector3.up * 0.25f };
					break;
				case SectionAction.INTERSECTION:
					if (RoadFrameData != null && RoadFrameData.Frame != null)
					{
						Target = RoadFrameData.Frame.transform.position;
					}
					// Intersections take two builders at diagonally opposite corners. For Target
					// (10,0,4) the positions are (7.5,0.25,1.5) and (12.5,0.25,6.5).
					BuildPositions = new SerializableVector3[2];
					BuildPositions[0] = new SerializableVector3(Target.x - 2.5f, Target.y + 0.25f, Target.z - 2.5f);
					BuildPositions[1] = new SerializableVector3(Target.x + 2.5f, Target.y + 0.25f, Target.z + 2.5f);
					break;
				case SectionAction.SIDEWALK:
					if ( SidewalkFrameData != null && SidewalkFrameData.Frame != null )
					{
						Target = SidewalkFrameData.Frame.transform.position;
					}
					BuildPositions = new SerializableVector3[]{ Target + Vector3.up * 0.25f };
					break;
				default:break;
			}
		}
		/// <summary>
		/// Same idea for the framing and cover actions, with center added to the mesh data's
		/// center. Each framing case stands the builder 0.5 out along the mesh's UnitDirection.
		/// FLOOR_COVER instead lifts the builder 0.25 straight up.
		/// </summary>
		public void SetBuilderData( Vector3 center )
		{
			switch( SectionAction )
			{
				case SectionAction.SOLE_PLATE:
					Target = Data.GetCenter() + center;
					SetBuilderPosition( Target , Data.UnitDirection , 0.5f );
					break;
				case SectionAction.TOP_PLATE:
					Target = Data.GetCenter() + center;
					SetBuilderPosition( Target , Data.UnitDirection , 0.5f );
					break;
				case SectionAction.CORNER_STUD:
					Target = Data.GetCenter() + center;
					SetBuilderPosition( Target , Data.UnitDirection , 0.5f );
					break;
				case SectionAction.STUD:
					Target = Data.GetCenter() + center;
					SetBuilderPosition( Target , Data.UnitDirection , 0.5f );
					break;
				case SectionAction.KING_STUD:
					Target = Data.GetCenter() + center;
					SetBuilderPosition( Target , Data.UnitDirection , 0.5f );
					break;
				case SectionAction.TRIMMER:
					Target = Data.GetCenter() + center;
					SetBuilderPosition( Target , Data.UnitDirection , 0.5f );
					break;
				case SectionAction.HEADER:
					Target = Data.GetCenter() + center;
					SetBuilderPosition( Target , Data.UnitDirection , 0.5f );
					break;
				case SectionAction.CRIPPLE_STUD:
					Target = Data.GetCenter() + center;
					SetBuilderPosition( Target , Data.UnitDirection , 0.5f );
					break;
				case SectionAction.SILL:
					Target = Data.GetCenter() + center;
					SetBuilderPosition( Target , Data.UnitDirection , 0.5f );
					break;
				case SectionAction.WALL_COVER:
					Target = Data.GetCenter() + center;
					SetBuilderPosition( Target , Data.UnitDirection , 0.5f );
					break;
				case SectionAction.FLOOR_COVER:
					Target = Data.GetCenter() + center;
					SetBuilderPosition( Target , (int)Brivenex.Compass.Top , 0.25f );
					break;
				default:break;
			}
		}
		/// <summary>
		/// Sets one build position at distance from point toward a Compass direction. Diagonals are
		/// normalized so every horizontal offset has the same length: NorthEast with 0.5 gives
		/// about (0.354,0,0.354). An unknown direction uses point itself.
		/// </summary>
		public void SetBuilderPosition( Vector3 point , int direction , float distance = 0.5f )
		{
			switch( direction )
			{
				case (int)Compass.NorthWest:
					BuildPositions = new SerializableVector3[]{ point + ( new Vector3( -1 , 0 , 1 ).normalized * distance ) };
					break;
				case (int)Compass.North:
					BuildPositions = new SerializableVector3[]{ point + ( new Vector3( 0 , 0 , 1 ) * distance ) };
					break;
				case (int)Compass.NorthEast:
					BuildPositions = new SerializableVector3[]{ point + ( new Vector3( 1 , 0 , 1 ).normalized * distance ) };
					break;
				case (int)Compass.East:
					BuildPositions = new SerializableVector3[]{ point + ( new Vector3( 1 , 0 , 0 ) * distance ) };
					break;
				case (int)Compass.SouthEast:
					BuildPositions = new SerializableVector3[]{ point + ( new Vector3( 1 , 0 , -1 ).normalized * distance ) };
					break;
				case (int)Compass.South:
					BuildPositions = new SerializableVector3[]{ point + ( new Vector3( 0 , 0 , -1 ) * distance ) };
					break;
				case (int)Compass.SouthWest:
					BuildPositions = new SerializableVector3[]{ point + ( new Vector3( -1 , 0 , -1 ).normalized * distance ) };
					break;
				case (int)Compass.West:
					BuildPositions = new SerializableVector3[]{ point + ( new Vector3( -1 , 0 , 0 ) * distance ) };
					break;
				case (int)Compass.Top:
					BuildPositions = new SerializableVector3[]{ point + ( new Vector3( 0 , 1 , 0 ) * distance ) };
					break;
				default:
					BuildPositions = new SerializableVector3[]{ point };
					break;
			}

			// Each branch creates exactly one position, so this always snaps that position up onto
			// any surface found beneath it.
			if( BuildPositions.Length > 0 )
			{
				SetHeight( BuildPositions[0] );
			}
		}
		/// <summary>
		/// Overwrites the Y of every build position, so BuildPositions must not be null.
		/// </summary>
		public void SetPositionHeight( float height )
		{
			for( int i = 0; i < BuildPositions.Length; i++ )
			{
				BuildPositions[i].y = height;
			}
		}
		public Brivenex.City.Infrastructure.Road.FrameData GetRoadFrame()
        {
			return RoadFrameData;
        }
		public Brivenex.City.Infrastructure.Sidewalk.FrameData GetSidewalkFrame()
        {
			return SidewalkFrameData;
		}
		/// <summary>
		/// True only for road, intersection and sidewalk sections whose frame data is present. It
		/// does not check Frame, unlike the three getters below.
		/// </summary>
		public bool HasTarget()
        {
			if(SectionAction == SectionAction.ROAD && RoadFrameData != null)
            {
				return true;
            }
			if (SectionAction == SectionAction.INTERSECTION && RoadFrameData != null)
			{
				return true;
			}
			if (SectionAction == SectionAction.SIDEWALK && SidewalkFrameData != null )
			{
				return true;
			}

			return false;
        }
		/// <summary>
		/// The three getters below share the same checks and fall back to null, Vector3.zero and
		/// Quaternion.identity when the action or frame does not match.
		/// </summary>
		public GameObject GetSpawnObject()
        {
			if(SectionAction == SectionAction.ROAD && RoadFrameData != null && RoadFrameData.Frame != null )
            {
				return RoadFrameData.Frame.Body;
			}
			if(SectionAction == SectionAction.INTERSECTION && RoadFrameData != null && RoadFrameData.Frame != null )
            {
				return RoadFrameData.Frame.Body;
			}
			if ( SectionAction == SectionAction.SIDEWALK && SidewalkFrameData != null && SidewalkFrameData.Frame != null )
			{
				return SidewalkFrameData.Frame.Body;
			}
			return null;
        }
		public Vector3 GetBuildPosition()
        {
			if( SectionAction == SectionAction.ROAD && RoadFrameData != null && RoadFrameData.Frame != null ) 
            {
				return RoadFrameData.Frame.transform.position;
			}
			if( SectionAction == SectionAction.INTERSECTION && RoadFrameData != null && RoadFrameData.Frame != null ) 
            {
				return RoadFrameData.Frame.transform.position;
			}
			if( SectionAction == SectionAction.SIDEWALK && SidewalkFrameData != null && SidewalkFrameData.Frame != null )
			{
				return SidewalkFrameData.Frame.transform.position;
			}

			return Vector3.zero;
		}
		public Quaternion GetBuildRotation()
        {
			if(SectionAction == SectionAction.ROAD && RoadFrameData != null && RoadFrameData.Frame != null)
            {
				return RoadFrameData.Frame.transform.rotation;
			}
			if(SectionAction == SectionAction.INTERSECTION && RoadFrameData != null && RoadFrameData.Frame != null)
            {
				return RoadFrameData.Frame.transform.rotation;
			}
			if ( SectionAction == SectionAction.SIDEWALK && SidewalkFrameData != null && SidewalkFrameData.Frame != null )
			{
				return SidewalkFrameData.Frame.transform.rotation;
			}
			return Quaternion.identity;
		}
		public Brivenex.Mesh.Data GetMeshData()
        {
			return Data;
		}
		public DesignData GetDesignData()
        {
			return Item;
		}
		public Roof GetRoofData()
        {
			return Roof;
		}
		/// <summary>
		/// Only meaningful after the overload that takes material data, since MaterialData is not
		/// set anywhere else.
		/// </summary>
		public string GetPath()
        {
			return MaterialData.Path;
        }
		public void AddBuilder()
		{
			ActiveCount++;
		}
		/// <summary>
		/// Registers one more ready builder and reports true once every build position is filled.
		/// An intersection with two positions returns false on the first call and true on the
		/// second, which also sets InProgress and makes IsAvailable false.
		/// </summary>
		public bool BeginConstruction()
		{
			ReadyCount++;
			if( ReadyCount >= BuildPositions.Length )
			{
				InProgress = true;
				return true;
			}
			return false;
		}
		public void Complete()
		{
			Completed = true;
		}
		
		/// <summary>
		/// Uses the top of the renderer's world bounds (center.y + extents.y) as a reference
		/// height. If bounds have center 3 and extent 1, the top is 4, so Type 0 gives 2.5, Type 1
		/// gives 4 and Type 2 gives 4.5. Requires a Renderer on t_object.
		/// </summary>
		float GetLevelBuildHeight( int Type , GameObject t_object )
		{
			float point = 0;

			Renderer tmp_Renderer = t_object.GetComponent( typeof( Renderer ) ) as Renderer;
			point = tmp_Renderer.bounds.center.y + tmp_Renderer.bounds.extents.y;
			switch( Type )
			{
				case 0:return point - 1.5f;
				case 1:return point;
				case 2:return point + 0.50f;
				default:return point;
			}
		}
		/// <summary>
		/// Casts down from four units above point for up to ten units, which covers point.y+4 to
		/// point.y-6, on layer mask 256. Positions are only ever raised to a surface found above
		/// point, never lowered.
		/// </summary>
		public void SetHeight( Vector3 point )
		{
			RaycastHit hit;
			if( Physics.Raycast( point + Vector3.up * 4 , Vector3.down , out hit , 10 , 256 ) )
			{
				if( point.y < hit.point.y )
				{
					SetPositionHeight( hit.point.y );
				}
			}
		}
	}

	/// <summary>
	/// Pairs a piece of mesh data with the path passed to Mesh.Initialize, so SiteData can redraw
	/// it after loading and hand it on when the structure completes.
	/// </summary>
	[System.Serializable]
	public class MeshData
	{
		[SerializeField]
		public Brivenex.Mesh.Data Data;
		[SerializeField]
		public string Path;
        public MeshData()
        {

        }
		public MeshData(Brivenex.Mesh.Data data, string path)
        {
			Data = data;
			Path = path;
        }
    }
	/// <summary>
	/// Scene side of a construction site: every mesh, item, staircase and roof it creates is
	/// parented to this object, so Remove destroys them all together.
	/// </summary>
	public class Site : MonoBehaviour
	{
        [SerializeField]
        public Brivenex.Mesh.Mesh Mesh;

		[DoNotSerialize]
		public ParticleSystem ParticleSystem;

		[SerializeField]
		public List<Brivenex.Mesh.Mesh> StructureMesh = new List<Brivenex.Mesh.Mesh>();

		public void Initialize( SiteData siteData )
        {
			CreateMesh();
			CreateParticle ( siteData.Structure.UnitRotation , siteData.Structure.Levels.Count , siteData.Structure.Width , siteData.Structure.Depth );
		}
		/// <summary>
		/// Reuses an assigned or existing Mesh component before adding a new one. Initialize runs
		/// on every call, even when the component already existed.
		/// </summary>
		public void CreateMesh()
		{
			if( Mesh == null )
			{
				Mesh = GetComponent( typeof( Brivenex.Mesh.Mesh ) ) as Brivenex.Mesh.Mesh;
				if( Mesh == null )
				{
					Mesh = gameObject.AddComponent( typeof( Brivenex.Mesh.Mesh ) ) as Brivenex.Mesh.Mesh;
				}
			}
			Mesh.Initialize( "Construction/FrameMaterial" , true , true );
		}

		/// <summary>
		/// Runs at most once per site because an existing ParticleSystem returns early.
		/// unitRotation 0 to 2 pick a side, and every other value uses the last branch. The emitter
		/// sits levels*1.5 high at the middle of one side. For unitRotation 1, levels 2 and width
		/// 6, it goes to (3,3,0) with a box of (12,6,depth*2).
		/// </summary>
		public void CreateParticle( int unitRotation , int levels , float width , float depth )
		{
			if( ParticleSystem != null )
			{
				return;
			}

			ParticleSystem = Instantiate( Resources.Load( "Construction/Particles/ConstructionParticle_DustEffect" , typeof( ParticleSystem ) ) as ParticleSystem );
			ParticleSystem.transform.parent = transform;

			if( ParticleSystem != null )
			{
				if( unitRotation == 0 )
				{
					ParticleSystem.transform.localPosition = new Vector3( 0.0f , levels * 1.5f , depth / 2 );
				}
				else if( unitRotation == 1 )
				{
					ParticleSystem.transform.localPosition = new Vector3( width / 2 , levels * 1.5f , 0.0f );
				}
				else if( unitRotation == 2 )
				{
					ParticleSystem.transform.localPosition = new Vector3( 0.0f , levels * 1.5f , -( depth / 2 ) );
				}
				else
				{
					ParticleSystem.transform.localPosition = new Vector3( -( width / 2 ) , levels * 1.5f , 0.0f );
				}

				ParticleSystem.ShapeModule particleShape = ParticleSystem.shape;
				particleShape.box = new Vector3( width * 2 , levels * 3 , depth * 2 );
				
				// Clearing before Play restarts the effect from an empty state.
				ParticleSystem.Clear();
				ParticleSystem.Play();
			}
		}
		/// <summary>
		/// Each call creates a separate StructureMesh child at the site origin, so mesh data is
		/// drawn in the site's local space.
		/// </summary>
		public void AddMesh( Brivenex.Mesh.Data data , string path )
		{
			if( data == null )
			{
				return;
			}

			Brivenex.Mesh.Mesh t_Mesh = Instantiate( Resources.Load( "Construction/StructureMesh" , typeof( Brivenex.Mesh.Mesh ) ) ) as Brivenex.Mesh.Mesh;
			t_Mesh.transform.parent = transform;
			t_Mesh.transform.localPosition = Vector3.zero;
			t_Mesh.transform.localRotation = Quaternion.identity;

			t_Mesh.AddData( data );
			t_Mesh.Initialize( path , true , true );

			t_Mesh.DrawMesh();
		}
		/// <summary>
		/// Position, rotation and scale are set in world space before parenting, and Unity's parent
		/// setter keeps that world pose.
		/// </summary>
		public void AddItem( DesignData data)
		{
			if( data == null )
			{
				return;
			}

			GameObject t_gameObject = Instantiate( Resources.Load( data.Path , typeof( GameObject ) ) ) as GameObject;
			Brivenexf.SetLayers( Layer.CONSTRUCT , t_gameObject.transform );

			t_gameObject.transform.position = data.Position;
			t_gameObject.transform.eulerAngles = data.Rotation;
			t_gameObject.transform.localScale = data.Scale;

			t_gameObject.transform.parent = transform;
		}
		/// <summary>
		/// Builds a staircase from its saved settings: it creates ActiveCount sections and marks
		/// each one complete. Non-diagonal stairs are merged into one mesh, while diagonal ones
		/// only get the material. A Design component is then attached and recorded in
		/// data.DesignItem. Finally the Staircase's Mesh and the Staircase component itself are
		/// destroyed, which Unity defers to the end of the frame.
		/// </summary>
		public void AddStaircase( DesignData data )
		{
			if( data == null )
			{
				return;
			}

			GameObject t_Object = new GameObject( data.Name );
			
			t_Object.transform.position = data.Position;
			t_Object.transform.eulerAngles = data.Rotation;
			t_Object.transform.localScale = data.Scale;

			t_Object.transform.parent = transform;

			Staircase t_staircase = t_Object.AddComponent( typeof( Staircase ) ) as Staircase;
			t_staircase.Initialize();

			int t_ActiveCount = data.Staircase_ActiveCount;
			t_staircase.ActiveCount = t_ActiveCount;
			t_staircase.DiagonalState = data.Staircase_DiagonalState;
			t_staircase.LeftState =	data.Staircase_LeftState;
			t_staircase.RightState = data.Staircase_RightState;

			for( int i = 0; i < t_ActiveCount; i++ )
			{
				t_staircase.Create( data.Path , data.Name );
				t_staircase.Sections[i].Complete();
			}

			if( t_staircase.DiagonalState == false )
			{
				t_staircase.SetStairMesh( t_staircase.Mesh , t_staircase.Material );
				t_staircase.Mesh.Clear();
				for( int i = 0; i < t_ActiveCount; i++ )
				{
					t_staircase.Mesh.CalculateMesh( t_staircase.Sections[i].transform , t_staircase.Sections[i].transform.localPosition );
				}
				t_staircase.Mesh.UpdateMesh();
			}
			else
			{
				t_staircase.Mesh.SetMaterial(t_staircase.Material);
            }
			
			Brivenexf.SetLayers( Layer.CONSTRUCT , t_Object.transform );
			Brivenex.Items.Design t_design = t_Object.AddComponent( typeof( Brivenex.Items.Design ) ) as Brivenex.Items.Design;
			t_design.Initialize( data );

			data.DesignItem = t_design.gameObject;

			Destroy( t_staircase.Mesh );
			Destroy( t_staircase );
		}
		public void AddRoof( Roof roof )
		{
			if( roof == null )
			{
				return;
			}

			GameObject gameObject = Instantiate( Resources.Load( "Construction/MeshObject" , typeof( GameObject ) ) ) as GameObject;
			gameObject.transform.parent = this.transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;

			UnityEngine.Mesh mesh;

			// Reading MeshFilter.mesh gives this object its own mesh instance, so Roof.Build does
			// not change a mesh shared with the prefab. The renderer may be null if the prefab has
			// none.
			MeshFilter meshFilter = gameObject.GetComponent( typeof( MeshFilter ) ) as MeshFilter;

			if( meshFilter != null )
			{
				mesh = meshFilter.mesh;
			}
			else
			{
				meshFilter = gameObject.AddComponent( typeof( MeshFilter ) ) as MeshFilter;
				mesh = meshFilter.mesh;
			}

			Renderer renderer = gameObject.GetComponent( typeof( Renderer ) ) as Renderer;

			roof.Build( mesh , renderer );
		}
		public void Remove()
		{
			Destroy( gameObject );
		}
	}

    /// <summary>
    /// Serializable record of one construction site. Sections is the remaining work queue. Data,
    /// MeshData, Items and RoofMesh record what has been built, and the Site reference is recreated
    /// from them.
    /// </summary>
    [System.Serializable]
    public class SiteData
    {
		[SerializeField]
		public int Key;
        [SerializeField]
        public Vector3 Position;
        [SerializeField]
        public Quaternion Rotation;

        [SerializeField]
        public int SectionIndex;
        [SerializeField]
        public int SectionCount;
        [SerializeField]
        public int SectionsCompleted;

        [SerializeField]
        public List<Section> Sections = new List<Section>();
		
		[SerializeField]
		public Brivenex.City.Construction.Structure.Structure Structure;

		[SerializeField]
		public Brivenex.City.Design.Barrier.BarrierData BarrierData;

		[DoNotSerialize]
		public Site Site;
		
        [SerializeField]
        public Brivenex.Mesh.Data Data;

        [SerializeField]
        public List<MeshData> MeshData = new List<MeshData>();
        [SerializeField]
        public List<Roof> RoofMesh = new List<Roof>();
        [SerializeField]
        public List<DesignData> Items = new List<DesignData>();

        [SerializeField]
        public Vector3 InitialPoint;
        [SerializeField]
        public Vector3[] Path;


		public SiteData()
        {

		}
        /// <summary>
        /// Key, Position, Rotation and Structure must be assigned before CreateSite, because the
        /// site's name, pose, mesh and particles read them. BarrierData.Barrier must exist so it
        /// can be parented under the new site. The plan built by Utility then fills Sections and
        /// registers the site.
        /// </summary>
        public SiteData( int key , Structure.Structure structure , Brivenex.City.Design.Barrier.BarrierData barrierData , Vector3 position , Quaternion rotation , Vector3[] path , float baseHeight )
        {
			Key = key;
			Structure = structure;
			Position = position;
			Rotation = rotation;
			Path = path;

			if( Data == null )
			{
				Data = new Brivenex.Mesh.Data();
			}

			CreateSite();
			BarrierData = barrierData;
			BarrierData.Barrier.transform.parent = Site.transform;

			Utility utility = new Utility();
			utility.create_ConstructionPlan( Key , Structure , baseHeight );
			get_ConstructionPlan( utility );
        }
		/// <summary>
		/// Takes the front section and removes it from the queue. The list must not be empty, or
		/// the indexer throws.
		/// </summary>
		public Section get_Section()
		{
			SectionIndex++;
			Section section = Sections[0];
			Sections.RemoveAt( 0 );
			return section;
		}
		/// <summary>
		/// Appends the section at the end of the queue unless that same instance is already queued.
		/// Section does not override Equals, so this compares references.
		/// </summary>
		public void set_Section( Section section )
		{
			if( Sections.Contains( section ) == false )
			{
				Sections.Add( section );
			}
		}
		public void set_Sections( Section[] sections )
		{
			for( int i = 0; i < sections.Length; i++ )
			{
				if( Sections.Contains( sections[i] ) == false )
				{
					Sections.Add( sections[i] );
				}
			}
		}
		/// <summary>
		/// Rebuilds the scene from saved records. It calls the Site methods directly rather than
		/// the SiteData Add methods, which would append every record a second time.
		/// </summary>
		public void OnDeserialized()
		{
			CreateSite();

			if( Site != null )
			{
				Site.Mesh.AddData( Data );
				Site.Mesh.UpdateRequired = true;

				BarrierData.CreateBarrier( Site.transform );
				BarrierData.Spawn( false );

				for( int i = 0; i < MeshData.Count; i++ )
				{
					Site.AddMesh( MeshData[i].Data , MeshData[i].Path );
				}
				for( int i = 0; i < Items.Count; i++ )
				{
					// Staircases are stored in Items alongside plain items and are told apart only
					// by ItemType.STAIRS.
					if( Items[i].ItemType == ItemType.STAIRS )
					{
						Site.AddStaircase( Items[i] );
						continue;
					}

					Site.AddItem( Items[i] );
				}
				for( int i = 0; i < RoofMesh.Count; i++ )
				{
					Site.AddRoof( RoofMesh[i] );
				}
			}
		}
		public void CreateSite()
		{
			// Equals(null) also catches a Site whose GameObject Unity has destroyed, which a plain
			// null check on the field would miss.
			if( Site == null || Site.Equals( null ) )
			{
				// Key 12 names the object "ConstructionSite-(12)". It is parented to the shared
				// site container after its world pose is set.
				GameObject gameObject = new GameObject( "ConstructionSite-(" + Key + ")" );
				gameObject.transform.position = Position;
				gameObject.transform.rotation = Rotation;
				gameObject.transform.parent = CityControl.Instance.Construction.ConstructionSiteContainer;

				Site = gameObject.AddComponent<Site>();
				Site.Initialize( this );
			}
		}
		/// <summary>
		/// SectionCount is the total queue length after appending, including any sections already
		/// present. Construct_Structure runs only after the counters are reset.
		/// </summary>
		public void get_ConstructionPlan( Utility utility )
		{
			Sections.AddRange( utility.Sections );
			SectionCount = Sections.Count;
			SectionsCompleted = 0;

			CityControl.Instance.Construction.Construct_Structure( this );
			
			if( Brivenex.City.Design.Design.Instance != null )
			{
				Brivenex.City.Design.Design.Instance.Remove();
			}
		}
		/// <summary>
		/// Merges into the single combined mesh kept in Data, which OnDeserialized restores, rather
		/// than into the separate MeshData records.
		/// </summary>
		public void AddMeshData( Brivenex.Mesh.Data data )
		{
			Data.Add( data );
			Site.Mesh.AddData( data );
			Site.Mesh.UpdateRequired = true;
		}
		/// <summary>
		/// Each Add method below draws first and then records the input, so OnDeserialized can
		/// replay the same content. Null input is ignored and not recorded.
		/// </summary>
		public void AddMesh( Brivenex.Mesh.Data data , string path )
		{
			if( data == null )
			{
				return;
			}
			Site.AddMesh( data , path );
			MeshData.Add( new MeshData( data , path ) );
		}
		public void AddItem( DesignData data )
		{
			if( data == null )
			{
				return;
			}
			Site.AddItem( data );
			Items.Add( data );
		}
		public void AddStaircase( DesignData data )
		{
			if( data == null )
			{
				return;
			}
			Site.AddStaircase( data );
			Items.Add( data );
		}
		public void AddRoof( Roof roof )
		{
			if( roof == null )
			{
				return;
			}
			Site.AddRoof( roof );
			RoofMesh.Add( roof );
		}
		/// <summary>
		/// With SectionCount 3, the third call completes the structure.
		/// </summary>
		public void CompleteSection()
        {
			SectionsCompleted++;

			if( SectionCount <= SectionsCompleted )
            {
				CompleteStructure();
            }
		}
		/// <summary>
		/// Unregisters the site and creates the permanent structure from the MeshData pieces, items
		/// and roofs. The combined Data is not passed on. It then clears the site mesh, removes the
		/// barrier and destroys the site object.
		/// </summary>
		public void CompleteStructure()
        {
			CityControl.Instance.Construction.Remove( this );

			List<Brivenex.Mesh.Data> data = new List<Brivenex.Mesh.Data>();
			for( int i = 0; i < MeshData.Count; i++ )
            {
				data.Add( MeshData[i].Data );
            }

			CityControl.Instance.StructureControl.Create(this.Structure , this.Path , this.Position , data.ToArray() , this.Items.ToArray() , this.RoofMesh.ToArray() );

			Site.Mesh.Clear();
			BarrierData.Remove( true );

			if( Site != null )
            {
				Site.Remove();
            }
		}
	}
}
