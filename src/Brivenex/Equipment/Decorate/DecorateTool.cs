using Brivenex.City;
using Brivenex.City.Traffic;
using Brivenex.Items;
using Brivenex.TerrainEngineExpanded;
using Brivenex.UserInterface.ItemMenu;
using TerrainEngine;
using UnityEngine;

namespace Brivenex.Equipment.Decorate
{
    /// <summary>
    /// The decorate tool. An item picked in the item menu becomes a preview that stands on the
    /// ground Distance ahead along the aim, turned and scaled by Rotate and Scale. Its validity
    /// comes from the preview's Decorate, TrafficItem or CrosswalkItem. Place puts the item down:
    /// nature through the terrain's hand-placed objects, a traffic director on the socket it
    /// touches, a crosswalk on the road piece under it, anything else under the placed items. The
    /// wallet pays the item's value, the jobs count it and ItemControl records it.
    /// </summary>
    public class DecorateTool : Equipment
    {
        [SerializeField]
        public float Distance = 3.0f;
        [SerializeField]
        public float MinScale = 0.5f;
        [SerializeField]
        public float MaxScale = 2.0f;

        /// <summary>
        /// Terrain 8, roads and sidewalks 17 to 20: what the preview stands on.
        /// </summary>
        [SerializeField]
        public int GroundMask = (1 << 8) | (1 << 17) | (1 << 18) | (1 << 19) | (1 << 20);

        public Items.Data Data { get; private set; }
        public GameObject Preview { get; private set; }
        public bool IsValid { get; private set; }
        public float Rotation { get; private set; }
        public float Scaling { get; private set; }

        private void OnEnable()
        {
            ItemMenu.OnSelectItem += Select;
            Decorate.OnValidPlacement += SetValid;
            TrafficItem.OnValidPlacement += SetValid;
            CrosswalkItem.OnValidPlacement += SetValid;
        }

        private void OnDisable()
        {
            ItemMenu.OnSelectItem -= Select;
            Decorate.OnValidPlacement -= SetValid;
            TrafficItem.OnValidPlacement -= SetValid;
            CrosswalkItem.OnValidPlacement -= SetValid;

            Cancel();
        }

        private void SetValid(bool state)
        {
            IsValid = state;
        }

        /// <summary>
        /// The item menu's pick: a preview of the item replaces any earlier one; null drops it.
        /// The preview is on layer 24, so neither the item scan nor the blocking checks see it.
        /// </summary>
        public void Select(Items.Data data)
        {
            Cancel();

            GameObject prefab = data != null ? Resources.Load(data.Path, typeof(GameObject)) as GameObject : null;

            if (prefab == null)
            {
                return;
            }

            Data = data;
            Rotation = 0.0f;
            Scaling = 1.0f;
            Preview = Instantiate(prefab);

            foreach (Transform child in Preview.GetComponentsInChildren<Transform>(true))
            {
                child.gameObject.layer = 24;
            }

            Follow();

            if (data.ItemType != ItemType.TRAFFIC)
            {
                Preview.AddComponent<Decorate>();
            }
            else if (Preview.GetComponentInChildren<Items.Crosswalk>(true) != null)
            {
                Preview.AddComponent<CrosswalkItem>();
            }
            else
            {
                // A socket's trigger claims a layer-24 item with a TrafficItem that enters it.
                BoxCollider box = Preview.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(0.5f, 2.0f, 0.5f);
                box.center = Vector3.up;
                Rigidbody body = Preview.AddComponent<Rigidbody>();
                body.isKinematic = true;
                body.useGravity = false;
                Preview.AddComponent<TrafficItem>();
            }
        }

        public void Cancel()
        {
            if (Preview != null)
            {
                Destroy(Preview);
            }

            Preview = null;
            Data = null;
            IsValid = false;
        }

        public void Rotate(float degrees)
        {
            Rotation = Mathf.Repeat(Rotation + degrees, 360.0f);
        }

        public void Scale(float amount)
        {
            Scaling = Mathf.Clamp(Scaling + amount, MinScale, MaxScale);
        }

        private void LateUpdate()
        {
            Follow();
        }

        private void Follow()
        {
            if (Preview == null || Player.Player.Instance == null)
            {
                return;
            }

            Transform player = Player.Player.Instance.transform;
            Vector3 aim = Brivenex.Camera.GameCamera.Instance != null ? Brivenex.Camera.GameCamera.Instance.transform.forward : player.forward;
            aim.y = 0.0f;

            if (aim.sqrMagnitude < 0.0001f)
            {
                aim = player.forward;
            }

            Vector3 point = player.position + aim.normalized * Distance;
            RaycastHit hit;

            if (Physics.Raycast(point + Vector3.up * 5.0f, Vector3.down, out hit, 10.0f, GroundMask, QueryTriggerInteraction.Ignore))
            {
                point = hit.point;
            }

            Preview.transform.position = point;
            Preview.transform.rotation = Quaternion.Euler(0.0f, Rotation, 0.0f);
            Preview.transform.localScale = Vector3.one * Scaling;
        }

