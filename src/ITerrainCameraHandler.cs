/*
 * Chooses the camera the terrain follows and mirrors its position into a transform container.
 * UpdateCurrentCamera settles on a forced camera or else the first enabled camera carrying a
 * TerrainObject. DoUpdate then copies that camera's position, plus an (x, z) pair, and keeps one
 * Container entry in step with it. Init must run first, as it creates Container and resets the
 * entry id.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class OnVector3Event : UnityEvent<Vector3>
{

}


public class ITerrainCameraHandler : MonoBehaviour
{
	/// <summary>
	/// Set on Awake and again in Init, so the handler initialized last is the one held here.
	/// </summary>
	public static ITerrainCameraHandler Instance;

	public TerrainEngine.TransformsContainer Container;

	[HideInInspector]
	public bool HasCamera;

	public Camera MainCamera;
	public Camera MainForcedCamera;

	[HideInInspector]
	public Vector3 MainCameraPosition;
	[HideInInspector]
	public Vector2 MainCamera2DPosition;

	[HideInInspector]
	public TerrainObject CamObject;

	/// <summary>
	/// Id of this handler's entry in Container; -1 means no entry is registered yet.
	/// </summary>
	private int CurrentUID = -1;

	public void Awake()
	{
		Instance = this;
	}

	public virtual void DoUpdate (TerrainManager Manager)
	{
		if (Application.isPlaying == true)
		{
			UpdateCurrentCamera(Manager);

			if (MainCamera != null)
			{
				MainCameraPosition = MainCamera.transform.position;
				MainCamera2DPosition.x = MainCameraPosition.x;
				MainCamera2DPosition.y = MainCameraPosition.z;
				// The entry is created on the first update that has a camera, then updated in
				// place on later updates.
				if (CurrentUID == -1)
				{
					CurrentUID = Container.AddTransform(MainCameraPosition, Quaternion.identity);
				}

				Container.UpdateTransform(CurrentUID, MainCameraPosition, Quaternion.identity);
			}
			else
			{
				// Losing the camera drops the entry, so the next camera found registers a fresh
				// one.
				Container.RemoveTransform(CurrentUID);
				CurrentUID = -1;
			}
		}
		else
		{
			// Outside play mode no camera is queried; the entry follows whatever
			// MainCameraPosition already holds.
			MainCamera2DPosition.x = MainCameraPosition.x;
			MainCamera2DPosition.y = MainCameraPosition.z;
			if (CurrentUID == -1)
			{
				CurrentUID = Container.AddTransform(MainCameraPosition, Quaternion.identity);
			}

			Container.UpdateTransform(CurrentUID, MainCameraPosition, Quaternion.identity);
		}
	}

	public virtual Camera GetMainCamera()
	{
		return MainCamera;
	}

	public virtual TerrainObject GetMainCameraTObject()
	{
		return CamObject;
	}

	public virtual bool IsUsingCamera()
	{
		return true;
	}

	public virtual void Init(TerrainManager Manager)
	{
		Container = new TerrainEngine.TransformsContainer();
		Instance = this;
		CurrentUID = -1;
	}
	
	public virtual void UpdateCurrentCamera(TerrainManager Manager)
	{
		if (MainForcedCamera == null)
		{
			// A search runs only when there is no current camera or it is disabled or inactive; a
			// working camera is kept without rescanning.
			if (MainCamera == null || MainCamera.isActiveAndEnabled == false)
			{
				MainCamera = null;
				Camera Main = null;

				Camera Cam;
				TerrainObject Ret = null;
				for (var i = 0; i < Camera.allCamerasCount; i++)
				{
					Cam = Camera.allCameras[i];
					if (Cam.enabled == true &&
						Cam.gameObject.activeInHierarchy == true)
					{
						if ((Ret = Cam.GetComponent<TerrainObject>()) != null)
						{
							Main = Cam;
							break;
						}
					}
				}

				if (Main == null)
				{
					HasCamera = false;
					CamObject = null;
					MainCamera = null;
				}
				else if (MainCamera != Main && Ret != null)
				{
					MainCamera = Main;
					CamObject = Ret;
					HasCamera = true;
				}
			}
		}
		else
		{
			// A forced camera always wins, and CamObject is looked up again on each call while it
			// is still null.
			if (MainCamera != MainForcedCamera)
			{
				MainCamera = MainForcedCamera;
				CamObject = MainForcedCamera.GetComponent<TerrainObject>();
				HasCamera = true;
			}

			if (CamObject == null)
			{
				CamObject = MainForcedCamera.GetComponent<TerrainObject>();
			}

			HasCamera = true;
		}
	}

	public class PositionMovementManager
	{
		public SList<PositionDistanceCheck> Positions;
		
		/// <summary>
		/// Searches for Index from the end. A known index returns true and stores Position only
		/// when it moved more than MaxDistance: last (0,0,0), new (0,0,2) and MaxDistance 1 give
		/// true. An unknown index is added and returns true.
		/// </summary>
		public bool HasPositionChanged(int Index, Vector3 Position, float MaxDistance)
		{
			lock (this)
			{
				for (int i = Positions.Count - 1; i >= 0; i--)
				{
					if (Positions.array[i].Index == Index)
					{
						if (Vector3.Distance(Positions.array[i].LastPosition, Position) > MaxDistance)
						{
							Positions.array[i].LastPosition = Position;
							return true;
						}
						return false;
					}
				}

				if (Positions.Count == 0)
				{
					Positions = new SList<PositionDistanceCheck>(1);
				}

				PositionDistanceCheck temp = new PositionDistanceCheck();
				temp.Index = Index;
				temp.LastPosition = Position;
				Positions.Add(temp);
			}

			return true;
		}

		public struct PositionDistanceCheck
		{
			public int Index;
			public Vector3 LastPosition;

			/// <summary>
			/// Same distance test for a single entry; because this is a struct, the new
			/// LastPosition is kept only on the copy the call is made on.
			/// </summary>
			public bool IsValid(Vector3 Position, float MaxDistance)
			{
				if (Vector3.Distance(LastPosition, Position) > MaxDistance)
				{
					LastPosition = Position;
					return true;
				}
				return false;
			}
		}
	}
}
