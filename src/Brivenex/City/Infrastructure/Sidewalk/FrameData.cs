/*
 * Holds the saved record of one construction frame for an unbuilt sidewalk piece, identified by
 * section and piece keys, plus the live Frame component that shows it. CreateFrame builds the
 * frame GameObject under the section's transform, SetState picks a style from the piece's four
 * neighbour flags, and Spawn turns that style into a resource path for Frame.Spawn. The keys
 * follow Piece key changes through OnPieceKeyUpdate, and Remove tears the frame down once the
 * piece is gone or built. Only the keys and FrameStyle are serialized, so after loading Frame
 * stays null until CreateFrame runs.
 */
using UnityEngine;




namespace Brivenex.City.Infrastructure.Sidewalk
{

    [System.Serializable]
    public class FrameData
    {
        [SerializeField]    public int SectionKey;
        [SerializeField]    public int PieceKey;

        /// <summary>
        /// Style index from -1 to 15, written by SetState and read by Spawn; -1 means the piece
        /// could not be found.
        /// </summary>
        [SerializeField]    public int FrameStyle;
        /// <summary>
        /// Runtime component only; it is not saved and must be rebuilt with CreateFrame.
        /// </summary>
        [DoNotSerialize]    public Frame Frame;





        /// <summary>
        /// Leaves both keys at 0.
        /// </summary>
        public FrameData() { }

        public FrameData(int sectionKey, int pieceKey)
        {
            SectionKey = sectionKey;
            PieceKey = pieceKey;
        }





        /// <summary>
        /// Builds the frame at the given pose without forcing. CreateFrame already runs SetState
        /// once, and this second SetState only respawns if the condition in SetState still holds.
        /// </summary>
        public void Initialize(Vector3 position, Quaternion rotation, Transform parent)
        {
            CreateFrame(position, rotation, parent, false);

            SetState();
        }

        public void OnPieceKeyUpdate(int originalSectionKey, int newSectionKey, int originalPieceKey, int newPieceKey)
        {
            // Both original keys must match, so each FrameData reacts only to the piece it tracks.
            // The parameters match Piece.SidewalkPieceKeyEvent, which passes old and new keys
            // together.
            if (SectionKey == originalSectionKey && PieceKey == originalPieceKey)
            {
                SectionKey = newSectionKey;
                PieceKey = newPieceKey;
            }
        }





