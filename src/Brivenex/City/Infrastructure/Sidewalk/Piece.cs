/*
 * Models one 2×2 sidewalk cell: its keys, rounded center, four corner vertices, build state,
 * pedestrian node and four neighbour flags. Center and Vertices are runtime values; SetPosition
 * mirrors them into the serializable_ fields and OnDeserialized restores them. Key changes raise
 * the static PieceKeyUpdate event with old and new keys before the fields are assigned, so frame
 * records can follow. Neighbour flags come from downward raycasts in GetNeighbour, and any flag
 * change on an unbuilt piece asks the construction system to update its frame. Construct and
 * Remove wire the piece into or out of the pedestrian network and the frame list.
 */
using Brivenex.City.Jobs;
using Brivenex.Steam;
using UnityEngine;




namespace Brivenex.City.Infrastructure.Sidewalk
{
    [System.Serializable]
    public class Piece
    {
        /// <summary>
        /// Handlers receive both old and new keys; when only one key changes, the other old and new
        /// pair is passed as equal values.
        /// </summary>
        public delegate void SidewalkPieceKeyEvent(int originalSectionKey, int newSectionKey, int originalPieceKey, int newPieceKey);
        public static event SidewalkPieceKeyEvent PieceKeyUpdate;

        [SerializeField]    public int Key;

        // Keys
        [SerializeField]    public int SectionKey = 0;
        /// <summary>
        /// Set by SetPosition; true for pieces created in an intersection section.
        /// </summary>
        [SerializeField]    public bool Intersection = false;


        // Stats && Positions
        [SerializeField]    public SerializableVector3 serializable_Center;
        [DoNotSerialize]    public Vector3 Center;
        /// <summary>
        /// Persisted copy of Vertices. Relative to the center, the corners are (-1,+1), (+1,+1),
        /// (+1,-1) and (-1,-1) in x and z.
        /// </summary>
        [SerializeField]    public SerializableVector3[] serializable_Vertices = new SerializableVector3[4];
        [DoNotSerialize]    public Vector3[] Vertices = new Vector3[4];


        // Functional
        [SerializeField]    public byte m_unitRotation = 0;
        [SerializeField]    public bool Constructed = false;
        /// <summary>
        /// Pedestrian node instance; it is not saved, and CheckPedestrianNode recreates it after
        /// loading.
        /// </summary>
        [DoNotSerialize]    public Transform Node = null;


        // Connections
        [SerializeField]    public bool[] Neighbours = new bool[4];



        /// <summary>
        /// Mean y of the corners, e.g. corner heights 0, 0, 1 and 1 give 0.5.
        /// </summary>
        [DoNotSerialize] 
        public float AverageHeight
        {
            get
            {
                float height = 0;

                for (int i = 0; i < Vertices.Length; i++)
                {
                    height += Vertices[i].y;
                }

                return height / Vertices.Length;
            }
        }


        /// <summary>
        /// Folds the four section rotations onto two axes: 0 and 2 read as 0, and 1 and 3 read as
        /// 1.
        /// </summary>
        [DoNotSerialize] 
        public byte UnitRotation
        {
            get
            {
                if (m_unitRotation == 0 || m_unitRotation == 2)
                {
                    return 0;
                }

                return 1;
            }



            set
            {
                // Any value other than 0 or 2 stores 1, so setting 3 stores 1.
                if (value == 0 || value == 2)
                {
                    m_unitRotation = 0;
                }

                else m_unitRotation = 1;
            }
        }

        /// <summary>
        /// Counts the set flags, 0 to 4 for the default four-element array; FrameData.SetState
        /// picks a frame style from it.
        /// </summary>
        [DoNotSerialize]
        public int NeighbourCount
        {
            get
            {
                int total = 0;

                for (int i = 0; i < Neighbours.Length; i++)
                {
                    if (Neighbours[i])
                    {
                        total++;
                    }
                }

                return total;
            }
        }




        /// <summary>
        /// Center and Vertices are not serialized, so this must run before they are used after
        /// loading; SectionData.check_Pieces calls it when onDeserialized is true.
        /// </summary>
        public void OnDeserialized()
        {
            Center = serializable_Center;
            Vertices = SerializableVector3.ToVector3Array(serializable_Vertices);
        }

        










