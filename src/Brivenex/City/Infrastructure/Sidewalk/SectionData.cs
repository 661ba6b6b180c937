/*
 * Serializable record for one sidewalk section: its key, rotation, turn type, intersection flag
 * and list of Piece objects, plus the runtime Section component that renders them. Adding,
 * building and removing pieces go through this class. It keeps the list sorted along the rotation
 * axis, creates frames and terrain changes for unbuilt pieces and rebuilds the mesh through
 * UpdateMesh. Most changes assign this record to Sidewalk.Instance.UpdateAction. check_Pieces
 * destroys the record when it has no pieces or is missing from Sidewalk.Instance.SectionData.
 */
using Brivenex.Utility;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;




namespace Brivenex.City.Infrastructure.Sidewalk
{
    [System.Serializable]
    public class SectionData
    {
        [SerializeField]    public int Key;

        // -- Build Specs -- \\
        [DoNotSerialize]    public Section Section;


        // -- Pieces -- \\
        [SerializeField]    public List<Piece> Pieces = new List<Piece>();


        // -- Internal -- \\
        [SerializeField]    public byte UnitRotation = 0;



        /// <summary>
        /// Changed through set_TurnType, which rebuilds the mesh only when the value is new.
        /// </summary>
        [SerializeField]    public byte TurnType = 0;
        /// <summary>
        /// Backing field for Intersection; the property also sets the Section's layer.
        /// </summary>
        [SerializeField]    public bool intersection = false;











        public SectionData() { }

        /// <summary>
        /// set_Key runs before any piece exists, so it only stores the key; Intersection is set
        /// while Section is still null, so no layer is applied here.
        /// </summary>
        public SectionData(int keyValue, bool intersection, byte unitRotation)
        {
            set_Key(keyValue);
            Intersection = intersection;
            UnitRotation = unitRotation;

            Sidewalk.Instance.UpdateAction = this;
        }










        /// <summary>
        /// True for rotations 0 and 2; check_WithinBounds passes it when estimating bounds without
        /// a mesh.
        /// </summary>
        [DoNotSerialize]
        public bool UnitDirection
        {
            get
            {
                return UnitRotation == 0 || UnitRotation == 2 ? true : false;
            }
        }

        /// <summary>
        /// Rotates by -90 degrees about y per step, e.g. rotation 1 gives -90 and rotation 3 gives
        /// -270.
        /// </summary>
        [DoNotSerialize]
        public Quaternion Rotation
        {
            get
            {
                return Quaternion.Euler(new Vector3(0, UnitRotation * -90f, 0));
            }
        }



        [DoNotSerialize]
        public bool Intersection
        {
            get
            {
                return intersection;
            }

            set
            {
                intersection = value;

                if (Section != null)
                {
                    Section.gameObject.layer = value ? (int)GameLayer.SidewalkIntersection : (int)GameLayer.SidewalkStrip;
                }
            }
        }











        public void OnDeserialized()
        {
            // check_Pieces(true) restores each piece's vectors before they are checked and meshed;
            // UpdateMesh then sorts the pieces and rebuilds the mesh.
            check_Pieces(true);

            UpdateMesh();
        }







        /// <summary>
        /// Adds one piece flagged as an intersection, at rotation 0 and with a fresh section-unique
        /// key; Add sets up its frame or node before the mesh is rebuilt.
        /// </summary>
        public void CreateIntersection(Vector3 position, bool constructed)
        {
            Piece piece = new Piece();
            piece.set_Keys(Key, GetKey());


            piece.Constructed = constructed;
            piece.SetPosition(position, 0, true);
            Add(piece);


            piece.CheckPedestrianNode();
            UpdateMesh();


            Sidewalk.Instance.UpdateAction = this;
        }

        /// <summary>
        /// Gets a Section from Sidewalk.Instance only when none is alive, but re-initializes it on
        /// every call, which renames it and re-initializes its mesh.
        /// </summary>
        public void CreateSection()
        {
            if (Section == null || Section.Equals(null))
            {
                Section = Sidewalk.Instance.CreateSection();
            }


            if (Section != null)
            {
                Section.Initialize(Key, Intersection);
            }
        }