        /// <summary>
        /// Rebuilds the frame from the keys alone: it looks up the section and piece through
        /// Sidewalk.Instance and places the frame at the piece center under the section transform.
        /// force first destroys any existing frame and re-initializes the section.
        /// </summary>
        public void CreateFrame(bool force = false)
        {
            if (force)
            {
                if (Frame != null)
                {
                    Frame.Destroy();
                }

                Frame = null;
            }


            // Either check treats a Frame whose Unity object was destroyed as missing, so a stale
            // reference does not block rebuilding.
            if (Frame == null || Frame.Equals(null))
            {
                SectionData sectionData = Sidewalk.Instance.get_Section(SectionKey);

                if (force && sectionData != null)
                {
                    // Forced rebuilds re-run CreateSection, which re-initializes the Section and
                    // its mesh.
                    sectionData.CreateSection();
                }

                if (sectionData != null)
                {
                    if (sectionData.Section != null)
                    {
                        Piece piece = sectionData.get_Piece(PieceKey);

                        if (piece != null)
                        {
                            // A piece that is already constructed needs no frame, so its record is
                            // removed instead of rebuilt.
                            if (piece.Constructed == false)
                            {
                                CreateFrame(piece.Center, Quaternion.identity, sectionData.Section.transform, force);
                            }
                            else Remove();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new GameObject named after PieceKey, with a Frame component bound to this
        /// record, then lets SetState spawn the body. It does not destroy a previous Frame.
        /// </summary>
        public void CreateFrame(Vector3 position, Quaternion rotation, Transform parent, bool force = false)
        {
            GameObject newFrame = new GameObject("Sidewalk_Frame-(" + PieceKey + ")");

            newFrame.transform.position = position;
            newFrame.transform.rotation = rotation;
            newFrame.transform.parent = parent;

            Frame = newFrame.AddComponent<Frame>();
            Frame.Initialize(this);

            SetState(force);
        }




        public void SetState(bool force = false)
        {
            // Neighbour flags 0 to 3 stand for +z, +x, -z and -x, as set by Piece.GetNeighbour;
            // the style encodes which of them are set.
            Piece currentPiece = Sidewalk.Instance.get_Piece(SectionKey, PieceKey);
            // Stays -1 when the piece is not found; Spawn's default case then loads the same path
            // as style 15.
            int newStyleID = -1;

            if (currentPiece != null)
            {
                int neighbourCount = currentPiece.NeighbourCount;

                // NeighbourCount is 0 to 4 with the four-element array. 0 gives style 0, and 4
                // reaches the final else and gives 15.
                if (neighbourCount == 0)
                {
                    newStyleID = 0;
                }

                else if (neighbourCount == 1)
                {
                    // One neighbour: the style is 1 plus its index, e.g. only Neighbours[2] set
                    // gives 3.
                    if (currentPiece.Neighbours[0])
                    {
                        newStyleID = 1;
                    }

                    else if (currentPiece.Neighbours[1])
                    {
                        newStyleID = 2;
                    }

                    else if (currentPiece.Neighbours[2])
                    {
                        newStyleID = 3;
                    }

                    else if (currentPiece.Neighbours[3])
                    {
                        newStyleID = 4;
                    }
                }

                else if (neighbourCount == 2)
                {
                    // Two neighbours: the adjacent pairs 0-1, 1-2, 2-3 and 3-0 give 5 to 8, the
                    // opposite pair 0-2 gives 9, and the only pair left, 1-3, gives 10.
                    if (currentPiece.Neighbours[0] && currentPiece.Neighbours[1])
                    {
                        newStyleID = 5;
                    }

                    else if (currentPiece.Neighbours[1] && currentPiece.Neighbours[2])
                    {
                        newStyleID = 6;
                    }

                    else if (currentPiece.Neighbours[2] && currentPiece.Neighbours[3])
                    {
                        newStyleID = 7;
                    }

                    else if (currentPiece.Neighbours[3] && currentPiece.Neighbours[0])
                    {
                        newStyleID = 8;
                    }

                    else if (currentPiece.Neighbours[0] && currentPiece.Neighbours[2])
                    {
                        newStyleID = 9;
                    }

                    else newStyleID = 10;
                }

                else if (neighbourCount == 3)
                {
                    // Three neighbours: the style names the missing one. Missing 3 gives 11, and
                    // missing 0, 1 or 2 gives 12, 13 or 14.
                    if (currentPiece.Neighbours[3] == false)
                    {
                        newStyleID = 11;
                    }

                    else if (currentPiece.Neighbours[0] == false)
                    {
                        newStyleID = 12;
                    }

                    else if (currentPiece.Neighbours[1] == false)
                    {
                        newStyleID = 13;
                    }

                    else if (currentPiece.Neighbours[2] == false)
                    {
                        newStyleID = 14;
                    }
                }

                else newStyleID = 15;
            }



            // Respawns only when the frame or its body is missing (a new frame whose style equals the
            // default FrameStyle has no body yet), the style changed or the caller forces it,
            // so repeated neighbour checks do not rebuild an unchanged frame.
            if (Frame == null || Frame.Body == null || FrameStyle != newStyleID || force)
            {
                FrameStyle = newStyleID;
                Spawn();
            }
        }

        public void Spawn()
        {
            // When the frame is missing, CreateFrame rebuilds it from the keys. That path runs
            // SetState and can spawn a body before this method goes on with the current
            // FrameStyle.
            if (Frame == null || Frame.Equals(null))
            {
                CreateFrame();
            }


            string framePath = string.Empty;


            // The style maps to a prefab path by neighbour count and pattern, e.g. 6 (neighbours 1
            // and 2) loads Frame_2_1; any value outside 0 to 14 uses Frame_4.
            switch (FrameStyle)
            {
                case 0: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_0"; break;

                case 1: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_1_0"; break;

                case 2: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_1_1"; break;

                case 3: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_1_2"; break;

                case 4: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_1_3"; break;

                case 5: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_2_0"; break;

                case 6: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_2_1"; break;

                case 7: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_2_2"; break;

                case 8: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_2_3"; break;

                case 9: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_2_4"; break;

                case 10: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_2_5"; break;

                case 11: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_3_0"; break;

                case 12: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_3_1"; break;

                case 13: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_3_2"; break;

                case 14: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_3_3"; break;

                default: framePath = "Infrastructure/Sidewalks/Frames/Styles/Frame_4"; break;
            }


            // Frame can still be null here if the section or piece lookup in CreateFrame failed,
            // or if the piece was already constructed.
            if (Frame != null)
            {
                Frame.Spawn(framePath);
            }
        }





        public void Remove(int sectionKey, int pieceKey)
        {
            // Ignores calls for other keys, so a remove request can be sent to every frame record.
            if (SectionKey == sectionKey && PieceKey == pieceKey) Remove();
        }

        public void Remove()
        {
            // Lets a constructed piece refresh its pedestrian node; CheckPedestrianNode returns at
            // once for unbuilt pieces.
            Piece piece = Sidewalk.Instance.get_Piece(SectionKey, PieceKey);

            if (piece != null)
            {
                piece.CheckPedestrianNode();
            }


            if (Frame != null)
            {
                Frame.Destroy();
            }
        }
    }
}
