/*
 * Holds one storey of a building design as a grid of half-unit blocks grouped in rows. Alongside
 * the grid it keeps floor and wall mesh sections (one per material), placed items and an optional
 * roof, and rebuilds all of their geometry from that grid. A new level lays out an empty grid with
 * Initialize(int). A loaded level calls Initialize(), which rebuilds the grid at the design's
 * current rotation, copies the saved block states into it, re-creates sections, items and roof,
 * and then meshes once. Editing calls change block values and shapes, and UpdateMesh then
 * recomputes interior flags, refills every section, prunes empty sections and rebuilds the roof.
 * Most methods read area size, rotation and materials from Design.Instance, and several lookups
 * take sizes or x centres from row 0 only.
 */
using UnityEngine;
using Brivenex.Items;
using Brivenex.Items.Staircase;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;


namespace Brivenex.City.Design
{
    /// <summary>
    /// Serialized by Unity and by XmlSerializer under the element name Level. Members marked
    /// XmlIgnore are skipped by XmlSerializer and are rebuilt at runtime: Container and Roof by the
    /// Initialize and Create_Roofing paths, ValidScale by CheckValid and Area by CalculateMesh.
    /// </summary>
    [System.Serializable]
    [XmlRootAttribute("Level")]
    public class Level
    {
        /// <summary>
        /// Storey number, written as an XML attribute. 0 marks the foundation, which changes
        /// meshing (underside pieces and SidingDown walls at a measured depth) and skips roof
        /// creation and roof updates.
        /// </summary>
        [SerializeField, XmlAttributeAttribute("LevelIndex")]
        public int LevelIndex;

        /// <summary>
        /// Rotation index the grid had when it was laid out. RepositionBlocks compares it with the
        /// design's current rotation to decide whether the saved blocks must be turned, then
        /// overwrites it with the current value.
        /// </summary>
        [SerializeField]
        public int UnitRotation;


        /// <summary>
        /// Written only by CheckValid. It is true when at least one non-border interior block has
        /// four interior neighbours, and ConfigureInterior removes interior walls only when it is
        /// true.
        /// </summary>
        [DoNotSerialize, System.Xml.Serialization.XmlIgnoreAttribute]
        public bool ValidScale;

        /// <summary>
        /// Parent transform created by either Initialize overload. Every section, roof and item of
        /// this level is parented to it, so it must exist before any Create_ or Add call.
        /// </summary>
        [DoNotSerialize, System.Xml.Serialization.XmlIgnoreAttribute]
        public Transform Container;

        /// <summary>
        /// Material key that new flooring pieces receive. It is stored as a key so it survives
        /// serialization, and CheckPieces never deletes the flooring section whose key equals it.
        /// </summary>
        [SerializeField]
        public int FlooringKey = 0;

        /// <summary>
        /// Siding counterpart of FlooringKey. CheckPieces likewise never deletes the siding section
        /// whose key equals it.
        /// </summary>
        [SerializeField]
        public int SidingKey = 0;

        /// <summary>
        /// Runtime roof component. Being non-null is also what stops either Create_Roofing overload
        /// from building a second roof.
        /// </summary>
        [DoNotSerialize, System.Xml.Serialization.XmlIgnoreAttribute]
        public Roof.Roof Roof;
        /// <summary>
        /// Persisted roof settings. Initialize() turns their direction by the rotation change and
        /// builds a roof from them only on levels above the foundation.
        /// </summary>
        [SerializeField]
        public Roof.Data RoofData;


        /// <summary>
        /// Block grid: each Row holds one line of blocks along x, and successive rows advance along
        /// z. GetBlock(index, rowIndex) addresses it column first.
        /// </summary>
        [SerializeField, XmlArray("Rows"), XmlArrayItem("Row")]
        public List<Row> Rows = new List<Row>();

        [SerializeField, XmlArray("FlooringSections"), XmlArrayItem("Section")]
        public List<SectionData> FlooringSections = new List<SectionData>();

        [SerializeField, XmlArray("SidingSections"), XmlArrayItem("Section")]
        public List<SectionData> SidingSections = new List<SectionData>();

        /// <summary>
        /// Saved placement data for every item and staircase on this level. Initialize()
        /// instantiates each one again from this list.
        /// </summary>
        [SerializeField, XmlArray("Items"), XmlArrayItem("Item")]
        public List<Items.DesignData> Items = new List<Items.DesignData>();

        /// <summary>
        /// Sum of all row areas, refreshed at the end of every CalculateMesh pass. It stays 0 until
        /// the first mesh pass runs.
        /// </summary>
        [DoNotSerialize, System.Xml.Serialization.XmlIgnoreAttribute]
        public float Area;

        public Level() { }

        [DoNotSerialize, System.Xml.Serialization.XmlIgnoreAttribute]
        public bool Foundation
        {
            get
            {
                return LevelIndex == 0;
            }
        }

        /// <summary>
        /// Compares this level with the design's selected level: 0 when this level is below it, 1
        /// when it is the selected level, 2 when above. These are the same numbers UpdateLayers
        /// branches on.
        /// </summary>
        [DoNotSerialize, System.Xml.Serialization.XmlIgnoreAttribute]
        public int InteractionState
        {
            get
            {
                if (LevelIndex < Design.Instance.LevelIndex)
                    return 0;
                else if (LevelIndex > Design.Instance.LevelIndex)
                    return 2;

                return 1;
            }
        }

        /// <summary>
        /// Lays out a fresh, empty grid for a new level. It copies the design's rotation and
        /// default materials, then builds AreaLength*2 rows of AreaWidth*2 block positions spaced
        /// 0.5 apart, starting from a corner taken from the design's first row, and finally creates
        /// the Container. It adds no sections, items or roof and does no meshing.
        /// </summary>
        public void Initialize(int levelIndex)
        {

            LevelIndex = levelIndex;

            UnitRotation = Design.Instance.UnitRotation;

            // Runs before the default keys are read below, passing whether this is an upper level,
            // so the flooring default is chosen for ground or upper storeys first.
            Design.Instance.Materials.SetDefaultFlooring(LevelIndex != 0);
            FlooringKey = Design.Instance.Materials.DefaultFlooring;
            SidingKey = Design.Instance.Materials.DefaultSiding;

            // The grid has twice the area size in each direction because blocks are 0.5 units
            // wide. For example, AreaLength 4 and AreaWidth 3 give 8 rows of 6 blocks.
            int length = Design.Instance.AreaLength * 2;
            Vector3[] row = new Vector3[Design.Instance.AreaWidth * 2];

            Vector3[] array = Design.Instance.GetRow(0, true);
            Vector3 corner = array[0];

            // Shifts the starting corner by the area size minus one along x, z or both, depending
            // on UnitRotation. For example, rotation 2 with AreaWidth 3 and AreaLength 4 subtracts
            // 2 from x and 3 from z.
            if (UnitRotation == 1)
            {
                corner.z -= (Design.Instance.AreaLength - 1);
            }
            else if (UnitRotation == 2)
            {
                corner.x -= (Design.Instance.AreaWidth - 1);
                corner.z -= (Design.Instance.AreaLength - 1);
            }
            else if (UnitRotation == 3)
            {
                corner.x -= (Design.Instance.AreaWidth - 1);
            }

            Vector3 pos = corner;

            for (int i = 0; i < length; i++)
            {

                // Row i sits at corner.z + 0.5*i - 0.25. With corner.z = 0 and 8 rows, row 0 lies
                // at z -0.25 and row 7 at z 3.25; columns follow the same rule in x below.
                pos.z = corner.z + (i * 0.5f) - (0.5f * 0.5f); // To 0 offset

                for (int k = 0; k < row.Length; k++)
                {

                    pos.x = corner.x + (k * 0.5f) - (0.5f * 0.5f); // To 0 offset

                    row[k] = pos;
                }

                Row block = new Row();
                // The last argument is -1 for the first and last row and 0 for every other row,
                // which sets the two end rows apart from the inner ones.
                block.Initialize(LevelIndex, i, row, FlooringKey, SidingKey, (i == 0 || i == (length - 1)) ? -1 : 0);

                Rows.Add(block);
            }

            // Level 0 is named Foundation and every other level Level_<index>, for example
            // Level_2.
            string name = (LevelIndex == 0) ? "Foundation" : "Level_" + LevelIndex;

            GameObject obj = new GameObject(name);

            Container = obj.transform;
            // Parented to the design with zero local offset and identity rotation, so children of
            // this level use the same local frame as the design.
            Container.parent = Design.Instance.transform;

            Container.localPosition = Vector3.zero;
            Container.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Rebuilds a level loaded from saved data. In order, it creates the Container, rebuilds
        /// the grid at the current design rotation, re-attaches every saved flooring and siding
        /// section, re-instantiates items and staircases turned by the rotation change, restores
        /// the roof on upper levels, and finally meshes everything once.
        /// </summary>
        public void Initialize()
        {
            string name = (LevelIndex == 0) ? "Foundation" : "Level_" + LevelIndex;
            // Computed before RepositionBlocks, because that call overwrites UnitRotation with the
            // design's value. Computed afterwards, the two rotations would be equal, the result
            // would be -1, and items would be placed without any turn.
            int rotationState = GetRotationState(UnitRotation, Design.Instance.UnitRotation);

            GameObject obj = new GameObject(name);

            Container = obj.transform;
            Container.parent = Design.Instance.transform;

            Container.localPosition = Vector3.zero;
            Container.localRotation = Quaternion.identity;

            // Rows are rebuilt here, before any section or item is re-created, since the final
            // UpdateMesh reads the rebuilt grid.
            RepositionBlocks();

            for (int i = 0; i < FlooringSections.Count; i++)
            {
                Create_Flooring(FlooringSections[i]);
            }

            for (int i = 0; i < SidingSections.Count; i++)
            {
                Create_Siding(SidingSections[i]);
            }

            // Staircases are regenerated procedurally by AddStaircase; every other item type is
            // instantiated from its resource path by AddItem.
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].ItemType == ItemType.STAIRS)
                {
                    AddStaircase(rotationState, Items[i]);
                }
                else
                {
                    AddItem(rotationState, Items[i]);
                }
            }

            // The saved roof direction is turned by the same rotation state as the items before
            // the roof component is created.
            if (LevelIndex >= 1 && RoofData != null)
            {
                RoofData.RotateRoofDirection(rotationState);
                Create_Roofing(RoofData);
            }

