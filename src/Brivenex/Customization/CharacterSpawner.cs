/*
 * Builds randomized characters from a template Container. A scene-wide singleton holds a player
 * template and an NPC template, draws random option indices from the player template's lists,
 * clones the chosen template and hands the indices to the clone's Container, which keeps one piece
 * per kind and paints face and skin. Every draw, NPC or not, reads the player template's lists,
 * which Start fills. Players get -1 for hat and belt, which the clone's range checks skip, so they
 * spawn with neither.
 */
using UnityEngine;

namespace Brivenex.Customization
{
    /// <summary>
    /// The values run from HAT = 1 to BELT = 6, the same numbers Clothing.GetTypeIndex and
    /// Data.SetSubtype produce.
    /// </summary>
    public enum ClothingType
    {
        INVALID = 0,
        HAT,
        HEAD,
        FACE,
        SKIN,
        BODY,
        BELT
    }

    public class CharacterSpawner : MonoBehaviour
    {
        // Variables
        [SerializeField]
        public Container Container;       // Player character container.

        [SerializeField]
        public Container NPC_Container;   // NPC container.

        // Singleton.
        public static CharacterSpawner Instance
        {
            get;
            private set;
        }

        // When instance has been awakened.
        private void Awake()
        {
            // Set singleton.
            if (Instance == null)
            {
                Instance = this;
            }
            else if (this != Instance)
            {
                // A second spawner destroys its whole GameObject, and Instance stays on the first.
                Destroy(gameObject);

            }
        }

        // Called on start of first frame.
        private void Start()
        {
            // Initialize.
            Initialize();
        }

        // Initialize.
        private void Initialize()
        {
            // Fills the player template's lists; GetKey, GetSheet and Spawn read them, so they
            // belong after this Start.
            Container.Initialize();
        }

        public int GetKey(byte type)
        {
            // The byte goes through Container.GetRandom(int), which counts from 0 for hat, one
            // below the enum's values: 1 draws a head and 6 returns -1.
            int key = Container.GetRandom((int)type);

            return key;
        }

        public int GetKey(ClothingType type)
        {
            int key = Container.GetRandom(type);

            return key;
        }

        public CharacterSheet GetSheet(bool NPC)
        {
            CharacterSheet sheet = new CharacterSheet();

            // Hat and belt are drawn only for NPCs; -1 lies outside every list, so SetItem skips
            // that piece.
            sheet.Hat = (NPC == true) ? Container.GetRandom(ClothingType.HAT) : -1;
            sheet.Head = Container.GetRandom(ClothingType.HEAD);
            sheet.Face = Container.GetRandom(ClothingType.FACE);
            sheet.Skin = Container.GetRandom(ClothingType.SKIN);
            sheet.Body = Container.GetRandom(ClothingType.BODY);
            sheet.Belt = (NPC == true) ? Container.GetRandom(ClothingType.BELT) : -1;

            return sheet;
        }

        // Get container data.
        public Data[] GetData()
        {
            Data[] data = Container.GetData();

            return data;
        }

        public Transform Spawn(bool NPC)
        {
            // Get random ClothingType keys.
            int hat     = (NPC == true) ? Container.GetRandom(ClothingType.HAT) : -1;
            int head    = Container.GetRandom(ClothingType.HEAD);
            int face    = Container.GetRandom(ClothingType.FACE);
            int skin    = Container.GetRandom(ClothingType.SKIN);
            int body    = Container.GetRandom(ClothingType.BODY);
            int belt    = (NPC == true) ? Container.GetRandom(ClothingType.BELT) : -1;


            return Spawn(hat, head, face, skin, body, belt, NPC);
        }

        public Transform Spawn(CharacterSheet sheet, bool NPC)
        {
            return Spawn(sheet.Hat, sheet.Head, sheet.Face, sheet.Skin, sheet.Body, sheet.Belt, NPC);
        }

        public Transform Spawn(int Hat, int Head, int Face, int Skin, int Body, int Belt, bool NPC)
        {// Instantiate container GameObject.
            GameObject Go;
            if (NPC == true)
            {
                // The keys were drawn from Container's lists, but the NPC clone has its own; a key
                // past the clone's count is dropped by the range checks in SetItem.
                Go = Instantiate(NPC_Container.gameObject) as GameObject;
            }
            else
            {
                Go = Instantiate(Container.gameObject) as GameObject;
            }

            // Set container keys.
            Container container = Go.GetComponent(typeof(Container)) as Container;
            if (container != null)
            {
                // Must come first: it fills the clone's lists and sets the default face and skin
                // that SetItem and the Apply calls read.
                container.Initialize();                 // Initialize container.
                container.SetItem(ClothingType.HAT,     Hat);
                container.SetItem(ClothingType.HEAD,    Head);
                container.SetItem(ClothingType.FACE,    Face);
                container.SetItem(ClothingType.SKIN,    Skin);
                container.SetItem(ClothingType.BODY,    Body);
                container.SetItem(ClothingType.BELT,    Belt);

                // Runs after every SetItem because both calls paint the pieces SetItem made
                // current; with no head chosen, ApplyFace does nothing.
                container.ApplyFace();
                container.ApplySkin();

                Go.SetActive(true);

                return Go.transform;
            }

            // Reached only when the clone has no Container component.
            return null;
        }
    }
}