        /// <summary>
        /// Places the previewed item where it stands; false when the spot is not valid. The
        /// preview stays, so the next one can follow.
        /// </summary>
        public bool Place()
        {
            if (Preview == null || !IsValid)
            {
                return false;
            }

            bool placed;

            if (Data.ItemType == ItemType.NATURE)
            {
                placed = PlaceTerrainItem();
            }
            else if (Data.ItemType != ItemType.TRAFFIC)
            {
                placed = PlaceCityItem();
            }
            else if (Preview.GetComponent<CrosswalkItem>() != null)
            {
                placed = PlaceCrosswalk();
            }
            else
            {
                placed = PlaceTrafficDirector();
            }

            if (!placed)
            {
                return false;
            }

            CityControl.Instance.Wallet.AdjustWallet(-Data.Value);
            CityControl.Instance.Wallet.AdjustWallet(Preview.transform.position, new Vector3(0.0f, 1.75f, 0.0f), -Data.Value, true);
            CityControl.Instance.Jobs.JobAction(City.Jobs.Type.CONSTRUCTION, Data);
            CityControl.Instance.ItemControl.PlaceItem();

            return true;
        }

        /// <summary>
        /// Hand-placed terrain object: stored in the terrain's blocks by HandPlacedProcessor, which
        /// spawns it on the ground at the voxel, as the terrain's own objects are.
        /// </summary>
        private bool PlaceTerrainItem()
        {
            HandPlacedProcessor processor = Manager.Instance != null ? Manager.Instance.HandPlacedProcessor : null;
            GameObjectInfo info = processor != null ? processor.GetInfo(Data.Name) : null;
            TerrainBlock block = info != null ? TerrainManager.Instance.GetBlockFromWorldPosition(Preview.transform.position) : null;

            if (block == null)
            {
                return false;
            }

            VectorI3 voxel = block.GetVoxelFromWorldPosition(Preview.transform.position, false);
            processor.ModifyPoint(block, voxel.x, voxel.y, voxel.z, info.ObjectId, Rotation, Scaling, false, IBlockProcessor.ProcessorVoxelChangeType.SET, false);
            processor.Flush(ActionProcessor.Instance.UnityThread);
            // The block's own flag decides whether the terrain save writes it with its objects.
            block.Voxels.Dirty = true;

            return true;
        }

        private bool PlaceCityItem()
        {
            GameObject placed = Instantiate(Resources.Load(Data.Path, typeof(GameObject)) as GameObject, Preview.transform.position, Preview.transform.rotation);
            placed.transform.parent = Manager.Instance.PlacedItemContainer;
            placed.transform.localScale = Preview.transform.localScale;

            Item item = placed.GetComponent<Item>();

            if (item != null)
            {
                item.Initialize(Data);
                item.AnimateIn(Vector3.zero);
            }

            return true;
        }

        /// <summary>
        /// As Intersection.AddTrafficDirector builds a saved one: the director sits on the socket,
        /// and the socket records it on its intersection and road piece.
        /// </summary>
        private bool PlaceTrafficDirector()
        {
            Socket socket = Preview.GetComponent<TrafficItem>().Socket;

            if (socket == null)
            {
                return false;
            }

            GameObject placed = Instantiate(Resources.Load(Data.Path, typeof(GameObject)), socket.transform) as GameObject;
            placed.transform.localPosition = Vector3.zero;
            placed.transform.localRotation = Quaternion.identity;
            placed.transform.localScale = Vector3.one;

            Director director = placed.GetComponentInChildren<Director>(true);

            if (director == null)
            {
                Destroy(placed);
                return false;
            }

            director.gameObject.SetActive(true);
            director.Socket = socket.transform;
            socket.SetTrafficLight(director, Data.Key);

            return true;
        }

        /// <summary>
        /// The road piece under the preview becomes a crosswalk, with the traffic piece that counts
        /// who is on it (a built piece rebuilds it only on leaving a crosswalk); the crosswalk item
        /// on it restores the road when removed.
        /// </summary>
        private bool PlaceCrosswalk()
        {
            City.Infrastructure.Road.Road road = City.Infrastructure.Road.Road.Instance;
            City.Infrastructure.Road.SectionData section = road.get_Section(Preview.transform.position);
            City.Infrastructure.Road.Piece piece = road.get_Piece(Preview.transform.position);

            if (section == null || piece == null || !piece.check_ValidCrosswalk())
            {
                return false;
            }

            piece.SetRoadType(City.Infrastructure.Road.RoadType.CROSSWALK);
            piece.CheckTrafficPiece(true);
            section.UpdateMesh();
            CityControl.Instance.BeginScan();

            GameObject placed = Instantiate(Resources.Load(Data.Path, typeof(GameObject)) as GameObject, piece.Center, Quaternion.Euler(0.0f, piece.UnitRotation * -90.0f, 0.0f));
            placed.transform.parent = Manager.Instance.PlacedItemContainer;
            placed.GetComponent<Items.Crosswalk>().TrafficPiece = piece.TrafficPiece;

            return true;
        }
    }
}