            // A single mesh pass once everything is attached, so interior detection, section
            // meshes, pruning and the roof all work from the final grid.
            UpdateMesh();
        }

        /// <summary>
        /// Rebuilds Rows at the current design rotation while keeping block contents. It snapshots
        /// the old blocks into a [column,row] array, clears and re-lays the grid, turns the
        /// snapshot when the saved rotation differs, then copies each old block's state into the
        /// new block at the same indices.
        /// </summary>
        private void RepositionBlocks()
        {
            // The snapshot must be taken before Rows.Clear below; it holds references to the old
            // Block objects, so their states remain readable after the list is emptied.
            Block[,] blocks = GetBlockArray();

            Rows.Clear();

            int length = Design.Instance.AreaLength * 2;
            Vector3[] row = new Vector3[Design.Instance.AreaWidth * 2];

            // Same corner computation as Initialize(int), but it uses the design's current
            // rotation rather than the saved one, and the row lookup takes LevelIndex.
            Vector3[] array = Design.Instance.GetRow(0, LevelIndex);
            Vector3 corner = array[0];

            if (Design.Instance.UnitRotation == 1)
            {
                corner.z -= (Design.Instance.AreaLength - 1);
            }
            else if (Design.Instance.UnitRotation == 2)
            {
                corner.x -= (Design.Instance.AreaWidth - 1);
                corner.z -= (Design.Instance.AreaLength - 1);
            }
            else if (Design.Instance.UnitRotation == 3)
            {
                corner.x -= (Design.Instance.AreaWidth - 1);
            }

            Vector3 pos = corner;

            for (int i = 0; i < length; i++)
            {

                pos.z = corner.z + (i * 0.5f) - (0.5f * 0.5f); // To 0 offset

                for (int k = 0; k < row.Length; k++)
                {

                    pos.x = corner.x + (k * 0.5f) - (0.5f * 0.5f); // To 0 offset

                    row[k] = pos;
                }

                Row block = new Row();
                block.Initialize(LevelIndex, i, row, FlooringKey, SidingKey, (i == 0 || i == (length - 1)) ? -1 : 0);
                Rows.Add(block);
            }


            // If any discretizing occurred, then rotate with current unit rotation

            if (UnitRotation != Design.Instance.UnitRotation)
            {
                // Reorders the snapshot so its indices match the new orientation; the index
                // mapping is described at Rotate and its helpers.
                blocks = Rotate(UnitRotation, Design.Instance.UnitRotation, blocks);
            }

            // Loops over the snapshot's dimensions, which can differ from the new grid's after a
            // quarter turn. GetBlock returns null for indices the new grid lacks, and the snapshot
            // entries at those indices are dropped.
            for (int i = 0; i < blocks.GetLength(1); i++)
            {
                for (int j = 0; j < blocks.GetLength(0); j++)
                {
                    Block block = GetBlock(j, i);

                    if (block != null)
                    {
                        block.Initialize(blocks[j, i]);
                    }

                }
            }

            // Recorded only after the copy, so a later call made at the same design rotation skips
            // the rotation step.
            UnitRotation = Design.Instance.UnitRotation;
        }

        //
        // FLOORING ==================================
        //

        public void Create_Flooring()
        {

            // Adds a flooring section for the design's default flooring material under Container,
            // sets FlooringKey to that material's key and registers the section. Unlike the keyed
            // overload, it does not check whether a section with that key already exists.
            GameObject obj = new GameObject();

            obj.transform.parent = Container;

            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            SectionData sectionData = new SectionData();
            Section section = obj.AddComponent(typeof(Section)) as Section;

            Items.Data data = Design.Instance.Materials.DefaultFlooring_Material;

            if (data == null)
                Debug.Log("<color=red>ERROR</color>: Material Data is null for key -> " + Design.Instance.Materials.DefaultFlooring);

            FlooringKey = data.Key;

            sectionData.Initialize(data, section);

            // Flooring sections go on layer 26, the same layer UpdateLayers puts them back on for
            // levels in states 0 to 2.
            section.SetLayer(26);

            FlooringSections.Add(sectionData);
        }

        /// <summary>
        /// Sets FlooringKey first, then returns if a section for the key already exists, so
        /// choosing a material already in use only switches the active key. Otherwise it fetches
        /// the material data as FLOORING and adds a new section.
        /// </summary>
        public void Create_Flooring(int key)
        {
            FlooringKey = key;

            if (Contains(FlooringKey))
                return;

            GameObject obj = new GameObject();

            obj.transform.parent = Container;

            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            SectionData sectionData = new SectionData();
            Section section = obj.AddComponent(typeof(Section)) as Section;


            sectionData.Initialize(Brivenex.Data.DataManager.GetData(key, ItemType.FLOORING), section);
            section.SetLayer(26);
            FlooringSections.Add(sectionData);
        }

        /// <summary>
        /// Re-attaches a deserialized SectionData to a new Section component. It is not added to
        /// FlooringSections because the loaded list already holds it.
        /// </summary>
        public void Create_Flooring(SectionData sectionData)
        {
            GameObject obj = new GameObject();
            obj.transform.parent = Container;

            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            Section section = obj.AddComponent(typeof(Section)) as Section;
            sectionData.Initialize(section);

            section.SetLayer(26);
        }

        //
        // UNDERHANGS ==================================
        //

        public void Create_Siding()
        {
            // Siding counterpart of the parameterless Create_Flooring: it uses the default siding
            // material, sets SidingKey and places the section on layer 27.
            GameObject obj = new GameObject();

            obj.transform.parent = Container;

            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            SectionData sectionData = new SectionData();
            Section section = obj.AddComponent(typeof(Section)) as Section;

            Items.Data data = Design.Instance.Materials.DefaultSiding_Material;

            if (data == null)
                Debug.Log("<color=red>ERROR</color>: Material Data is null for key -> " + Design.Instance.Materials.DefaultSiding);

            SidingKey = data.Key;

            sectionData.Initialize(data, section);

            section.SetLayer(27);

            SidingSections.Add(sectionData);
        }

        /// <summary>
        /// Mirror of Create_Flooring(int) for walls. The key becomes active even when a section for
        /// it already exists; otherwise the data is fetched as WALLS and a new section is put on
        /// layer 27.
        /// </summary>
        public void Create_Siding(int key)
        {
            SidingKey = key;

            if (Contains(SidingKey))
                return;

            GameObject obj = new GameObject();

            obj.transform.parent = Container;

            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            SectionData sectionData = new SectionData();
            Section section = obj.AddComponent(typeof(Section)) as Section;

            sectionData.Initialize(Brivenex.Data.DataManager.GetData(key, ItemType.WALLS), section);
            section.SetLayer(27);
            SidingSections.Add(sectionData);
        }

        /// <summary>
        /// Counterpart of Create_Flooring(SectionData) for saved siding sections; the data object
        /// stays in SidingSections as loaded.
        /// </summary>
        public void Create_Siding(SectionData sectionData)
        {
            GameObject obj = new GameObject();
            obj.transform.parent = Container;

            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            Section section = obj.AddComponent(typeof(Section)) as Section;
            sectionData.Initialize(section);

            section.SetLayer(27);
        }


        //
        // ROOFING ==================================
        //

        public void Create_Roofing()
        {
            // Creates the roof component once per level and starts a new default RoofData. A
            // second call while Roof exists changes nothing.
            if (Roof != null)
                return;

            GameObject obj = new GameObject();

            obj.transform.parent = Container;

            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            Roof = obj.AddComponent(typeof(Roof.Roof)) as Roof.Roof;
            Roof.Initialize(LevelIndex);

            RoofData = new Roof.Data();
        }

        /// <summary>
        /// Builds the roof component for a loaded level. Unlike the parameterless version, it
        /// leaves RoofData as it is.
        /// </summary>
        public void Create_Roofing(Roof.Data roofData)
        {
            if (Roof != null)
                return;

            GameObject obj = new GameObject();

            obj.transform.parent = Container;

            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            Roof = obj.AddComponent(typeof(Roof.Roof)) as Roof.Roof;
            Roof.Initialize(LevelIndex);
        }

        /// <summary>
        /// Asks every block to make itself legal and records whether any block reported a change.
        /// Interior detection and the full mesh rebuild run only when at least one did, so an
        /// unchanged grid costs a single pass.
        /// </summary>
        private void UpdateWallData()
        {
            bool update = false;

            for (int i = 0; i < Rows.Count; i++)
            {

                for (int j = 0; j < Rows[i].Blocks.Count; j++)
                {
                    if (GetBlock(j, i).MakeLegal())
                        update = true;

                }
            }

            if (update)
            {
                ConfigureInterior();
                UpdateMesh();
            }
        }

        /// <summary>
        /// Public entry point for the wall legality pass above.
        /// </summary>
        public void UpdatePlacementData()
        {
            UpdateWallData();
        }

        /// <summary>
        /// States 0, 1 and 2 all put flooring back on layer 26 and siding on layer 27. State 1 also
        /// sends this level's active flooring and siding materials to the design's material
        /// selector. Any other state moves the whole Container subtree to layer 29.
        /// </summary>
        public void UpdateLayers(int state)
        {

            if (state == 0) // PAST LEVEL
            {
                for (int i = 0; i < FlooringSections.Count; i++)
                {
                    FlooringSections[i].Section.SetLayer(26);
                }

                for (int i = 0; i < SidingSections.Count; i++)
                {
                    SidingSections[i].Section.SetLayer(27);
                }
            }
            else if (state == 1) // <--- CURRENT LEVEL
            {
                for (int i = 0; i < FlooringSections.Count; i++)
                {
                    FlooringSections[i].Section.SetLayer(26);
                }

                for (int i = 0; i < SidingSections.Count; i++)
                {
                    SidingSections[i].Section.SetLayer(27);
                }

                // Design set Flooring and Siding //

                Design.Instance.Materials.SetFlooring(GetMaterial(FlooringKey));
                Design.Instance.Materials.SetSiding(GetMaterial(SidingKey));
            }
            else if (state == 2) // FUTURE LEVEL
            {
                for (int i = 0; i < FlooringSections.Count; i++)
                {
                    FlooringSections[i].Section.SetLayer(26);
                }

                for (int i = 0; i < SidingSections.Count; i++)
                {
                    SidingSections[i].Section.SetLayer(27);
                }
            }
            else // Ghost
            {
                Container.gameObject.layer = 29;

                // GetComponentsInChildren includes the Container itself, so its layer is set a
                // second time here. The loop reaches every nested section, item and roof object.
                Transform[] children = Container.GetComponentsInChildren<Transform>();

                for (int i = 0; i < children.Length; i++)
                {
                    if (children[i] != null)
                        children[i].gameObject.layer = 29;
                }
            }
        }

        /// <summary>
        /// The order matters. Every block is first reset to unvisited and interior. The flood fill
        /// from block (0,0) then clears Interior on reachable blocks of value 0 or -1, CheckValid
        /// sets ValidScale, and SetInteriorBlocks marks qualifying diagonal blocks. Interior walls
        /// are removed only when CheckValid found an enclosed area.
        /// </summary>
        public void ConfigureInterior()
        {
            ValidScale = false;

            SetUnvisited(true);

            Fill();

            SetInteriorBlocks();

            if (ValidScale)
                RemoveInteriorWalls();
        }

        /// <summary>
        /// Resets the fill markers. With setInterior true every block starts as interior, so only
        /// blocks the fill turns exterior lose the flag.
        /// </summary>
        private void SetUnvisited(bool setInterior)
        {
            for (int i = 0; i < Rows.Count; i++)
            {
                for (int j = 0; j < Rows[i].Blocks.Count; j++)
                {
                    Block block = GetBlock(j, i);
                    block.Visited = false;

                    if (setInterior)
                        block.Interior = true;
                }
            }
        }

        private void Fill()
        {
            // The fill starts from block (0,0), which lies in the first row. If the grid were
            // empty, GetBlock would return null and LinearFill would return at once.
            Block block = GetBlock(0, 0);

            LinearFill(block);

            CheckValid();
        }

        /// <summary>
        /// Recursive depth-first flood fill. The block is marked visited, then each side its shape
        /// allows is followed into an unvisited neighbour that is empty or whose value fits that
        /// side. Blocks of value 0 and -1 become exterior and spread in all four directions.
        /// Diagonal blocks 2 to 5 spread out of two sides only and keep their Interior flag, and
        /// solid blocks (1) stop the fill.
        /// </summary>
        private void LinearFill(Block block)
        {
            if (block == null)
                return;

            block.Visited = true;

            Block next = null;

            switch (block.Value)
            {
                // EDGE ===============

                case 0:

                    block.Interior = false;

                    // Left

                    next = block.Neighbour_1;
                    if (next != null && !next.Visited)
                    {
                        // The left neighbour is entered when it is empty or has value 2 or 3. The
                        // top, right and bottom checks use the pairs 3/4, 4/5 and 2/5, and the
                        // same four pairs recur in every case here and in both siding passes.
                        if (next.IsEmpty || next.Value == 2 || next.Value == 3)
                            LinearFill(next);
                    }

                    // Top

                    next = block.Neighbour_3;
                    if (next != null && !next.Visited)
                    {
                        if (next.IsEmpty || next.Value == 3 || next.Value == 4)
                            LinearFill(next);
                    }

                    // Right

                    next = block.Neighbour_5;
                    if (next != null && !next.Visited)
                    {
                        if (next.IsEmpty || next.Value == 4 || next.Value == 5)
                            LinearFill(next);
                    }

                    // Bottom

                    next = block.Neighbour_7;
                    if (next != null && !next.Visited)
                    {
                        if (next.IsEmpty || next.Value == 2 || next.Value == 5)
                            LinearFill(next);
                    }

                    break;


                // SOLID ===============

                case 1:

                    // A solid block ends this fill path without changing its Interior flag.
                    break;

                // LEFT ===============

                case 2:

                    // Top

                    next = block.Neighbour_3;
                    // Value 2 continues only upward and to the right, with the same neighbour
                    // rules as the edge case.
                    if (next != null && !next.Visited)
                    {
                        if (next.IsEmpty || next.Value == 3 || next.Value == 4)
                            LinearFill(next);
                    }

                    // Right

                    next = block.Neighbour_5;
                    if (next != null && !next.Visited)
                    {
                        if (next.IsEmpty || next.Value == 4 || next.Value == 5)
                            LinearFill(next);
                    }

                    break;


                // TOP ===============

                case 3:

                    // Right

                    next = block.Neighbour_5;
                    // Value 3 continues only to the right and downward.
                    if (next != null && !next.Visited)
                    {
                        if (next.IsEmpty || next.Value == 4 || next.Value == 5)
                            LinearFill(next);
                    }

                    // Bottom

                    next = block.Neighbour_7;
                    if (next != null && !next.Visited)
                    {
                        if (next.IsEmpty || next.Value == 2 || next.Value == 5)
                            LinearFill(next);
                    }

                    break;

                // RIGHT ===============

                case 4:

                    // Left

                    next = block.Neighbour_1;
                    // Value 4 continues only to the left and downward.
                    if (next != null && !next.Visited)
                    {
                        if (next.IsEmpty || next.Value == 2 || next.Value == 3)
                            LinearFill(next);
                    }

                    // Bottom

                    next = block.Neighbour_7;
                    if (next != null && !next.Visited)
                    {
                        if (next.IsEmpty || next.Value == 2 || next.Value == 5)
                            LinearFill(next);
                    }

                    break;

                // BOTTOM ===============

                case 5:

                    // Left

                    next = block.Neighbour_1;
                    // Value 5 continues only to the left and upward.
                    if (next != null && !next.Visited)
                    {
                        if (next.IsEmpty || next.Value == 2 || next.Value == 3)
                            LinearFill(next);
                    }

                    // Top

                    next = block.Neighbour_3;
                    if (next != null && !next.Visited)
                    {
                        if (next.IsEmpty || next.Value == 3 || next.Value == 4)
                            LinearFill(next);
                    }

                    break;

                // Value -1 is handled exactly like an edge block: it is marked exterior and all
                // four sides are explored.
                case -1:

                    block.Interior = false;

                    // Left

                    next = block.Neighbour_1;
                    if (next != null && !next.Visited)
                    {
                        if (next.IsEmpty || next.Value == 2 || next.Value == 3)
                            LinearFill(next);
                    }

                    // Top

                    next = block.Neighbour_3;
                    if (next != null && !next.Visited)
                    {
                        if (next.IsEmpty || next.Value == 3 || next.Value == 4)
                            LinearFill(next);
                    }

                    // Right

                    next = block.Neighbour_5;
                    if (next != null && !next.Visited)
                    {
                        if (next.IsEmpty || next.Value == 4 || next.Value == 5)
                            LinearFill(next);
                    }

                    // Bottom

                    next = block.Neighbour_7;
                    if (next != null && !next.Visited)
                    {
                        if (next.IsEmpty || next.Value == 2 || next.Value == 5)
                            LinearFill(next);
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Scans blocks away from the outer ring and stops at the first interior block whose four
        /// side neighbours are all interior. For example, a walled 3×3 pocket of interior blocks
        /// passes at its centre block, while a one-block-wide interior corridor never does, because
        /// its blocks have at most two interior neighbours.
        /// </summary>
        private void CheckValid()
        {
            ValidScale = false;

            // Starting at 1 and stopping one short of the end skips the border rows and border
            // columns.
            for (int i = 1; i < Rows.Count - 1; i++)
            {

                for (int j = 1; j < Rows[i].Blocks.Count - 1; j++)
                {
                    Block block = GetBlock(j, i);

                    if (block.Interior)
                    {
                        int count = 0;

                        Block neighbour = null;

                        // Left

                        neighbour = block.Neighbour_1;
                        if (neighbour != null && neighbour.Interior)
                            count++;

                        // Top

                        neighbour = block.Neighbour_3;
                        if (neighbour != null && neighbour.Interior)
                            count++;

                        // Right

                        neighbour = block.Neighbour_5;
                        if (neighbour != null && neighbour.Interior)
                            count++;

                        // Bottom

                        neighbour = block.Neighbour_7;
                        if (neighbour != null && neighbour.Interior)
                            count++;

                        // The count reaches 4 only when all four neighbours exist and are
                        // interior; a null neighbour never adds to it.
                        if (count >= 4)
                        {
                            ValidScale = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Second pass for diagonal blocks, whose Interior flag the flood fill never clears. A
        /// diagonal block becomes interior when one of two specific neighbours has a positive value
        /// and one of the other two is an empty interior block. This pass only sets Interior to
        /// true, never to false.
        /// </summary>
        private void SetInteriorBlocks()
        {
            for (int i = 0; i < Rows.Count; i++)
            {

                for (int j = 0; j < Rows[i].Blocks.Count; j++)
                {
                    Block block = GetBlock(j, i);

                    switch (block.Value)
                    {
                        // SOLID ===============

                        case 1:

                            break;


                        // LEFT ===============

                        case 2:

                            // For value 2, the positive-value test looks at the bottom and right
                            // neighbours and the empty-interior test at the top and left ones.
                            // Each following case uses its own two pairs of neighbours.
                            if (block.Neighbour_7.Value > 0 || block.Neighbour_5.Value > 0)
                            {
                                if ((block.Neighbour_3.IsEmpty && block.Neighbour_3.Interior) ||
                                    (block.Neighbour_1.IsEmpty && block.Neighbour_1.Interior))
                                {
                                    block.Interior = true;
                                }
                            }

                            break;


                        // TOP ===============

                        case 3:

                            if (block.Neighbour_3.Value > 0 || block.Neighbour_5.Value > 0)
                            {
                                if ((block.Neighbour_7.IsEmpty && block.Neighbour_7.Interior) ||
                                    (block.Neighbour_1.IsEmpty && block.Neighbour_1.Interior))
                                {
                                    block.Interior = true;
                                }
                            }

                            break;

                        // RIGHT ===============

                        case 4:

                            if (block.Neighbour_3.Value > 0 || block.Neighbour_1.Value > 0)
                            {
                                if ((block.Neighbour_7.IsEmpty && block.Neighbour_7.Interior) ||
                                    (block.Neighbour_5.IsEmpty && block.Neighbour_5.Interior))
                                {
                                    block.Interior = true;
                                }
                            }

                            break;

                        // BOTTOM ===============

                        case 5:

                            if (block.Neighbour_7.Value > 0 || block.Neighbour_1.Value > 0)
                            {
                                if ((block.Neighbour_3.IsEmpty && block.Neighbour_3.Interior) ||
                                    (block.Neighbour_5.IsEmpty && block.Neighbour_5.Interior))
                                {
                                    block.Interior = true;
                                }
                            }

                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs up to five passes. A block whose ConformToNeighbours reports a change gets a
        /// section ensured for its top material. After any change, the fill and diagonal marking
        /// run again so the next pass sees updated interior flags, and the loop ends early after a
        /// pass with no change.
        /// </summary>
        private void RemoveInteriorWalls()
        {
            bool remove = true;
            int trials = 0;

            // The trial counter caps the work at five passes even if blocks keep changing.
            while (remove && trials < 5)
            {
                remove = false;

                for (int i = 0; i < Rows.Count; i++)
                {

                    for (int j = 0; j < Rows[i].Blocks.Count; j++)
                    {

                        if (GetBlock(j, i).ConformToNeighbours())
                        {
                            // Makes sure a flooring section exists for the block's top material
                            // before meshing tries to add the block to it.
                            CheckMaterial(GetBlock(j, i).MaterialKey_Top);
                            remove = true;
                        }
                    }
                }

                if (remove)
                {
                    Fill();
                    SetInteriorBlocks();
                }

                trials++;
            }
        }

        //
        // CORE - STRAIGHT =================================================================
        //

        public void ModifyVertices_Straight(float initial_X, float final_X, float initial_Z, float final_Z, bool remove)
        {
            // Mouse Input

            int initialBlock_Index = GetBlockIndex(initial_X);
            // Sets or clears every block in the axis-aligned rectangle spanned by two world
            // points. Both x values and both z values are snapped to indices and put in ascending
            // order, so dragging from x 2.1 down to 0.9 edits the same columns as dragging from
            // 0.9 up to 2.1.
            int finalBlock_Index = GetBlockIndex(final_X);

            int initialBlock_RowIndex = GetRowIndex(initial_Z);
            int finalBlock_RowIndex = GetRowIndex(final_Z);

            // Script Input
            if (initialBlock_Index > finalBlock_Index)
            {
                int temp = finalBlock_Index;

                finalBlock_Index = initialBlock_Index;
                initialBlock_Index = temp;
            }

            if (initialBlock_RowIndex > finalBlock_RowIndex)
            {
                int temp = finalBlock_RowIndex;

                finalBlock_RowIndex = initialBlock_RowIndex;
                initialBlock_RowIndex = temp;
            }

            // Both bounds are inclusive, so equal start and end points still edit exactly one
            // block; InRange guards against rows shorter than row 0.
            for (int j = initialBlock_RowIndex; j <= finalBlock_RowIndex; j++)
            {
                for (int i = initialBlock_Index; i <= finalBlock_Index; i++)
                {
                    if (InRange(i, j))
                    {
                        Block block = GetBlock(i, j);

                        if (remove)
                        {
                            block.SetInactive();
                        }
                        else
                        {
                            block.SetSolid();
                            // Added blocks become solid and take the level's active flooring and
                            // siding keys; removed blocks are only made inactive.
                            block.SetMaterial(FlooringKey, SidingKey, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rasterizes an outline row by row from top_Z downward in 0.5 steps. Each row spans
        /// initial_X to final_X: the first column gets a left shape, the last a right shape and the
        /// rest shape 1. After each row the left edge moves out by 0.5 while the row is above
        /// left_Z and in by 0.5 once below it, and the right edge does the same against right_Z.
        /// </summary>
        public void ModifyVertices_Diagonal(float top_X, float left_Z, float top_Z, float right_Z, float bottom_Z, bool remove)
        {
            float initial_X = top_X - 0.25f;
            float final_X = top_X + 0.25f;

            float current_X = initial_X;

            float current_Z = top_Z - 0.25f;

            int currentBlock_Index = 0;
            int currentBlock_RowIndex = 0;

            // Number of rows is twice the z distance, rounded by Convert.ToInt32. For example,
            // top_Z 3 and bottom_Z 1 give 4 rows.
            int rowCounter = System.Convert.ToInt32(((top_Z > bottom_Z) ? top_Z - bottom_Z : bottom_Z - top_Z) * 2.0f);

            int counter;

            while (rowCounter > 0)
            {

                // Columns minus one, because the inner loop runs while counter >= 0. The first row
                // spans top_X ± 0.25, a width of 0.5, so counter starts at 1 and the row gets two
                // columns: a left piece and a right piece with no middle.
                counter = System.Convert.ToInt32(((final_X > initial_X) ? final_X - initial_X : initial_X - final_X) * 2.0f);

                current_X = initial_X;

                while (counter >= 0)
                {
                    Block block = null;

                    currentBlock_Index = GetBlockIndex(current_X);
                    currentBlock_RowIndex = GetRowIndex(current_Z);

                    // Index 0 in either direction is skipped along with out-of-range cells. Since
                    // GetBlockIndex and GetRowIndex clamp points before the grid to 0, such points
                    // are skipped here too.
                    if (currentBlock_Index != 0 && currentBlock_RowIndex != 0 && InRange(currentBlock_Index, currentBlock_RowIndex))
                    {
                        block = GetBlock(currentBlock_Index, currentBlock_RowIndex);
                    }

                    // Only blocks with a non-negative value and a positive BlockBelow are edited;
                    // other cells are stepped over, but the column count still advances.
                    if (block != null && block.Value >= 0 && block.BlockBelow > 0)
                    {
                        // The exact float comparison holds because current_X was just set to
                        // initial_X for the row's first column. At or above left_Z (within 0.1)
                        // the left piece uses shape 4, and below it shape 3. The right piece uses
                        // 5 at or above right_Z and 2 below.
                        if (current_X == initial_X) // Left
                        {
                            if (current_Z > left_Z || WithinRange(current_Z, left_Z, 0.1f))
                                block.SetVertices(4, !remove);
                            else
                                block.SetVertices(3, !remove);


                        }
                        else if (counter == 0) // Right
                        {

                            if (current_Z > right_Z || WithinRange(current_Z, right_Z, 0.1f))
                                block.SetVertices(5, !remove);
                            else
                                block.SetVertices(2, !remove);
                        }
                        else // Mid
                        {
                            block.SetVertices(1, !remove);
                        }

                        if (!remove)
                            block.SetMaterial(FlooringKey, SidingKey, true);
                    }

                    current_X += 0.5f;
                    counter -= 1;
                }

                // Left
                if (!WithinRange(current_Z, left_Z, 0.1f))
                {
                    // With top_Z 3 and left_Z 2, rows at z 2.75 and 2.25 widen the next row to the
                    // left by 0.5, while rows at 1.75 and below narrow it. The 0.25 offset keeps a
                    // row from landing within 0.1 of a whole-number left_Z.
                    if (current_Z > left_Z)
                        initial_X -= 0.5f;
                    else if (current_Z < left_Z)
                        initial_X += 0.5f;
                }

                // Right
                if (!WithinRange(current_Z, right_Z, 0.1f))
                {
                    if (current_Z > right_Z)
                        final_X += 0.5f;
                    else if (current_Z < right_Z)
                        final_X -= 0.5f;
                }

                // Each pass moves down in z by one block.
                current_Z -= 0.5f;
                rowCounter -= 1;
            }
        }

        /// <summary>
        /// Straight wall stroke. Region 0 keeps x fixed at initial_X and spans z; any other region
        /// keeps z fixed at initial_Z and spans x. Both go through ModifyVertices_Straight.
        /// </summary>
        public void ModifyWalls(int region, float initial_X, float final_X, float initial_Z, float final_Z, bool remove)
        {

            if (region == 0) // Vertical
            {
                ModifyVertices_Straight(initial_X, initial_X, initial_Z, final_Z, remove);
            }
            else // Horizontal
            {
                ModifyVertices_Straight(initial_X, final_X, initial_Z, initial_Z, remove);
            }
        }

        /// <summary>
        /// Draws a diagonal wall as two parallel StepDiagonal chains after snapping both end points
        /// to grid indices. For each region, the second chain starts one row or column beside the
        /// first, uses the other shape of the pair (3 with 5, or 2 with 4), and has its end block
        /// shifted to match.
        /// </summary>
        public void ModifyWalls_Diagonal(int region, float initial_X, float final_X, float initial_Z, float final_Z, bool remove)
        {
            int initialIn_X = GetBlockIndex(initial_X);
            int initialIn_Z = GetRowIndex(initial_Z);

            int finalIn_X = GetBlockIndex(final_X);
            int finalIn_Z = GetRowIndex(final_Z);

            // Regions 0 to 7 choose the start offset, the shape pair and the direction (0, 2, 4 or
            // 6) passed to get_Neighbour; any other region does nothing.
            switch (region)
            {
                case 0: // Bottom Right

                    StepDiagonal(GetBlock(initialIn_X, initialIn_Z), 3, 0, GetBlock(finalIn_X, finalIn_Z), remove);

                    StepDiagonal(GetBlock(initialIn_X, initialIn_Z + 1), 5, 0, GetBlock(finalIn_X + 1, finalIn_Z), remove);

                    break;

                case 1: // Bottom Left

                    StepDiagonal(GetBlock(initialIn_X, initialIn_Z), 2, 2, GetBlock(finalIn_X, finalIn_Z), remove);

                    StepDiagonal(GetBlock(initialIn_X, initialIn_Z + 1), 4, 2, GetBlock(finalIn_X - 1, finalIn_Z), remove);

                    break;

                case 2: // Left Top

                    StepDiagonal(GetBlock(initialIn_X, initialIn_Z), 4, 2, GetBlock(finalIn_X, finalIn_Z), remove);

                    StepDiagonal(GetBlock(initialIn_X + 1, initialIn_Z), 2, 2, GetBlock(finalIn_X, finalIn_Z - 1), remove);

                    break;

                case 3: // Top Right

                    StepDiagonal(GetBlock(initialIn_X, initialIn_Z), 3, 4, GetBlock(finalIn_X + 1, finalIn_Z), remove);

                    StepDiagonal(GetBlock(initialIn_X + 1, initialIn_Z), 5, 4, GetBlock(finalIn_X, finalIn_Z + 1), remove);

                    break;

                case 4: // Top Left

                    StepDiagonal(GetBlock(initialIn_X, initialIn_Z), 5, 4, GetBlock(finalIn_X, finalIn_Z), remove);

                    StepDiagonal(GetBlock(initialIn_X, initialIn_Z - 1), 3, 4, GetBlock(finalIn_X - 1, finalIn_Z), remove);

                    break;

                case 5: // Right Bottom

                    StepDiagonal(GetBlock(initialIn_X, initialIn_Z), 4, 6, GetBlock(finalIn_X, finalIn_Z), remove);

                    StepDiagonal(GetBlock(initialIn_X, initialIn_Z - 1), 2, 6, GetBlock(finalIn_X - 1, finalIn_Z), remove);

                    break;

                case 6: // Right Top

                    StepDiagonal(GetBlock(initialIn_X, initialIn_Z), 2, 6, GetBlock(finalIn_X, finalIn_Z), remove);

                    StepDiagonal(GetBlock(initialIn_X - 1, initialIn_Z), 4, 6, GetBlock(finalIn_X, finalIn_Z + 1), remove);

                    break;

                case 7: // Right Bottom

                    StepDiagonal(GetBlock(initialIn_X, initialIn_Z), 5, 0, GetBlock(finalIn_X, finalIn_Z), remove);

                    StepDiagonal(GetBlock(initialIn_X - 1, initialIn_Z), 3, 0, GetBlock(finalIn_X, finalIn_Z - 1), remove);

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Recursively applies one shape along a chain. The current block gets the shape set or
        /// cleared; when adding, it also takes the level's materials, with false as the third
        /// argument, unlike the straight and outline paths. The walk then moves to the neighbour in
        /// the given direction, stopping after the first block that shares a column or row with the
        /// target, or at a null block.
        /// </summary>
        private void StepDiagonal(Block block, int value, int direction, Block target, bool remove)
        {
            if (block == null || target == null)
                return;

            if (remove)
            {
                block.SetVertices(value, false);
            }
            else
            {
                block.SetVertices(value, true);
                block.SetMaterial(FlooringKey, SidingKey, false);
            }

            if (block.ColumnIndex != target.ColumnIndex && block.RowIndex != target.RowIndex)
            {
                StepDiagonal(block.get_Neighbour(direction), value, direction, target, remove);
            }
        }

        //
        // Mesh
        //

        public void UpdateMesh()
        {
            // Full rebuild. CalculateMesh refills every section from the grid; each flooring
            // section is then shown and pushed to its mesh, and siding sections are pushed
            // likewise. CheckPieces deletes sections left with no vertices, and upper levels
            // rebuild the roof last so it uses the final grid.
            CalculateMesh();

            for (int i = 0; i < FlooringSections.Count; i++)
            {
                // On upper levels, a flooring section whose key is 1000000 runs CheckValid again,
                // refreshing ValidScale.
                if (!Foundation && FlooringSections[i].Material.Key == 1000000)
                    CheckValid();

                FlooringSections[i].Section.SetMeshDisplay(true);
                FlooringSections[i].Section.UpdateMesh();
            }

            for (int i = 0; i < SidingSections.Count; i++)
            {
                SidingSections[i].Section.UpdateMesh();
            }

            // Pruning comes after the mesh updates because it decides by each section's mesh
            // vertex count.
            CheckPieces();

            // ROOFING

            if (LevelIndex > 0)
                UpdateRoof();
        }

        /// <summary>
        /// Upper levels recompute interior flags first, since edits may have changed the grid; then
        /// every section's pending geometry is cleared and rebuilt. The foundation instead measures
        /// a depth once through LowestPoint and passes it to both of its passes.
        /// </summary>
        private void CalculateMesh()
        {
            if (!Foundation)
                ConfigureInterior();

            for (int i = 0; i < FlooringSections.Count; i++)
            {
                FlooringSections[i].Section.Clear();
            }

            for (int i = 0; i < SidingSections.Count; i++)
            {
                SidingSections[i].Section.Clear();
            }

            if (Foundation)
            {
                float depth = LowestPoint;

                CalculateMesh_FoundationFlooring(depth);
                CalculateMesh_FoundationSiding(depth);
            }
            else
            {
                CalculateMesh_Flooring();
                CalculateMesh_Siding();
            }

            // Area is recomputed from all rows on every pass rather than accumulated across
            // passes.
            Area = 0.0f;

            for (int i = 0; i < Rows.Count; i++)
            {
                Area += Rows[i].Area;
            }
        }

        /// <summary>
        /// Calculates mesh for faces with respect to block's value (case 0 - 5). Calculates UV for faces.
        /// </summary>
        private void CalculateMesh_Flooring()
        {
            // For each block: ensure a section exists for its top material, let the block refresh
            // itself through CheckBlock, then add a floor piece only when the value is positive
            // (solid or one of the diagonal shapes). Values 0 and -1 add nothing.
            for (int i = 0; i < Rows.Count; i++)
            {

                for (int j = 0; j < Rows[i].Blocks.Count; j++)
                {
                    Block block = GetBlock(j, i);
                    CheckMaterial(block.MaterialKey_Top);

                    block.CheckBlock();

                    if (block.Value > 0)
                    {
                        AddBlock(block.MaterialKey_Top, block);
                    }
                }
            }
        }

        /// <summary>
        /// Same as the upper-level flooring pass, except that each positive block also gets an
        /// underside piece at the given depth.
        /// </summary>
        private void CalculateMesh_FoundationFlooring(float depth)
        {
            for (int i = 0; i < Rows.Count; i++)
            {

                for (int j = 0; j < Rows[i].Blocks.Count; j++)
                {
                    Block block = GetBlock(j, i);
                    CheckMaterial(block.MaterialKey_Top);

                    block.CheckBlock();

                    if (block.Value > 0)
                    {
                        AddBlock(block.MaterialKey_Top, block);
                        AddBlockBottom(block.MaterialKey_Top, block, depth);
                    }
                }
            }
        }

        /// <summary>
        /// Adds foundation walls per block edge. A side of a solid block gets a wall when the
        /// neighbour there is null, empty, or a diagonal whose value fits that side. Each diagonal
        /// block also gets a wall along its slanted edge between two opposite corners, with no
        /// neighbour test. Walls use the block's key for that side, and the section is created on
        /// demand.
        /// </summary>
        private void CalculateMesh_FoundationSiding(float depth)
        {
            for (int i = 0; i < Rows.Count; i++)
            {

                for (int j = 0; j < Rows[i].Blocks.Count; j++)
                {
                    Block block = GetBlock(j, i);

                    Block neighbour = null;

                    switch (block.Value)
                    {
                        // EDGE ===============

                        case 1:

                            CheckMaterial(block.MaterialKey_1);
                            CheckMaterial(block.MaterialKey_3);
                            CheckMaterial(block.MaterialKey_5);
                            CheckMaterial(block.MaterialKey_7);

                            // Left

                            neighbour = block.Neighbour_1;
                            // Side-to-corner mapping used throughout: left edge Vertex_0 to
                            // Vertex_1, top Vertex_1 to Vertex_2, right Vertex_2 to Vertex_3,
                            // bottom Vertex_3 to Vertex_0.
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 2 || neighbour.Value == 3)
                            {
                                GetSidingSection(block.MaterialKey_1).Section.AddPiece_SidingDown(block.Vertex_0, block.Vertex_1, depth);
                            }

                            // Top

                            neighbour = block.Neighbour_3;
                            if (neighbour == null || block.Neighbour_3.IsEmpty ||
                                neighbour.Value == 3 || neighbour.Value == 4)
                            {
                                GetSidingSection(block.MaterialKey_3).Section.AddPiece_SidingDown(block.Vertex_1, block.Vertex_2, depth);
                            }

                            // Right

                            neighbour = block.Neighbour_5;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 4 || neighbour.Value == 5)
                            {
                                GetSidingSection(block.MaterialKey_5).Section.AddPiece_SidingDown(block.Vertex_2, block.Vertex_3, depth);
                            }

                            // Bottom

                            neighbour = block.Neighbour_7;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 2 || neighbour.Value == 5)
                            {
                                GetSidingSection(block.MaterialKey_7).Section.AddPiece_SidingDown(block.Vertex_3, block.Vertex_0, depth);
                            }

                            break;

                        // LEFT ===============

                        case 2:

                            CheckMaterial(block.MaterialKey_1);
                            CheckMaterial(block.MaterialKey_4);
                            CheckMaterial(block.MaterialKey_7);

                            // Left

                            neighbour = block.Neighbour_1;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 2 || neighbour.Value == 3)
                            {
                                GetSidingSection(block.MaterialKey_1).Section.AddPiece_SidingDown(block.Vertex_0, block.Vertex_1, depth);
                            }

                            // Bottom

                            neighbour = block.Neighbour_7;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 2 || neighbour.Value == 5)
                            {
                                GetSidingSection(block.MaterialKey_7).Section.AddPiece_SidingDown(block.Vertex_3, block.Vertex_0, depth);
                            }

                            // The slanted face for value 2 runs from Vertex_1 to Vertex_3; values
                            // 3, 4 and 5 use Vertex_2–Vertex_0, Vertex_3–Vertex_1 and
                            // Vertex_0–Vertex_2.
                            GetSidingSection(block.MaterialKey_4).Section.AddPiece_SidingDown(block.Vertex_1, block.Vertex_3, depth);

                            break;

                        // TOP ===============

                        case 3:

                            CheckMaterial(block.MaterialKey_1);
                            CheckMaterial(block.MaterialKey_3);
                            CheckMaterial(block.MaterialKey_6);

                            // Left

                            neighbour = block.Neighbour_1;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 2 || neighbour.Value == 3)
                            {
                                GetSidingSection(block.MaterialKey_1).Section.AddPiece_SidingDown(block.Vertex_0, block.Vertex_1, depth);
                            }

                            // Top

                            neighbour = block.Neighbour_3;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 3 || neighbour.Value == 4)
                            {
                                GetSidingSection(block.MaterialKey_3).Section.AddPiece_SidingDown(block.Vertex_1, block.Vertex_2, depth);
                            }

                            GetSidingSection(block.MaterialKey_6).Section.AddPiece_SidingDown(block.Vertex_2, block.Vertex_0, depth);

                            break;

                        // RIGHT ===============

                        case 4:

                            CheckMaterial(block.MaterialKey_0);
                            CheckMaterial(block.MaterialKey_3);
                            CheckMaterial(block.MaterialKey_7);

                            // Top

                            neighbour = block.Neighbour_3;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 3 || neighbour.Value == 4)
                            {
                                GetSidingSection(block.MaterialKey_3).Section.AddPiece_SidingDown(block.Vertex_1, block.Vertex_2, depth);
                            }

                            // Right

                            neighbour = block.Neighbour_5;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 4 || neighbour.Value == 5)
                            {
                                GetSidingSection(block.MaterialKey_5).Section.AddPiece_SidingDown(block.Vertex_2, block.Vertex_3, depth);
                            }

                            GetSidingSection(block.MaterialKey_0).Section.AddPiece_SidingDown(block.Vertex_3, block.Vertex_1, depth);

                            break;

                        // BOTTOM ===============

                        case 5:

                            CheckMaterial(block.MaterialKey_2);
                            CheckMaterial(block.MaterialKey_5);
                            CheckMaterial(block.MaterialKey_7);

                            // Right

                            neighbour = block.Neighbour_5;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 4 || neighbour.Value == 5)
                            {
                                GetSidingSection(block.MaterialKey_5).Section.AddPiece_SidingDown(block.Vertex_2, block.Vertex_3, depth);
                            }

                            // Bottom

                            neighbour = block.Neighbour_7;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 2 || neighbour.Value == 5)
                            {
                                GetSidingSection(block.MaterialKey_7).Section.AddPiece_SidingDown(block.Vertex_3, block.Vertex_0, depth);
                            }

                            GetSidingSection(block.MaterialKey_2).Section.AddPiece_SidingDown(block.Vertex_0, block.Vertex_2, depth);

                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Calculates mesh for faces with respect to block's value (case 0 - 5). Calculates UV for faces.
        /// </summary>
        private void CalculateMesh_Siding()
        {
            // Upper-level wall pass with the same edge and neighbour rules as the foundation
            // siding pass. Here each wall is a quad hanging 3.0 units below the block edge, and
            // UVs are set from the edge's two top corners right after the piece is added.
            for (int i = 0; i < Rows.Count; i++)
            {

                for (int j = 0; j < Rows[i].Blocks.Count; j++)
                {
                    Block block = GetBlock(j, i);

                    Block neighbour = null;

                    switch (block.Value)
                    {
                        // EDGE ===============

                        case 1:

                            CheckMaterial(block.MaterialKey_1);
                            CheckMaterial(block.MaterialKey_3);
                            CheckMaterial(block.MaterialKey_5);
                            CheckMaterial(block.MaterialKey_7);

                            // Left

                            neighbour = block.Neighbour_1;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 2 || neighbour.Value == 3)
                            {
                                // The corners are passed as top start, bottom start, top end,
                                // bottom end. For example, an edge from (0, 3, 0) to (0.5, 3, 0)
                                // gives a wall whose lower edge lies at y = 0.
                                GetSidingSection(block.MaterialKey_1).Section.AddPiece_Siding(block.Vertex_0, new Vector3(block.Vertex_0.x, block.Vertex_0.y - 3.0f, block.Vertex_0.z), block.Vertex_1, new Vector3(block.Vertex_1.x, block.Vertex_1.y - 3.0f, block.Vertex_1.z));
                                GetSidingSection(block.MaterialKey_1).Section.SetSidingUVs(block.Vertex_0, block.Vertex_1);
                            }

                            // Top

                            neighbour = block.Neighbour_3;
                            if (neighbour == null || block.Neighbour_3.IsEmpty ||
                                neighbour.Value == 3 || neighbour.Value == 4)
                            {
                                GetSidingSection(block.MaterialKey_3).Section.AddPiece_Siding(block.Vertex_1, new Vector3(block.Vertex_1.x, block.Vertex_1.y - 3.0f, block.Vertex_1.z), block.Vertex_2, new Vector3(block.Vertex_2.x, block.Vertex_2.y - 3.0f, block.Vertex_2.z));
                                GetSidingSection(block.MaterialKey_3).Section.SetSidingUVs(block.Vertex_1, block.Vertex_2);
                            }

                            // Right

                            neighbour = block.Neighbour_5;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 4 || neighbour.Value == 5)
                            {
                                GetSidingSection(block.MaterialKey_5).Section.AddPiece_Siding(block.Vertex_2, new Vector3(block.Vertex_2.x, block.Vertex_2.y - 3.0f, block.Vertex_2.z), block.Vertex_3, new Vector3(block.Vertex_3.x, block.Vertex_3.y - 3.0f, block.Vertex_3.z));
                                GetSidingSection(block.MaterialKey_5).Section.SetSidingUVs(block.Vertex_2, block.Vertex_3);
                            }

                            // Bottom

                            neighbour = block.Neighbour_7;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 2 || neighbour.Value == 5)
                            {
                                GetSidingSection(block.MaterialKey_7).Section.AddPiece_Siding(block.Vertex_3, new Vector3(block.Vertex_3.x, block.Vertex_3.y - 3.0f, block.Vertex_3.z), block.Vertex_0, new Vector3(block.Vertex_0.x, block.Vertex_0.y - 3.0f, block.Vertex_0.z));
                                GetSidingSection(block.MaterialKey_7).Section.SetSidingUVs(block.Vertex_3, block.Vertex_0);
                            }

                            break;

                        // LEFT ===============

                        case 2:

                            CheckMaterial(block.MaterialKey_1);
                            CheckMaterial(block.MaterialKey_4);
                            CheckMaterial(block.MaterialKey_7);

                            // Left

                            neighbour = block.Neighbour_1;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 2 || neighbour.Value == 3)
                            {
                                GetSidingSection(block.MaterialKey_1).Section.AddPiece_Siding(block.Vertex_0, new Vector3(block.Vertex_0.x, block.Vertex_0.y - 3.0f, block.Vertex_0.z), block.Vertex_1, new Vector3(block.Vertex_1.x, block.Vertex_1.y - 3.0f, block.Vertex_1.z));
                                GetSidingSection(block.MaterialKey_1).Section.SetSidingUVs(block.Vertex_0, block.Vertex_1);
                            }

                            // Bottom

                            neighbour = block.Neighbour_7;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 2 || neighbour.Value == 5)
                            {
                                GetSidingSection(block.MaterialKey_7).Section.AddPiece_Siding(block.Vertex_3, new Vector3(block.Vertex_3.x, block.Vertex_3.y - 3.0f, block.Vertex_3.z), block.Vertex_0, new Vector3(block.Vertex_0.x, block.Vertex_0.y - 3.0f, block.Vertex_0.z));
                                GetSidingSection(block.MaterialKey_7).Section.SetSidingUVs(block.Vertex_3, block.Vertex_0);
                            }

                            // The slanted wall is added without a neighbour test, so every value-2
                            // block on an upper level gets one; values 3 to 5 do the same for
                            // their own diagonals.
                            GetSidingSection(block.MaterialKey_4).Section.AddPiece_Siding(block.Vertex_1, new Vector3(block.Vertex_1.x, block.Vertex_1.y - 3.0f, block.Vertex_1.z), block.Vertex_3, new Vector3(block.Vertex_3.x, block.Vertex_3.y - 3.0f, block.Vertex_3.z));
                            GetSidingSection(block.MaterialKey_4).Section.SetSidingUVs(block.Vertex_1, block.Vertex_3);

                            break;

                        // TOP ===============

                        case 3:

                            CheckMaterial(block.MaterialKey_1);
                            CheckMaterial(block.MaterialKey_3);
                            CheckMaterial(block.MaterialKey_6);

                            // Left

                            neighbour = block.Neighbour_1;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 2 || neighbour.Value == 3)
                            {
                                GetSidingSection(block.MaterialKey_1).Section.AddPiece_Siding(block.Vertex_0, new Vector3(block.Vertex_0.x, block.Vertex_0.y - 3.0f, block.Vertex_0.z), block.Vertex_1, new Vector3(block.Vertex_1.x, block.Vertex_1.y - 3.0f, block.Vertex_1.z));
                                GetSidingSection(block.MaterialKey_1).Section.SetSidingUVs(block.Vertex_0, block.Vertex_1);
                            }

                            // Top

                            neighbour = block.Neighbour_3;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 3 || neighbour.Value == 4)
                            {
                                GetSidingSection(block.MaterialKey_3).Section.AddPiece_Siding(block.Vertex_1, new Vector3(block.Vertex_1.x, block.Vertex_1.y - 3.0f, block.Vertex_1.z), block.Vertex_2, new Vector3(block.Vertex_2.x, block.Vertex_2.y - 3.0f, block.Vertex_2.z));
                                GetSidingSection(block.MaterialKey_3).Section.SetSidingUVs(block.Vertex_1, block.Vertex_2);
                            }

                            GetSidingSection(block.MaterialKey_6).Section.AddPiece_Siding(block.Vertex_2, new Vector3(block.Vertex_2.x, block.Vertex_2.y - 3.0f, block.Vertex_2.z), block.Vertex_0, new Vector3(block.Vertex_0.x, block.Vertex_0.y - 3.0f, block.Vertex_0.z));
                            GetSidingSection(block.MaterialKey_6).Section.SetSidingUVs(block.Vertex_2, block.Vertex_0);

                            break;

                        // RIGHT ===============

                        case 4:

                            CheckMaterial(block.MaterialKey_0);
                            CheckMaterial(block.MaterialKey_3);
                            CheckMaterial(block.MaterialKey_5);

                            // Top

                            neighbour = block.Neighbour_3;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 3 || neighbour.Value == 4)
                            {
                                GetSidingSection(block.MaterialKey_3).Section.AddPiece_Siding(block.Vertex_1, new Vector3(block.Vertex_1.x, block.Vertex_1.y - 3.0f, block.Vertex_1.z), block.Vertex_2, new Vector3(block.Vertex_2.x, block.Vertex_2.y - 3.0f, block.Vertex_2.z));
                                GetSidingSection(block.MaterialKey_3).Section.SetSidingUVs(block.Vertex_1, block.Vertex_2);
                            }

                            // Right

                            neighbour = block.Neighbour_5;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 4 || neighbour.Value == 5)
                            {
                                GetSidingSection(block.MaterialKey_5).Section.AddPiece_Siding(block.Vertex_2, new Vector3(block.Vertex_2.x, block.Vertex_2.y - 3.0f, block.Vertex_2.z), block.Vertex_3, new Vector3(block.Vertex_3.x, block.Vertex_3.y - 3.0f, block.Vertex_3.z));
                                GetSidingSection(block.MaterialKey_5).Section.SetSidingUVs(block.Vertex_2, block.Vertex_3);
                            }

                            GetSidingSection(block.MaterialKey_0).Section.AddPiece_Siding(block.Vertex_3, new Vector3(block.Vertex_3.x, block.Vertex_3.y - 3.0f, block.Vertex_3.z), block.Vertex_1, new Vector3(block.Vertex_1.x, block.Vertex_1.y - 3.0f, block.Vertex_1.z));
                            GetSidingSection(block.MaterialKey_0).Section.SetSidingUVs(block.Vertex_3, block.Vertex_1);

                            break;

                        // BOTTOM ===============

                        case 5:

                            CheckMaterial(block.MaterialKey_2);
                            CheckMaterial(block.MaterialKey_5);
                            CheckMaterial(block.MaterialKey_7);

                            // Right

                            neighbour = block.Neighbour_5;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 4 || neighbour.Value == 5)
                            {
                                GetSidingSection(block.MaterialKey_5).Section.AddPiece_Siding(block.Vertex_2, new Vector3(block.Vertex_2.x, block.Vertex_2.y - 3.0f, block.Vertex_2.z), block.Vertex_3, new Vector3(block.Vertex_3.x, block.Vertex_3.y - 3.0f, block.Vertex_3.z));
                                GetSidingSection(block.MaterialKey_5).Section.SetSidingUVs(block.Vertex_2, block.Vertex_3);
                            }

                            // Bottom

                            neighbour = block.Neighbour_7;
                            if (neighbour == null || neighbour.IsEmpty ||
                                neighbour.Value == 2 || neighbour.Value == 5)
                            {
                                GetSidingSection(block.MaterialKey_7).Section.AddPiece_Siding(block.Vertex_3, new Vector3(block.Vertex_3.x, block.Vertex_3.y - 3.0f, block.Vertex_3.z), block.Vertex_0, new Vector3(block.Vertex_0.x, block.Vertex_0.y - 3.0f, block.Vertex_0.z));
                                GetSidingSection(block.MaterialKey_7).Section.SetSidingUVs(block.Vertex_3, block.Vertex_0);
                            }

                            GetSidingSection(block.MaterialKey_2).Section.AddPiece_Siding(block.Vertex_0, new Vector3(block.Vertex_0.x, block.Vertex_0.y - 3.0f, block.Vertex_0.z), block.Vertex_2, new Vector3(block.Vertex_2.x, block.Vertex_2.y - 3.0f, block.Vertex_2.z));
                            GetSidingSection(block.MaterialKey_2).Section.SetSidingUVs(block.Vertex_0, block.Vertex_2);

                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the list to search from the key's range: 1000000–1099999 searches flooring
        /// sections and 1100000–1199999 searches siding sections. Keys outside both ranges are
        /// never reported as contained.
        /// </summary>
        private bool Contains(int key)
        {

            if (key >= 1000000 && key < 1100000)
            {
                for (int i = 0; i < FlooringSections.Count; i++)
                {
                    if (FlooringSections[i].Material.Key == key)
                        return true;
                }
            }
            else if (key >= 1100000 && key < 1200000)
            {
                for (int i = 0; i < SidingSections.Count; i++)
                {
                    if (SidingSections[i].Material.Key == key)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Flooring is recognised purely by key range. Callers such as CheckMaterial, GetMaterial
        /// and SetMaterial treat every other key as siding.
        /// </summary>
        private bool IsFlooring(int key)
        {

            if (key >= 1000000 && key < 1100000)
                return true;

            return false;
        }

        /// <summary>
        /// Checks against each row's actual length, so rows of different lengths are handled;
        /// negative indices return false.
        /// </summary>
        public bool InRange(int index, int rowIndex)
        {
            if (rowIndex >= 0 && rowIndex < Rows.Count)
            {
                if (index >= 0 && index < Rows[rowIndex].Blocks.Count)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A level counts as relevant once any flooring section holds at least one vertex; siding
        /// is not considered.
        /// </summary>
        public bool IsRelevant()
        {
            for (int i = 0; i < FlooringSections.Count; i++)
            {
                if (FlooringSections[i].Section.Mesh.UnityMesh.vertexCount > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes flooring and siding sections whose meshes have no vertices, but keeps the
        /// section for the active key and skips a list that holds a single section. Removing shifts
        /// later entries, so each scan repeats until a full pass removes nothing.
        /// </summary>
        public void CheckPieces()
        {
            // FLOORING

            if (FlooringSections.Count > 1)
            {
                bool keepGoing = true;

                while (keepGoing)
                {
                    keepGoing = false;

                    for (int i = 0; i < FlooringSections.Count; i++)
                    {
                        if (i != FlooringKey)
                        {
                            if (FlooringSections[i].Section.Mesh.UnityMesh.vertexCount <= 0)
                            {
                                SectionData toDestroy = FlooringSections[i];

                                if (toDestroy.Material.Key != FlooringKey)
                                {
                                    FlooringSections.Remove(toDestroy);
                                    // Unity defers GameObject.Destroy to the end of the frame,
                                    // while the SectionData leaves the list immediately.
                                    GameObject.Destroy(toDestroy.Section.gameObject);
                                    keepGoing = true;
                                }

                            }
                        }
                    }
                }
            }

            if (SidingSections.Count > 1)
            {
                bool keepGoing = true;

                while (keepGoing)
                {
                    keepGoing = false;

                    for (int i = 0; i < SidingSections.Count; i++)
                    {
                        if (SidingSections[i].Section.Mesh.UnityMesh.vertexCount <= 0)
                        {
                            SectionData toDestroy = SidingSections[i];

                            if (toDestroy.Material.Key != SidingKey)
                            {
                                // Remove from List

                                SidingSections.Remove(toDestroy);

                                // Destroy GameObject

                                GameObject.Destroy(toDestroy.Section.gameObject);

                                // Continue Loop

                                keepGoing = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ensures a section exists for a key before geometry is added to it. A missing key in the
        /// flooring range creates a flooring section; any other missing key creates a siding
        /// section.
        /// </summary>
        private void CheckMaterial(int key)
        {
            if (!Contains(key))
            {
                if (IsFlooring(key))
                    Create_Flooring(key);
                else
                    Create_Siding(key);
            }
        }

        /// <summary>
        /// Inclusive band test. For example, value 0.75 against compare 0.5 with range 0.25 is
        /// true, since the difference of 0.25 lies exactly on the edge.
        /// </summary>
        public bool WithinRange(float value, float compare, float range)
        {
            float dif = value - compare;

            return dif >= -range && dif <= range;
        }

        /// <summary>
        /// Returns a [column,row] array of block values, sized from row 0's length; cells that a
        /// shorter row lacks stay 0.
        /// </summary>
        public int[,] GetLevelInformation()
        {
            int[,] values = new int[Rows[0].Blocks.Count, Rows.Count];

            for (int i = 0; i < Rows.Count; i++)
            {

                for (int j = 0; j < Rows[i].Blocks.Count; j++)
                {
                    if (InRange(j, i))
                    {
                        values[j, i] = GetBlock(j, i).Value;
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Returns null instead of throwing for out-of-range indices. StepDiagonal,
        /// RepositionBlocks and LinearFill's start all depend on that null.
        /// </summary>
        public Block GetBlock(int index, int rowIndex)
        {
            if (InRange(index, rowIndex))
            {
                return Rows[rowIndex].Blocks[index];
            }

            return null;
        }

        /// <summary>
        /// Linear scan in row order: the first block whose bounds contain the point is returned,
        /// and null means no block matched.
        /// </summary>
        public Block GetBlockAt(float point_X, float point_Z, bool includeInvalid)
        {
            for (int i = 0; i < Rows.Count; i++)
            {

                for (int j = 0; j < Rows[i].Blocks.Count; j++)
                {

                    if (InRange(j, i))
                    {
                        if (GetBlock(j, i).WithinBounds(point_X, point_Z, includeInvalid))
                        {
                            return GetBlock(j, i);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Find-or-create. When no section has the key, Create_Flooring(key) adds one and the
        /// recursive call finds it; this depends on the created section's material key equalling
        /// the requested key.
        /// </summary>
        private SectionData GetFlooringSection(int key)
        {
            for (int i = 0; i < FlooringSections.Count; i++)
            {
                if (FlooringSections[i].Material.Key == key)
                    return FlooringSections[i];
            }

            Create_Flooring(key);

            return GetFlooringSection(key);
        }

        /// <summary>
        /// Siding counterpart of GetFlooringSection, used by both wall passes to obtain a section
        /// for each side's key.
        /// </summary>
        private SectionData GetSidingSection(int key)
        {

            for (int i = 0; i < SidingSections.Count; i++)
            {
                if (SidingSections[i].Material.Key == key)
                    return SidingSections[i];
            }

            Create_Siding(key);

            return GetSidingSection(key);
        }

        /// <summary>
        /// Snaps a world x to a column using row 0's block centres. Values before the first centre
        /// give 0 and values past the last give the last index; otherwise the first centre within
        /// 0.25 wins. With centres 0.0, 0.5 and 1.0, x 0.6 gives 1, and x 0.75, midway between two
        /// centres, also gives 1 because the earlier match wins.
        /// </summary>
        public int GetBlockIndex(float value)
        {
            // Check if value is within bounds

            if (value < Rows[0].Blocks[0].Center.x)
            {
                return 0;
            }
            else if (value > Rows[0].Blocks[Rows[0].Blocks.Count - 1].Center.x)
            {
                return Rows[0].Blocks.Count - 1;
            }

            // Check over all

            for (int i = 0; i < Rows[0].Blocks.Count; i++)
            {
                if (WithinRange(Rows[0].Blocks[i].Center.x, value, 0.25f))
                {
                    return i;
                }
            }

            // Return for failure

            return 0;
        }

        /// <summary>
        /// Same snapping for z, using the first block of each row; values past the last row's
        /// centre give the last row index.
        /// </summary>
        public int GetRowIndex(float value)
        {
            // Check if value is within bounds

            if (value < Rows[0].Blocks[0].Center.z)
            {
                return 0;
            }
            else if (value > Rows[Rows.Count - 1].Blocks[0].Center.z)
            {
                return Rows.Count - 1;
            }

            // Check over all

            for (int i = 0; i < Rows.Count; i++)
            {
                if (WithinRange(Rows[i].Blocks[0].Center.z, value, 0.25f))
                {
                    return i;
                }
            }

            // Return for failure

            return 0;
        }

        /// <summary>
        /// Total vertex count over flooring sections when countFloor is true, otherwise over siding
        /// sections.
        /// </summary>
        public int GetVertexCount(bool countFloor)
        {

            int count = 0;

            if (countFloor)
            {
                for (int i = 0; i < FlooringSections.Count; i++)
                {
                    count += FlooringSections[i].Section.Mesh.UnityMesh.vertexCount;
                }
            }
            else
            {
                for (int i = 0; i < SidingSections.Count; i++)
                {
                    count += SidingSections[i].Section.Mesh.UnityMesh.vertexCount;
                }
            }

            return count;
        }

        /// <summary>
        /// Prefers the material instance held by this level's sections, and falls back to
        /// DataManager.GetData(key) when no section uses the key.
        /// </summary>
        public Items.Data GetMaterial(int key)
        {
            if (Contains(key))
            {
                if (IsFlooring(key))
                {
                    for (int i = 0; i < FlooringSections.Count; i++)
                    {
                        if (FlooringSections[i].Material.Key == key)
                            return FlooringSections[i].Material;
                    }
                }
                else
                {
                    for (int i = 0; i < SidingSections.Count; i++)
                    {
                        if (SidingSections[i].Material.Key == key)
                            return SidingSections[i].Material;
                    }
                }
            }

            return Brivenex.Data.DataManager.GetData(key);
        }

        public float GetArea()
        {
            return Area;
        }

        /// <summary>
        /// Sums row values and item values as floats, then floors once. For example, rows worth
        /// 10.6 and items worth 4.7 give 15.3, returned as 15.
        /// </summary>
        public int GetValue()
        {
            float count = 0.0f;

            for (int i = 0; i < Rows.Count; i++)
            {
                count += Rows[i].GetValue();
            }

            for (int i = 0; i < Items.Count; i++)
            {
                count += Items[i].Value;
            }

            return Mathf.FloorToInt(count);
        }

        /// <summary>
        /// Collects only items of type DOORS, keeping their list order.
        /// </summary>
        public Items.DesignData[] GetEntrances()
        {
            List<Items.DesignData> entrances = new List<Items.DesignData>();

            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].ItemType == ItemType.DOORS)
                    entrances.Add(Items[i]);
            }

            return entrances.ToArray();
        }

        /// <summary>
        /// Needs at least one element: with an empty array, values[0] throws
        /// IndexOutOfRangeException.
        /// </summary>
        public float GetGreatest(float[] values)
        {
            float value = values[0];

            for (int i = 1; i < values.Length; i++)
            {
                if (value < values[i])
                    value = values[i];
            }

            return value;
        }

        /// <summary>
        /// Same precondition as GetGreatest, keeping the smallest value instead.
        /// </summary>
        public float GetLowest(float[] values)
        {
            float value = values[0];

            for (int i = 1; i < values.Length; i++)
            {
                if (value > values[i])
                    value = values[i];
            }

            return value;
        }

        /// <summary>
        /// Copies Rows into a [column,row] array sized from row 0. The Block objects are shared
        /// rather than cloned, which lets RepositionBlocks clear Rows and still read the old
        /// blocks.
        /// </summary>
        private Block[,] GetBlockArray()
        {
            int height = Rows.Count;
            int width = Rows[0].Blocks.Count;

            Block[,] blocks = new Block[width, height];

            // Row

            for (int i = 0; i < Rows.Count; i++)
            {
                Block[] array = Rows[i].Blocks.ToArray();

                for (int j = 0; j < Rows[i].Blocks.Count; j++)
                {
                    blocks[j, i] = array[j];
                }
            }

            return blocks;
        }

        /// <summary>
        /// Maps a change between two rotation indices to 0 (quarter turn clockwise), 1 (quarter
        /// turn counter-clockwise) or 2 (half turn). Each step up by one counts as clockwise, so
        /// 0→1, 1→2, 2→3 and 3→0 all give 0. Equal indices, or values outside 0 to 3, give -1,
        /// which leaves the grid order and item transforms unturned.
        /// </summary>
        private int GetRotationState(int from, int to)
        {
            int rotationState = -1;

            if (from == 0)
            {
                if (to == 1)
                {
                    rotationState = 0; // CW
                }
                else if (to == 2)
                {
                    rotationState = 2; // 180
                }
                else if (to == 3)
                {
                    rotationState = 1; // CCW;
                }
            }
            else if (from == 1)
            {
                if (to == 0)
                {
                    rotationState = 1; // CCW
                }
                else if (to == 2)
                {
                    rotationState = 0; // CW
                }
                else if (to == 3)
                {
                    rotationState = 2; // 180
                }
            }
            else if (from == 2)
            {
                if (to == 0)
                {
                    rotationState = 2; // 180
                }
                else if (to == 1)
                {
                    rotationState = 1; // CCW
                }
                else if (to == 3)
                {
                    rotationState = 0; // CW
                }
            }
            else if (from == 3)
            {
                if (to == 0)
                {
                    rotationState = 0; // CW 
                }
                else if (to == 1)
                {
                    rotationState = 2; // 180
                }
                else if (to == 2)
                {
                    rotationState = 1; // CCW
                }
            }

            return rotationState;
        }

        /// <summary>
        /// Casts a ray straight down from each corner of every positive-value block, using layer
        /// mask 256, and returns the longest hit distance, starting from 1.0. Hits of 0.4 and 1.7
        /// give 1.7; with no hits, or only hits shorter than 1.0, the result is 1.0. Rays that hit
        /// nothing are ignored.
        /// </summary>
        private float LowestPoint
        {
            get
            {
                float lowest = 1.0f;

                for (int i = 0; i < Rows.Count; i++)
                {
                    for (int j = 0; j < Rows[i].Blocks.Count; j++)
                    {
                        Block block = GetBlock(j, i);

                        if (block.Value > 0)
                        {
                            RaycastHit hit;

                            if (Physics.Raycast(block.World_Vertex_0, Vector3.down, out hit, Mathf.Infinity, 256))
                            {
                                if (hit.distance > lowest)
                                    lowest = hit.distance;
                            }

                            if (Physics.Raycast(block.World_Vertex_1, Vector3.down, out hit, Mathf.Infinity, 256))
                            {
                                if (hit.distance > lowest)
                                    lowest = hit.distance;
                            }

                            if (Physics.Raycast(block.World_Vertex_2, Vector3.down, out hit, Mathf.Infinity, 256))
                            {
                                if (hit.distance > lowest)
                                    lowest = hit.distance;
                            }

                            if (Physics.Raycast(block.World_Vertex_3, Vector3.down, out hit, Mathf.Infinity, 256))
                            {
                                if (hit.distance > lowest)
                                    lowest = hit.distance;
                            }
                        }
                    }
                }

                return lowest;
            }
        }

        /// <summary>
        /// Enable or disable the colliders attached to the levels.
        /// </summary>
        /// <param name="state">State.</param>
        public void SetCollider(bool state)
        {
            // Applies to both section lists; the roof and items are not touched.
            for (int i = 0; i < FlooringSections.Count; i++)
            {
                FlooringSections[i].Section.SetCollider(state);
            }

            for (int i = 0; i < SidingSections.Count; i++)
            {
                SidingSections[i].Section.SetCollider(state);
            }
        }

        /// <summary>
        /// Changes only the active key and the design's material selector. No existing block is
        /// modified here, so the new key applies to later edits.
        /// </summary>
        public void SetMaterial(int key)
        {
            if (IsFlooring(key))
            {
                FlooringKey = key;

                Design.Instance.Materials.SetFlooring(FlooringKey);
            }
            else
            {
                SidingKey = key;

                Design.Instance.Materials.SetSiding(SidingKey);
            }
        }

        /// <summary>
        /// Adds the block to the first flooring section with the key. If no section has it, nothing
        /// is added, which is why the flooring passes call CheckMaterial first.
        /// </summary>
        private void AddBlock(int key, Block block)
        {

            for (int i = 0; i < FlooringSections.Count; i++)
            {
                if (FlooringSections[i].Material.Key == key)
                {
                    FlooringSections[i].Section.AddPiece_Flooring(block);
                    return;
                }
            }
        }

        /// <summary>
        /// Underside counterpart of AddBlock, with the same first-match and no-match behaviour.
        /// </summary>
        private void AddBlockBottom(int key, Block block, float depth)
        {

            for (int i = 0; i < FlooringSections.Count; i++)
            {
                if (FlooringSections[i].Material.Key == key)
                {
                    FlooringSections[i].Section.AddPiece_FlooringBottom(block, depth);
                    return;
                }
            }
        }

        /// <summary>
        /// Adopts an item that has already been placed. It is reparented under Container, its data
        /// and transform are recorded in Items for saving, it is put on layer 28 and its appear
        /// animation starts. A null item is ignored.
        /// </summary>
        public void AddItem(Items.Design item)
        {
            if (item != null)
            {
                item.transform.parent = Container;

                Items.DesignData designData = new Items.DesignData(LevelIndex, item.Data, item.transform);
                Items.Add(designData);

                item.gameObject.layer = 28;

                item.AnimateIn(new Vector3(0.75f, 0.75f));
            }
        }

        /// <summary>
        /// Same as the AddItem above, but the recorded DesignData also carries the staircase
        /// configuration, which AddStaircase later uses to rebuild it.
        /// </summary>
        public void AddStaircase(Items.Design item, Items.Staircase.Staircase staircase)
        {
            if (item != null)
            {
                item.transform.parent = Container;

                Items.DesignData designData = new Items.DesignData(LevelIndex, item.Data, staircase, item.transform);
                Items.Add(designData);

                item.gameObject.layer = 28;

                item.AnimateIn(new Vector3(0.0f, 1.0f, 1.0f));
            }
        }

        /// <summary>
        /// Finds the saved entry whose DesignItem is this item's GameObject, starts the item's exit
        /// animation and removes only that first matching entry. Returns false for a null item or
        /// when no entry matches.
        /// </summary>
        public bool RemoveItem(Items.Item item)
        {
            if (item != null)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].DesignItem == item.gameObject)
                    {
                        item.AnimateOut(new Vector3(0.25f, 0.75f));
                        Items.Remove(Items[i]);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Re-creates a saved item. Its prefab is loaded from Resources by path and instantiated
        /// under Container, then placed with the stored transform turned by rotationState. The
        /// instance and its bounds are then recorded back into the DesignData.
        /// </summary>
        private void AddItem(int rotationState, Items.DesignData designData)
        {
            Items.Design item = Object.Instantiate(Resources.Load(designData.Path, typeof(Items.Design))) as Items.Design;

            item.transform.parent = Container;

            item.Initialize(designData);

            Vector3 pos;

            // A clockwise quarter turn maps (x, z) to (z, -x) and adds 90° of yaw. For example,
            // stored x 2, z 1 becomes x 1, z -2.
            if (rotationState == 0) // CW
            {
                // POS

                pos = designData.LocalPosition;

                pos.x = designData.LocalPosition_Z;
                pos.z = -1 * designData.LocalPosition_X;

                item.transform.localPosition = pos;

                // ROT

                pos = designData.LocalRotation;

                pos.y += 90.0f;

                item.transform.localEulerAngles = pos;

                // SCALE

                item.transform.localScale = designData.Scale;
            }
            else if (rotationState == 1) // CCW
            {
                // A counter-clockwise quarter turn maps (x, z) to (-z, x) and subtracts 90° of
                // yaw. For example, stored x 2, z 1 becomes x -1, z 2.
                pos = designData.LocalPosition;

                pos.x = -1 * designData.LocalPosition_Z;
                pos.z = designData.LocalPosition_X;

                item.transform.localPosition = pos;

                pos = designData.LocalRotation;

                pos.y -= 90.0f;

                item.transform.localEulerAngles = pos;

                // SCALE

                item.transform.localScale = designData.Scale;
            }
            else if (rotationState == 2) // 180
            {
                // POS

                pos = designData.LocalPosition;

                // A half turn negates x and z and adds 180° of yaw, so (2, 1) becomes (-2, -1).
                if (UnitRotation == 0 || UnitRotation == 2)
                {
                    pos.x = -1 * pos.x;
                    pos.z = -1 * pos.z;
                }
                else
                {
                    pos.x = -1 * pos.x;
                    pos.z = -1 * pos.z;
                }

                item.transform.localPosition = pos;

                // ROT

                pos = designData.LocalRotation;

                pos.y += 180.0f;

                item.transform.localEulerAngles = pos;

                // SCALE

                item.transform.localScale = designData.Scale;
            }
            else // 0
            {
                // POS IN LEVEL READ

                item.transform.localPosition = designData.LocalPosition;
                item.transform.localEulerAngles = designData.LocalRotation;

                // SCALE

                item.transform.localScale = designData.Scale;
            }

            // Layer and bookkeeping follow the final transform, so SetBounds and UpdateWorldData
            // capture the placed position. A rotation state of -1 reaches the untouched branch
            // above.
            item.gameObject.layer = 28;

            designData.DesignItem = item.gameObject;
            designData.SetBounds(item.transform);
            designData.UpdateWorldData();
        }

        /// <summary>
        /// Rebuilds a saved staircase procedurally rather than from a prefab. An empty object is
        /// placed with the same rotation rules as AddItem. A temporary Staircase component
        /// regenerates its sections from the saved count and states, and a Design component is
        /// added to carry the item data. The Staircase component and its Mesh are destroyed at the
        /// end.
        /// </summary>
        private void AddStaircase(int rotationState, Items.DesignData designData)
        {
            GameObject obj = new GameObject(designData.Name);
            obj.transform.parent = Container;

            // TRS

            Vector3 pos;

            if (rotationState == 0) // CW
            {
                // POS

                pos = designData.LocalPosition;

                pos.x = designData.LocalPosition_Z;
                pos.z = -1 * designData.LocalPosition_X;

                obj.transform.localPosition = pos;

                // ROT

                pos = designData.LocalRotation;

                pos.y += 90.0f;

                obj.transform.localEulerAngles = pos;

                // SCALE

                obj.transform.localScale = designData.Scale;
            }
            else if (rotationState == 1) // CCW
            {
                pos = designData.LocalPosition;

                pos.x = -1 * designData.LocalPosition_Z;
                pos.z = designData.LocalPosition_X;

                obj.transform.localPosition = pos;

                pos = designData.LocalRotation;

                pos.y -= 90.0f;

                obj.transform.localEulerAngles = pos;

                // SCALE

                obj.transform.localScale = designData.Scale;
            }
            else if (rotationState == 2) // 180
            {
                // POS

                pos = designData.LocalPosition;

                if (UnitRotation == 0 || UnitRotation == 2)
                {
                    pos.x = -1 * pos.x;
                    pos.z = -1 * pos.z;
                }
                else
                {
                    pos.x = -1 * pos.x;
                    pos.z = -1 * pos.z;
                }

                obj.transform.localPosition = pos;

                // ROT

                pos = designData.LocalRotation;

                pos.y += 180.0f;

                obj.transform.localEulerAngles = pos;

                // SCALE

                obj.transform.localScale = designData.Scale;
            }
            else // 0
            {
                // POS IN LEVEL READ

                obj.transform.localPosition = designData.LocalPosition;
                obj.transform.localEulerAngles = designData.LocalRotation;

                // SCALE

                obj.transform.localScale = designData.Scale;
            }

            Items.Staircase.Staircase item = obj.AddComponent(typeof(Items.Staircase.Staircase)) as Items.Staircase.Staircase;

            item.Initialize();

            int count = designData.Staircase_ActiveCount; // Count is 1 - 4

            item.ActiveCount = count;
            item.DiagonalState = designData.Staircase_DiagonalState;
            item.LeftState = designData.Staircase_LeftState;
            item.RightState = designData.Staircase_RightState;

            // Each section is created from the saved path and name and completed before the next
            // one, so Sections[i] exists when it is indexed.
            for (int i = 0; i < count; i++)
            {
                item.Create(designData.Path, designData.Name);
                item.Sections[i].Complete();
            }

            // Non-diagonal stairs clear the shared stair mesh and merge every section's geometry
            // into it; diagonal stairs only receive the material.
            if (!item.DiagonalState)
            {
                item.SetStairMesh(item.Mesh, item.Material);
                item.Mesh.Clear();

                for (int i = 0; i < count; i++)
                {
                    item.Mesh.CalculateMesh(item.Sections[i].transform, item.Sections[i].transform.localPosition);
                }

                item.Mesh.UpdateMesh();
            }
            else
            {
                item.Mesh.SetMaterial(item.Material);
            }

            item.gameObject.layer = 28;

            Items.Design designItem = obj.AddComponent(typeof(Items.Design)) as Items.Design;
            designItem.Initialize(designData);

            designData.DesignItem = designItem.gameObject;
            designData.SetBounds(designItem.transform);
            designData.UpdateWorldData();

            // REMOVE ALL ITEM ARTIFACTS

            ItemCollider[] colliders = designItem.GetComponentsInChildren<ItemCollider>(true);

            // Colliders are pointed at the Design component before the Staircase component is
            // destroyed below.
            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].Parent = designItem;
            }

            Object.Destroy(item.Mesh);
            Object.Destroy(item);
        }

        /// <summary>
        /// When the reticle is painting with a paint mesh and is either positioning or not flagged
        /// to update the roof, the roof is only cleared. In every other case, including a missing
        /// design or reticle, it is regenerated from RoofData. Nothing happens when RoofData is
        /// null.
        /// </summary>
        private void UpdateRoof()
        {
            if (RoofData != null)
            {
                if (Design.Instance != null && Design.Instance.Reticle != null &&
                    Design.Instance.Reticle.State == Reticle.State.PAINT && Design.Instance.Reticle.PaintMesh != null)
                {
                    if (Design.Instance.Reticle.Positioning || !Design.Instance.Reticle.UpdateRoof)
                    {
                        if (Roof != null)
                            Roof.Clear();
                    }
                    else
                    {
                        UpdateRoof(RoofData);
                    }
                }
                else
                {
                    UpdateRoof(RoofData);
                }
            }
        }

        /// <summary>
        /// Regenerates the roof. It clears the roof, resets block markers, asks the roof utility
        /// for outline point sets from the rows, generates roof geometry for each valid outline and
        /// builds once at the end. It does nothing when no roof component exists.
        /// </summary>
        public void UpdateRoof(Roof.Data data)
        {
            if (Roof == null)
                return;

            Roof.Clear();

            // Also sets Interior to true on every block, replacing the flags ConfigureInterior
            // produced until an upper level's next mesh pass recomputes them.
            SetUnvisited(true);

            Roof.Utility utility = new Roof.Utility();

            Roof.Points[] outsidePoints = utility.GetOutsidePoints(Rows.ToArray(), 1000000);

            for (int i = 0; i < outsidePoints.Length; i++)
            {
                if (outsidePoints[i].IsValid())
                {
                    Roof.Generate(data, outsidePoints[i].Vertices);
                }
            }

            Roof.Build();
        }

        /// <summary>
        /// Rebuilds the roof from the stored settings, without the reticle checks of the
        /// parameterless UpdateRoof.
        /// </summary>
        public void ResetRoof()
        {
            UpdateRoof(RoofData);
        }

        /// <summary>
        /// Copies the new settings into the existing RoofData, which must not be null, and then
        /// runs the reticle-aware rebuild.
        /// </summary>
        public void UpdateRoofDesign(Roof.Data data)
        {
            RoofData.SetData(data);

            UpdateRoof();
        }

        /// <summary>
        /// Reorders the block array for the rotation change, then calls Rotate on every block with
        /// the same state so each block's own orientation data follows. A state of -1 leaves the
        /// array order as it is.
        /// </summary>
        private Block[,] Rotate(int from, int to, Block[,] blocks)
        {
            int rotationState = GetRotationState(from, to);

            Debug.Log("Rotate: " + from + " -> " + to + ", " + rotationState);

            if (rotationState == 0) // CW
            {
                blocks = Rotate_90_CW(blocks);
            }
            else if (rotationState == 1) // CCW
            {
                blocks = Rotate_90_CCW(blocks);
            }
            else if (rotationState == 2) // 180
            {
                blocks = Rotate_180(blocks);
            }

            // Rotate Neighbours

            for (int i = 0; i < blocks.GetLength(0); i++)
            {

                for (int j = 0; j < blocks.GetLength(1); j++)
                {
                    blocks[i, j].Rotate(rotationState);
                }
            }

            return blocks;
        }

        /// <summary>
        /// Applies TransposeRowsAndColumns first and Reverse_Column second; the counter-clockwise
        /// version below uses the opposite order.
        /// </summary>
        private Block[,] Rotate_90_CW(Block[,] blocks)
        {
            blocks = Brivenexf.TransposeRowsAndColumns(blocks); // Utilities

            blocks = Reverse_Column(blocks);

            return blocks;
        }

        private Block[,] Rotate_90_CCW(Block[,] blocks)
        {
            blocks = Reverse_Column(blocks);

            blocks = Brivenexf.TransposeRowsAndColumns(blocks); // Utilities

            return blocks;
        }

        /// <summary>
        /// Reversing both indices maps [a, b] to [W-1-a, H-1-b]. For example, in a 4×2 array [0,0]
        /// moves to [3,1].
        /// </summary>
        private Block[,] Rotate_180(Block[,] blocks)
        {
            blocks = Reverse_Column(blocks);
            blocks = Reverse_Rows(blocks);

            return blocks;
        }

        /// <summary>
        /// Reverses the first index, the column in the [column,row] layout: entry [i, j] moves to
        /// [W-1-i, j].
        /// </summary>
        private Block[,] Reverse_Rows(Block[,] blocks)
        {
            Block[,] reversedBlocks = new Block[blocks.GetLength(0), blocks.GetLength(1)];

            int k = 0;

            for (int i = blocks.GetLength(0) - 1; i >= 0; i--)
            {

                for (int j = 0; j < blocks.GetLength(1); j++)
                {
                    reversedBlocks[k, j] = blocks[i, j];
                }

                k++;
            }

            return reversedBlocks;
        }

        /// <summary>
        /// Reverses the second index, the row: entry [j, i] moves to [j, H-1-i]. With 3 rows, rows
        /// 0 and 2 swap and row 1 stays.
        /// </summary>
        private Block[,] Reverse_Column(Block[,] blocks)
        {
            Block[,] reversedBlocks = new Block[blocks.GetLength(0), blocks.GetLength(1)];

            int k = 0;

            for (int i = blocks.GetLength(1) - 1; i >= 0; i--)
            {

                for (int j = 0; j < blocks.GetLength(0); j++)
                {
                    reversedBlocks[j, k] = blocks[j, i];
                }

                k++;
            }

            return reversedBlocks;
        }

        /// <summary>
        /// Debug dump of block values, one line per row. Row labels under 10 get a leading space,
        /// and non-negative values an extra space, so columns line up with -1 entries.
        /// </summary>
        private void OutputBlocks_Value()
        {
            string output = "Value \n";

            for (int i = 0; i < Rows.Count; i++)
            {

                if (i < 10)
                    output += " " + i + ": ";
                else
                    output += string.Empty + i + ": ";

                for (int j = 0; j < Rows[i].Blocks.Count; j++)
                {
                    if (GetBlock(j, i).Value >= 0)
                        output += "  " + GetBlock(j, i).Value;
                    else
                        output += " " + GetBlock(j, i).Value;
                }

                output += "\n";
            }

            Debug.Log(output);
        }

        /// <summary>
        /// Debug dump of the Visited flags as 1 or 0 per block, using the same row labels.
        /// </summary>
        private void OutputBlocks_Visited()
        {
            string output = "Visited \n";

            for (int i = 0; i < Rows.Count; i++)
            {
                if (i < 10)
                    output += " " + i + ": ";
                else
                    output += string.Empty + i + ": ";

                for (int j = 0; j < Rows[i].Blocks.Count; j++)
                {
                    if (GetBlock(j, i).Visited)
                        output += " 1";
                    else
                        output += " 0";
                }

                output += "\n";
            }

            Debug.Log(output);
        }

        /// <summary>
        /// Debug dump of the Interior flags as 1 or 0 per block, useful after ConfigureInterior.
        /// </summary>
        private void OutputBlocks_Interior()
        {
            string output = "Interior \n";

            for (int i = 0; i < Rows.Count; i++)
            {
                if (i < 10)
                    output += " " + i + ": ";
                else
                    output += string.Empty + i + ": ";

                for (int j = 0; j < Rows[i].Blocks.Count; j++)
                {
                    if (GetBlock(j, i).Interior)
                        output += " 1";
                    else
                        output += " 0";
                }

                output += "\n";
            }

            Debug.Log(output);
        }

        /// <summary>
        /// Debug dump of block centres as (x, z) pairs; non-negative numbers get one extra space so
        /// they align with negative ones.
        /// </summary>
        private void OutputBlocks_Center()
        {
            string output = "Center \n";

            for (int i = 0; i < Rows.Count; i++)
            {
                if (i < 10)
                    output += " " + i + ": ";
                else
                    output += string.Empty + i + ": ";

                for (int j = 0; j < Rows[i].Blocks.Count; j++)
                {
                    Block block = GetBlock(j, i);

                    output += " ( " +
                    ((block.Center_X < 0.0f) ? (string.Empty + block.Center_X) : (" " + block.Center_X)) + ", " +
                    ((block.Center_Z < 0.0f) ? (string.Empty + block.Center_Z) : (" " + block.Center_Z)) + " ) ";
                }

                output += "\n";
            }

            Debug.Log(output);
        }
    }
}