        public int get_Key()
        {
            return Key;
        }

        public int get_SectionKey()
        {
            return SectionKey;
        }



        public void set_Key(int pieceKey)
        {
            if (PieceKeyUpdate != null)
            {
                // Raised before Key changes, so a handler reading this piece still sees the old
                // value; the section key is passed unchanged on both sides.
                PieceKeyUpdate.Invoke(SectionKey, SectionKey, Key, pieceKey);
            }


            Key = pieceKey;
        }

        public void set_SectionKey(int sectionKey)
        {
            if (PieceKeyUpdate != null)
            {
                PieceKeyUpdate.Invoke(SectionKey, sectionKey, Key, Key);
            }


            SectionKey = sectionKey;
        }

        public void set_Keys(int sectionKey, int pieceKey)
        {
            if (PieceKeyUpdate != null)
            {
                // Raises a single event covering both key changes, instead of one per setter.
                PieceKeyUpdate.Invoke(SectionKey, sectionKey, Key, pieceKey);
            }


            SectionKey = sectionKey;
            Key = pieceKey;
        }










        /// <summary>
        /// Snaps the center's x and z to whole units with Mathf.Round and builds the corners one
        /// unit out on each side, all at the input height. For example, position (3.4, 5, 7.6)
        /// gives center (3, 5, 8) and vertex 0 at (2, 5, 9).
        /// </summary>
        public void SetPosition(Vector3 position, byte unitRotation, bool intersection)
        {
            Intersection = intersection;
            UnitRotation = unitRotation;

            Center = new Vector3(Mathf.Round(position.x), position.y, Mathf.Round(position.z));

            Vertices[0] = new Vector3(Mathf.Round(position.x - 1), position.y, Mathf.Round(position.z + 1));
            Vertices[1] = new Vector3(Mathf.Round(position.x + 1), position.y, Mathf.Round(position.z + 1));
            Vertices[2] = new Vector3(Mathf.Round(position.x + 1), position.y, Mathf.Round(position.z - 1));
            Vertices[3] = new Vector3(Mathf.Round(position.x - 1), position.y, Mathf.Round(position.z - 1));


            // Only here are the serialized mirrors refreshed from the runtime vectors.
            serializable_Center = Center;
            serializable_Vertices = SerializableVector3.ToSerializableVector3Array(Vertices);
        }

        /// <summary>
        /// Changes only the runtime Vertices; serializable_Vertices keeps its values from the last
        /// SetPosition.
        /// </summary>
        public void SetVertexHeight(int index, float value)
        {
            Vertices[index].y = value;
        }










        /// <summary>
        /// Marks the piece built, adds its pedestrian node and removes its construction frame.
        /// Unless ignoreStats is true, it also makes two wallet adjustments of -50, reports a
        /// construction job action and, when a SteamManager exists, sends a placed-sidewalk update
        /// of 2.
        /// </summary>
        public void Construct(bool ignoreStats = false)
        {
            Constructed = true;


            AddPedestrianNode();
            CityControl.Instance.Construction.RemoveFrame_Sidewalk(this);


            if (ignoreStats == false)
            {
                CityControl.Instance.Wallet.AdjustWallet(-50);
                CityControl.Instance.Wallet.AdjustWallet(Center, Vector3.up, -50, false);

                CityControl.Instance.Jobs.JobAction(Type.CONSTRUCTION, this, 1);
                if (SteamManager.Instance != null)
                    SteamManager.Instance.update_Sidewalks_Placed(2);
            }
        }

        public void CheckPedestrianNode()
        {
            // Unbuilt pieces get no node. If a node already exists, only a new scan is started;
            // otherwise a node is created, which starts its own scan.
            if (Constructed == false)
            {
                return;
            }

            if (Node == null)
            {
                CreatePedestrianNode();
            }

            else CityControl.Instance.BeginScan();
        }

