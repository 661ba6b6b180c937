using UnityEngine;
using TerrainEngine;
/// <summary>
/// LocalTerrainObjectServerScript : registers a local object (player) on the terrain server and keeps its position and load position up to date
/// </summary>
#if UNITY_EDITOR
[ExecuteInEditMode]
#endif
[AddComponentMenu("TerrainEngine/TerrainObject/Local Object (Player)")]
public class LocalTerrainObjectServerScript : MonoBehaviour
{
    public bool Enabled = true;
    public TerrainPlayerServer ServerObject;
    private bool IsInited = false;
    public Transform CTransform;
    public KeyCode DisableGenerationKey = KeyCode.P;
    //The position where the server should load terrain around. Equals to the CTransform current position when set to (0,0,0)
    public Vector3 FixedPositions = Vector3.zero;
    public float DistanceFromGround = 0;
    public int BlockPositionY;//block position y => height ingame in server

    void Start()
    {
        if (CTransform == null)
            Debug.LogError(name + " : No Tranform on 'CTransform' variable. No object to load terrain around. Please link and object (player)");
        Reset();
    }
    /// <summary>
    /// Reset this instance.
    /// </summary>
    public void Reset()
    {
        IsInited = false;
    }
    /// <summary>
    /// Updates the position.
    /// </summary>
    public void UpdatePosition()
    {
        if (TerrainManager.Instance == null || TerrainManager.Instance.State < TerrainManager.LoadingStates.STARTED)
            return;
        if (TerrainManager.Instance.Server == null)
        {
            Debug.LogError("No server found. Remove this script if you're not using an TerrainEngine Server.");
            enabled = false;
            return;
        }

        if (!IsInited)
        {
            IsInited = true;
            if (CTransform == null)
                CTransform = transform;
            ServerObject = new TerrainPlayerServer();
            TerrainManager.Instance.Server.AddObject(ServerObject);
            ServerObject.SetHandler(new LocalTerrainObjectHandlers());
        }

        if (Input.GetKeyDown(DisableGenerationKey))
        {
            Enabled = !Enabled;
        }

        if (IsInited && UpdateTime < ThreadManager.UnityTime && Enabled)
        {
            UpdateTime = ThreadManager.UnityTime + 1;
            ServerObject.SetPosition(CTransform.position.x, CTransform.position.y, CTransform.position.z);
            ServerObject.SetLoadPosition((FixedPositions.x == 0 ? CTransform.position.x : FixedPositions.x), (FixedPositions.y == 0 ? CTransform.position.y : FixedPositions.y), (FixedPositions.z == 0 ? CTransform.position.z : FixedPositions.z));
        }
    }
    private float UpdateTime = 0;
    /// <summary>
    /// Update this instance.
    /// </summary>
    public void Update()
    {
        if (Application.isPlaying)
        {
            UpdatePosition();
        }
        else
        {
            TerrainManager Manager = FindObjectOfType<TerrainManager>();
            if (Manager != null)
            {
                if (Manager.Informations == null)
                    Manager.Informations = new TerrainInformation();
                Manager.Informations.Init();

                BlockPositionY = (int)(FixedPositions.y / Manager.Informations.BlockSizeY);
                DistanceFromGround = Manager.Informations.WorldGroundLevel - BlockPositionY * Manager.Informations.BlockSizeY;
            }
        }
    }
    /// <summary>
    /// Raises the disable event.
    /// </summary>
    void OnDisable()
    {
        if (ServerObject == null)
            return;
        if (TerrainManager.Instance == null || TerrainManager.Instance.Server == null)
            return;
        ServerObject.RemoveFromWorld();
        ServerObject = null;
        IsInited = false;
    }
}
