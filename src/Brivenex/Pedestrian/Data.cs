/*
 * Holds the saved record of one pedestrian (its keys, home link, personality and appearance sheet)
 * and turns it into a live scene object on demand. Initialize fills in any missing personality and
 * appearance, and it must run before the first Spawn, because that Spawn reads CharacterSheet.
 * Each Spawn replaces any earlier instance with a new prefab copy. It then turns the copy, passes
 * it the keys and a character sheet, and registers its transform with the city's pedestrian
 * control.
 */
using Brivenex.Customization;
using Brivenex.Data;
using Brivenex.Pedestrian.Personality;
using Brivenex.City;
using Brivenex.City.Structure;
using System;
using UnityEngine;

namespace Brivenex.Pedestrian {

    [Serializable]
    public class Data {

        [SerializeField] public int Key;
        [SerializeField] public int HomeKey;

        [SerializeField] public Personality.Personality Personality;
        [SerializeField] public CharacterSheet CharacterSheet;

        [SerializeField] public Pedestrian Pedestrian;

        [SerializeField] public bool IsHome;

        /// <summary>
        /// Is the pedestrian in the scene?
        /// </summary>
        [DoNotSerialize]
        public bool IsActive {
            get {
                // activeSelf reads only the object's own flag, so a pedestrian under a disabled
                // parent still counts as active.
                if (Pedestrian != null && Pedestrian.gameObject.activeSelf) {
                    return true;
                } else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Initialize first setup of pedestrian data
        /// </summary>
        public void Initialize(int key, int homeKey, bool adult) {
            Key = key;
            HomeKey = homeKey;
            // A newly set up pedestrian always starts at home.
            IsHome = true;

            // Personality and CharacterSheet are created only when null, so re-running Initialize
            // on loaded data keeps them while still overwriting the keys and IsHome.
            if (Personality == null) {
                Personality = new Personality.Personality();
                Personality.Initialize(DataManager.GetPersonality());
            }

            if (CharacterSheet == null) {

                CharacterSheet = new CharacterSheet();
                // Head, face, skin and body are each drawn at random from the spawner's container.
                CharacterSheet.Initialize(
                    "Pedestrian",
                    -1,
                    CharacterSpawner.Instance.Container.GetRandom(ClothingType.HEAD),
                    CharacterSpawner.Instance.Container.GetRandom(ClothingType.FACE),
                    CharacterSpawner.Instance.Container.GetRandom(ClothingType.SKIN),
                    CharacterSpawner.Instance.Container.GetRandom(ClothingType.BODY),
                    -1);
                CharacterSheet.Adult = adult;
                CharacterSheet.SetSize();
            }
        }

        /// <summary>
        /// Change hair to a new style
        /// </summary>
        public void Change_Hair() {
            // Only the sheet changes; a Pedestrian already in the scene is not redressed by this
            // call.
            CharacterSheet.Head = CharacterSpawner.Instance.GetKey(ClothingType.HEAD);
        }

        /// <summary>
        /// Change clothes to a new style
        /// </summary>
        public void Change_Clothes() {
            CharacterSheet.Body = CharacterSpawner.Instance.GetKey(ClothingType.BODY);
        }

        /// <summary>
        /// Retrieve the data behind the home structure
        /// </summary>
        public City.Structure.Data GetHome() {
            // The lookup is limited to HOUSE structures, so HomeKey is treated as a house key.
            return CityControl.Instance.StructureControl.GetStructure(HomeKey, StructureType.HOUSE);
        }

        /// <summary>
        /// Spawn pedestrian
        /// </summary>
        public void Spawn(Vector3 position, Vector3 lookTarget) {
            // Destroying the old instance first keeps each Data tied to at most one scene object.
            if (Pedestrian != null) {
                GameObject.Destroy(Pedestrian.gameObject);
            }

            Pedestrian = GameObject.Instantiate(Resources.Load("Structures/PedestrianPrefab", typeof(Pedestrian))) as Pedestrian;
            Pedestrian.transform.position = position;
            Pedestrian.transform.LookAt(lookTarget, Vector3.up);
            // Only yaw is kept; a target above the spawn point would otherwise tilt the figure
            // upward.
            Pedestrian.transform.eulerAngles = new Vector3(0, Pedestrian.transform.eulerAngles.y, 0);
            Pedestrian.Initialize(Key, HomeKey);
            Pedestrian.Spawn(CharacterSheet);
            CityControl.Instance.PedestrianControl.AddPedestrian(Pedestrian.transform);
        }

        /// <summary>
        /// Spawn pedestrian
        /// </summary>
        public void Spawn(Data data, Vector3 position, Vector3 lookTarget) {
            if (Pedestrian != null) {
                GameObject.Destroy(Pedestrian.gameObject);
            }

            Pedestrian = GameObject.Instantiate(Resources.Load("Structures/PedestrianPrefab", typeof(Pedestrian))) as Pedestrian;
            Pedestrian.transform.position = position;
            Pedestrian.transform.LookAt(lookTarget, Vector3.up);
            Pedestrian.transform.eulerAngles = new Vector3(0, Pedestrian.transform.eulerAngles.y, 0);
            Pedestrian.Initialize(Key, HomeKey);
            // Appearance comes from the other record while the keys come from this one.
            Pedestrian.Spawn(data.CharacterSheet);
            CityControl.Instance.PedestrianControl.AddPedestrian(Pedestrian.transform);
        }
    }
}