        public void CreatePedestrianNode()
        {
            // The piece's section must be registered with Sidewalk.Instance; otherwise the error
            // is logged and no node is made.
            SectionData sectionData = Sidewalk.Instance.get_Section(SectionKey);

            if (sectionData != null)
            {
                AddPedestrianNode();
                return;
            }

            else Debug.Log("<color=red>ERROR</color>: CreatePedestrianPiece () -> Section is null: " + SectionKey);
        }

        public void AddPedestrianNode()
        {
            // Unity's object-to-bool test is false for both null and destroyed objects, so a
            // destroyed node is replaced and a live one is kept, which avoids duplicate nodes.
            if (Node == false)
            {
                Node = Object.Instantiate(Resources.Load("Infrastructure/Pedestrian/PedestrianNode", typeof(Transform))) as Transform;
                Node.tag = "PedestrianNode";
                // The node sits 0.25 above the center and is registered with PedestrianControl
                // before the rescan.
                Node.position = new Vector3(Center.x, Center.y + 0.25f, Center.z);

                CityControl.Instance.PedestrianControl.AddNode(Node);
                CityControl.Instance.BeginScan();
            }
        }

        public void RemovePedestrianNode()
        {
            // Unregisters and forgets the node, then rescans; the node object is handed to
            // PedestrianControl.RemoveNode and is not destroyed here.
            if (Node != null)
            {
                CityControl.Instance.PedestrianControl.RemoveNode(Node);
                Node = null;
                CityControl.Instance.BeginScan();
            }
        }










        /// <summary>
        /// Adopts the section key directly, without raising PieceKeyUpdate. It refreshes the frame
        /// of an unbuilt piece when the rotation axis changes, and always ends with the
        /// pedestrian-node check.
        /// </summary>
        public void CheckPiece(int sectionKey, byte unitRotation)
        {
            SectionKey = sectionKey;

            if (UnitRotation != unitRotation)
            {
                UnitRotation = unitRotation;


                if (Constructed == false)
                {
                    FrameData frame = CityControl.Instance.Construction.GetFrame_Sidewalk(SectionKey, Key);

                    if (frame != null)
                    {
                        frame.SetState();
                    }
                }
            }


            CheckPedestrianNode();
        }