        /// <summary>
        /// A null piece still marks this record as the update action.
        /// </summary>
        public void Construct(Piece piece, bool ignoreStats = false)
        {
            if (piece != null)
            {
                piece.Construct(ignoreStats);
                UpdateMesh();
            }

            Sidewalk.Instance.UpdateAction = this;
        }

        /// <summary>
        /// Makes a frame only if neither Construction nor its BuildTeam already has one for this
        /// piece, so repeated calls do not duplicate frames. The frame sits at the piece center
        /// under the section transform.
        /// </summary>
        public void CreateFrame(Piece piece)
        {
            if (Section == null)
            {
                CreateSection();
            }


            if (Section != null)
            {
                if (CityControl.Instance.Construction.HasFrame_Sidewalk(piece.get_Key(), Key) == false)
                {
                    if (CityControl.Instance.Construction.BuildTeam.HasFrame_Sidewalk(Key, piece.get_Key()) == false)
                    {
                        FrameData newFrameData = new FrameData(Key, piece.get_Key());
                        newFrameData.Initialize(piece.Center, Quaternion.identity, Section.transform);

                        CityControl.Instance.Construction.AddFrame_Sidewalk(newFrameData);
                    }
                }
            }
        }







        /// <summary>
        /// A section with no pieces is not relevant, and check_Pieces destroys it.
        /// </summary>
        public bool check_IsRelevant()
        {
            if (Pieces.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests in two stages. First a coarse check on the renderer bounds, or on bounds estimated
        /// from the center, piece count and direction when no mesh exists; then the exact 2×5×2 box
        /// of each piece.
        /// </summary>
        public bool check_WithinBounds(Vector3 position)
        {
            if (Section != null && Section.Mesh != null)
            {
                if (Section.Mesh.Renderer.bounds.WithinBounds(Vector3.up, position))
                {
                    for (int i = 0; i < Pieces.Count; i++)
                    {
                        if (Pieces[i].CheckBounds(position))
                        {
                            return true;
                        }
                    }
                }
            }

            else
            {
                if (get_Center().GetBounds_SidewalkSection(Pieces.Count, UnitDirection).WithinBounds(Vector3.up, position))
                {
                    for (int i = 0; i < Pieces.Count; i++)
                    {
                        if (Pieces[i].CheckBounds(position))
                        {
                            return true;
                        }
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// True when no piece's box contains the position; Add(Vector3, byte) uses it to refuse
        /// occupied cells.
        /// </summary>
        public bool check_IsEmpty(Vector3 position)
        {
            for (int i = 0; i < Pieces.Count; i++)
            {
                if (Pieces[i].CheckBounds(position))
                {
                    return false;
                }
            }

            return true;
        }










        /// <summary>
        /// Runs only for a section that has pieces and is still registered in
        /// Sidewalk.Instance.SectionData. Otherwise the whole record is destroyed, including its
        /// pieces' frames and nodes.
        /// </summary>
        public void check_Pieces(bool onDeserialized = false)
        {
            if (check_IsRelevant() && Sidewalk.Instance.SectionData.Contains(this))
            {
                if (Section == null)
                {
                    CreateSection();
                }


                foreach (Piece piece in Pieces)
                {
                    if (piece != null)
                    {
                        if (onDeserialized)
                        {
                            // Restores Center and Vertices before CheckPiece and the mesh build
                            // read them.
                            piece.OnDeserialized();
                        }


                        // Pushes this section's key and rotation into the piece, then refreshes
                        // its node.
                        piece.CheckPiece(Key, UnitRotation);
                        piece.CheckPedestrianNode();
                    }
                }


                if (Section != null)
                {
                    Section.SetMeshValues(Pieces.ToArray());
                }
            }

            else Destroy();
        }












        /// <summary>
        /// Averages the non-null piece centers, e.g. (0,0,0) and (0,0,2) give (0,0,1).
        /// </summary>
        public Vector3 get_Center()
        {
            Vector3 center = Vector3.zero;
            int total = 0;


            for (int i = 0; i < Pieces.Count; i++)
            {
                if (Pieces[i] != null)
                {
                    center += Pieces[i].Center;
                    total++;
                }
            }


            return center / total;
        }

        /// <summary>
        /// Linear search by key; returns null when no piece matches.
        /// </summary>
        public Piece get_Piece(int key)
        {
            if (Pieces != null && Pieces.Count > 0)
            {
                for (int i = 0; i < Pieces.Count; i++)
                {
                    if (Pieces[i].get_Key() == key)
                    {
                        return Pieces[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first piece in list order whose box contains the position, or null.
        /// </summary>
        public Piece get_Piece(Vector3 position)
        {
            if (Pieces != null && Pieces.Count > 0)
            {
                for (int i = 0; i < Pieces.Count; i++)
                {
                    if (Pieces[i].CheckBounds(position))
                    {
                        return Pieces[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each constructed piece adds 2 units, its width, and unbuilt pieces add nothing; 3 built
        /// pieces out of 5 give 6.
        /// </summary>
        public float get_Length()
        {
            float length = 0;


            for (int i = 0; i < Pieces.Count; i++)
            {
                if (Pieces[i].Constructed)
                {
                    length += 2;
                }
            }


            return length;
        }

        /// <summary>
        /// Each piece's set_SectionKey raises PieceKeyUpdate, so frame records follow the new
        /// section key.
        /// </summary>
        public void set_Key(int value)
        {
            Key = value;

            for (int i = 0; i < Pieces.Count; i++)
            {
                if (Pieces[i] != null)
                {
                    Pieces[i].set_SectionKey(Key);
                }
            }
        }

        public void SetActive(bool state)
        {
            if (Section != null)
            {
                Section.gameObject.SetActive(state);
            }
        }










        public void set_TurnType(byte value)
        {
            // The mesh is rebuilt only on a change, but UpdateAction is set on every call.
            if (TurnType != value)
            {
                TurnType = value;
                UpdateMesh();
            }

            Sidewalk.Instance.UpdateAction = this;
        }










        /// <summary>
        /// set_SectionKey raises PieceKeyUpdate before the piece joins the list. Unbuilt pieces get
        /// a frame and a terrain change, and built ones get their pedestrian node. Sort keeps the
        /// list ordered, but the mesh is not rebuilt here.
        /// </summary>
        public void Add(Piece piece)
        {
            piece.set_SectionKey(Key);
            Pieces.Add(piece);

            if (piece.Constructed == false)
            {
                CreateFrame(piece);
                ModifyTerrain(piece);
            }

            else piece.CheckPedestrianNode();


            Sort();
            Sidewalk.Instance.UpdateAction = this;
        }

        public Piece Add(Vector3 position, byte unitDirection)
        {
            // Returns null without changes when an existing piece's box already contains the
            // position.
            if (check_IsEmpty(position) == false) return null;


            Piece piece = new Piece();
            piece.set_Keys(Key, GetKey());


            piece.SetPosition(position, unitDirection, Intersection);
            Add(piece);


            piece.CheckPedestrianNode();
            // Add has already sorted the list, so UpdateMesh rebuilds from the ordered pieces.
            UpdateMesh();


            Sidewalk.Instance.UpdateAction = this;


            return piece;
        }








        /// <summary>
        /// Removes by reference first, then falls back to the first piece with the same key. It
        /// does not call Piece.Remove or rebuild the mesh.
        /// </summary>
        public void Remove(Piece piece)
        {
            if (piece == null) return;


            if (Pieces.Contains(piece))
            {
                Pieces.Remove(piece);
                Sidewalk.Instance.UpdateAction = this;
            }
            else
            {
                for (int i = 0; i < Pieces.Count; i++)
                {
                    if (Pieces[i].get_Key() == piece.get_Key())
                    {
                        Pieces.RemoveAt(i);
                        Sidewalk.Instance.UpdateAction = this;
                        return;
                    }
                }

            }
        }

        /// <summary>
        /// Removes each piece's frame and node, destroys the Section GameObject and unregisters
        /// from Sidewalk.Instance.SectionData; the Pieces list itself is left as it is.
        /// </summary>
        public void Destroy()
        {
            for (int i = 0; i < Pieces.Count; i++)
            {
                Pieces[i].Remove();
            }


            if (Section != null)
            {
                Section.Destroy();
            }


            if (Sidewalk.Instance.SectionData.Contains(this))
            {
                Sidewalk.Instance.SectionData.Remove(this);
            }
        }

        /// <summary>
        /// Drops every existing piece along with its frame and node, then adds a single piece at
        /// the position using the section's rotation. A rotation outside 0 to 3 leaves the section
        /// empty.
        /// </summary>
        public void ConvertToStrip(Vector3 position)
        {
            Intersection = false;


            for (int i = 0; i < Pieces.Count; i++)
            {
                Pieces[i].Remove();
            }
            Pieces.Clear();


            if (UnitRotation == 0)
            {
                Add(position, UnitRotation);
            }

            else if (UnitRotation == 1)
            {
                Add(position, UnitRotation);
            }

            else if (UnitRotation == 2)
            {
                Add(position, UnitRotation);
            }

            else if (UnitRotation == 3)
            {
                Add(position, UnitRotation);
            }


            Sidewalk.Instance.UpdateAction = this;
        }

        /// <summary>
        /// Spawns a Terraformer prefab at the piece center floored to whole units and raised by 2,
        /// e.g. center (3, 5.5, -2) gives (3, 7, -2). It then initializes the Terraformer at the
        /// exact center with the values 4, 4, 4.
        /// </summary>
        public void ModifyTerrain(Piece piece)
        {
            GameObject terraformer = GameManager.Instance.Spawner.Instantiate("Tools/TerrainModification/Terraformer");

            terraformer.transform.position = new Vector3
                (Mathf.Floor(piece.Center.x),
                Mathf.Floor(piece.Center.y + 2),
                Mathf.Floor(piece.Center.z));

            Brivenex.TerrainEngineExpanded.Terraformer modifier = terraformer.GetComponent<Brivenex.TerrainEngineExpanded.Terraformer>();
            modifier.Initialize(piece.Center, 4, 4, 4);
        }










        /// <summary>
        /// Orders pieces along the rotation axis: rotation 0 by ascending z, 1 by ascending x, 2 by
        /// descending z and 3 by descending x. At rotation 2, centers with z 0, 4 and 2 become 4,
        /// 2, 0. OrderBy is stable, so ties keep their order, and the same list object is refilled.
        /// </summary>
        public void Sort()
        {
            if (Pieces.Count <= 1) return;


            List<Piece> newList = new List<Piece>();

            switch (UnitRotation)
            {
                case 0:
                    newList = Pieces.OrderBy(piece => piece.Center.z).ToList();
                    break;

                case 1:
                    newList = Pieces.OrderBy(piece => piece.Center.x).ToList();
                    break;

                case 2:
                    newList = Pieces.OrderByDescending(piece => piece.Center.z).ToList();
                    break;

                case 3:
                    newList = Pieces.OrderByDescending(piece => piece.Center.x).ToList();
                    break;
            }


            Pieces.Clear();
            Pieces.AddRange(newList);
            newList.Clear();
        }

        /// <summary>
        /// Creates the Section if needed, then sorts and rebuilds the mesh from the ordered pieces.
        /// </summary>
        public void UpdateMesh()
        {
            if (Section == null)
            {
                CreateSection();
            }


            if (Section != null)
            {
                Sort();
                Section.SetMeshValues(Pieces.ToArray());
            }
        }










        /// <summary>
        /// Draws random ints until one is not used by any piece in this section, so keys are unique
        /// only within the section.
        /// </summary>
        public int GetKey()
        {
            int key = Random.Range(int.MinValue, int.MaxValue);
            while (Contains(key))
            {
                key = Random.Range(int.MinValue, int.MaxValue);
            }

            return key;
        }

        public bool Contains(int key)
        {
            for (int i = Pieces.Count - 1; i >= 0; i--)
            {
                if (Pieces[i].get_Key() == key)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