        /// <summary>
        /// Tests a 2×5×2 box centered on Center, so x and z may differ from it by up to 1 and y by
        /// up to 2.5. With center (0,0,0), (0.9, 2, -0.5) is inside and (1.5, 0, 0) is not.
        /// </summary>
        public bool CheckBounds(Vector3 position)
        {
            Vector3 size = new Vector3(2, 5, 2);


            if (new Bounds(Center, size).Contains(position))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Directions 0 to 3 compare the heights at the two ends of one edge: 0 the -z edge
        /// (vertices 3 and 2), 1 the -x edge (0 and 3), 2 the +z edge (0 and 1), 3 the +x edge (1
        /// and 2). Direction 4 is true if any edge slopes, and other values return false.
        /// </summary>
        public bool HasSlope(byte direction)
        {
            switch (direction)
            {
                case 0:
                    if (Vertices[3].y != Vertices[2].y)
                    {
                        return true;
                    }
                    return false;

                case 1:
                    if (Vertices[0].y != Vertices[3].y)
                    {
                        return true;
                    }
                    return false;

                case 2:
                    if (Vertices[0].y != Vertices[1].y)
                    {
                        return true;
                    }
                    return false;

                case 3:
                    if (Vertices[1].y != Vertices[2].y)
                    {
                        return true;
                    }
                    return false;

                case 4:
                    if (HasSlope(0))
                    {
                        return true;
                    }

                    if (HasSlope(1))
                    {
                        return true;
                    }

                    if (HasSlope(2))
                    {
                        return true;
                    }

                    if (HasSlope(3))
                    {
                        return true;
                    }
                    return false;

                default: return false;
            }
        }

        /// <summary>
        /// Returns a code from the first sloping edge, checked in the order -z, -x, +z, +x, or 4
        /// when all edges are level. For example, vertex 3 at y 1 and vertex 2 at y 0 gives 1, and
        /// the reverse gives 3. Heights are compared exactly, so any difference counts as a slope.
        /// </summary>
        public byte GetSlope()
        {
            if (Vertices[3].y != Vertices[2].y)
            {
                if (Vertices[3].y > Vertices[2].y)
                {
                    return 1;
                }

                else return 3;
            }


            if (Vertices[0].y != Vertices[3].y)
            {
                if (Vertices[0].y > Vertices[3].y)
                {
                    return 2;
                }

                else return 0;
            }


            if (Vertices[0].y != Vertices[1].y)
            {
                if (Vertices[0].y > Vertices[1].y)
                {
                    return 1;
                }

                else return 3;
            }


            if (Vertices[1].y != Vertices[2].y)
            {
                if (Vertices[1].y > Vertices[2].y)
                {
                    return 2;
                }

                else return 0;
            }


            return 4;
        }










        /// <summary>
        /// Writes all four flags but notifies Construction at most once, and only when a flag
        /// changed on an unbuilt piece.
        /// </summary>
        public void SetNeighbours(bool front, bool right, bool back, bool left)
        {
            bool newState = false;


            if (Neighbours[0] != front)
            {
                Neighbours[0] = front;
                newState = true;
            }


            if (Neighbours[1] != right)
            {
                Neighbours[1] = right;
                newState = true;
            }


            if (Neighbours[2] != back)
            {
                Neighbours[2] = back;
                newState = true;
            }


            if (Neighbours[3] != left)
            {
                Neighbours[3] = left;
                newState = true;
            }


            if (newState && !Constructed)
            {
                CityControl.Instance.Construction.UpdateFrame_Sidewalk(Key, SectionKey);
            }
        }

        /// <summary>
        /// Applies the same notification rule as SetNeighbours to a single flag; index must be 0 to
        /// 3.
        /// </summary>
        public void SetNeighbour(int index, bool state)
        {
            if (Neighbours[index] != state)
            {
                Neighbours[index] = state;


                if (!Constructed)
                {
                    CityControl.Instance.Construction.UpdateFrame_Sidewalk(Key, SectionKey);
                }
            }
        }

        /// <summary>
        /// Casts a ray down for up to 3 units against the fixed layer mask. It starts 1.5 above the
        /// point two units away in the given direction: 0 is +z, 1 is +x, 2 is -z and 3 is -x. A
        /// hit sets that neighbour flag and returns the piece Sidewalk finds at the hit point,
        /// which may be null.
        /// </summary>
        public Piece GetNeighbour(byte direction)
        {
            RaycastHit hit;
            Vector3 offset = Center;
            offset.y += 1.5f;


            switch (direction)
            {
                case 0: offset.z += 2;
                    if (Physics.Raycast(offset, Vector3.down, out hit, 3, 1572864))
                    {
                        SetNeighbour(0, true);
                        return Sidewalk.Instance.get_Piece(hit.point);
                    }
                    break;

                case 1: offset.x += 2;
                    if (Physics.Raycast(offset, Vector3.down, out hit, 3, 1572864))
                    {
                        SetNeighbour(1, true);
                        return Sidewalk.Instance.get_Piece(hit.point);
                    }
                    break;

                case 2: offset.z -= 2;
                    if (Physics.Raycast(offset, Vector3.down, out hit, 3, 1572864))
                    {
                        SetNeighbour(2, true);
                        return Sidewalk.Instance.get_Piece(hit.point);
                    }
                    break;

                case 3: offset.x -= 2;
                    if (Physics.Raycast(offset, Vector3.down, out hit, 3, 1572864))
                    {
                        SetNeighbour(3, true);
                        return Sidewalk.Instance.get_Piece(hit.point);
                    }
                    break;
            }


            // Reached on a miss; clears the flag and returns null.
            SetNeighbour(direction, false);
            return null;
        }










        /// <summary>
        /// Unbuilt pieces drop their frame, and every piece drops its pedestrian node.
        /// </summary>
        public void Remove()
        {
            if (Constructed == false)
            {
                CityControl.Instance.Construction.RemoveFrame_Sidewalk(this);
            }

            RemovePedestrianNode();
        }
    }
}
