/*
 * Turns a design structure into a flat list of Section build steps: framing, wall and floor
 * covers, paint, a roof and placed items, each level in turn. create_ConstructionPlan clears the
 * shared lists, splits doors and windows out of the structure's items, and then traces each
 * level's outline segments. Along each segment it lays plates, corner studs, inner studs and door
 * or window frames. The two GetMeshData overloads build every solid piece as a box or a wedge, and
 * each piece is wrapped in a Section tagged with Key and a SectionAction. Sections, FramedItems
 * and UsedItems are shared by all these steps, so for each level the framing walk has to run
 * before SetUsedItems.
 */
using Brivenex.City.Design;
using Brivenex.Items;
using Brivenex.Mesh;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.City.Construction
{
    /// <summary>
    /// The public fields are both the result and the working state: each create_ConstructionPlan
    /// call clears the same list instances and refills them in place instead of replacing them.
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// Passed into every Section.Initialize call, so every section of one plan carries the same
        /// key.
        /// </summary>
        public int Key;
        /// <summary>
        /// Set from the baseHeight argument of create_ConstructionPlan and read only by
        /// GetLevelIndexAt, where heights below BaseHeight + 0.5 count as level 0.
        /// </summary>
        public float BaseHeight = 0f;
        /// <summary>
        /// False from the start of create_ConstructionPlan until its last line; if any step throws,
        /// it stays false while Sections holds a partial plan.
        /// </summary>
        public bool Complete = false;
        /// <summary>
        /// Output list in build order. For each level: sole plate (levels above 0 only), corner
        /// studs, top plate, inner studs and frames, framed openings, wall covers, floor covers,
        /// wall paint, floor paint, roof (levels above 0 only), then the remaining items.
        /// </summary>
        public List<Section> Sections = new List<Section>();
        /// <summary>
        /// Doors and windows still waiting for a frame. Step removes an entry once it frames it, so
        /// an opening reached again from another segment is not framed twice.
        /// </summary>
        public List<DesignData> FramedItems = new List<DesignData>();
        /// <summary>
        /// Doors and windows already framed. create_ConstructionPlan clears this list, and
        /// SetUsedItems emits every entry whose LevelIndex matches the level being built.
        /// </summary>
        public List<DesignData> UsedItems = new List<DesignData>();


        /// <summary>
        /// Rebuilds the whole plan for structure. Level 0 gets no sole plate and no roof, and every
        /// higher level gets both. Heights are spaced 3 units per level.
        /// </summary>
        public void create_ConstructionPlan(int key, Structure.Structure structure, float baseHeight)
        {
            Debug.Log("<color=magenta>GetConstructionPlan</color> ( key: " + key + ", baseHeight: " + baseHeight + " )");

            // Nothing from an earlier call survives this reset, so the same instance can be reused
            // for another structure.
            Complete = false;
            Key = key;
            Sections.Clear();
            FramedItems.Clear();
            UsedItems.Clear();

            // A separate list, so removing doors and windows below leaves structure.Items itself
            // unchanged.
            List<DesignData> allItems = new List<DesignData>();
            allItems.AddRange(structure.Items);

            List<Points> allPoints = new List<Points>();

            BaseHeight = baseHeight;

            // Walking backwards keeps RemoveAt from shifting entries not yet visited. For example,
            // [door, chair, window] loses the window at index 2, then the door at index 0, leaving
            // [chair].
            for (int i = allItems.Count - 1; i >= 0; i--)
            {
                if (allItems[i].ItemType == ItemType.DOORS || allItems[i].ItemType == ItemType.WINDOWS)
                {
                    FramedItems.Add(allItems[i]);
                    allItems.RemoveAt(i);
                }
            }

            //  Look at each level...
            for (int i = 0; i < structure.Levels.Count; i++)
            {
                // allPoints is emptied at the bottom of this loop, so it holds only this level's
                // outline polylines; each Points entry is traced as a closed loop.
                allPoints.AddRange(structure.Levels[i].OutsidePoints);

                Points[] points = allPoints.ToArray();

                // SetInnerStuds must run before SetUsedItems, because Step is what moves framed
                // doors and windows into UsedItems.
                if (i == 0)
                {
                    SetCornerStuds(points, structure.Center);
                    SetTopPlate(points, structure.Center);
                    SetInnerStuds(i, points, structure.Center);
                    SetUsedItems(i, structure.Levels[i]);
                    SetOuterWalls(points, structure.Center);
                    CoverFloors(structure.Levels[i].Rows.ToArray(), structure.Center);

                    // For level 0 the wall paint target sits 0.5 below the floor: 0 * 3 - (0.25 +
                    // 0.125 + 0.125) = -0.5.
                    float finalH = i * 3f - (0.25f + 0.125f + 0.125f);

                    PaintWalls(structure.Levels[i].WallPieces.ToArray(),
                               GetCorners(structure.Width, structure.Depth, structure.Center, finalH), 
                               structure.Center + Vector3.up * (finalH));

                    // Floor paint sits at 3 units per level: 0, 3, 6 and so on.
                    finalH = i * 3f;

                    PaintFloors(structure.Levels[i].FloorPieces.ToArray(),
                                GetCorners(structure.Width, structure.Depth, structure.Center, finalH), 
                                structure.Center + Vector3.up * (finalH));

                    // allItems no longer holds doors or windows, so those reach Sections only
                    // through SetUsedItems after they are framed.
                    SetItems(i, allItems, structure.Levels[i]);
                }
                else
                {
                    // Only levels above 0 get a sole plate; level 0 starts with its corner studs.
                    SetSolePlate(points, structure.Center);
                    SetCornerStuds(points, structure.Center);
                    SetTopPlate(points, structure.Center);
                    SetInnerStuds(i, points, structure.Center);
                    SetUsedItems(i, structure.Levels[i]);
                    SetOuterWalls(points, structure.Center);
                    CoverFloors(structure.Levels[i].Rows.ToArray(), structure.Center);

                    // Upper levels drop the wall paint target one more unit, so level 1 gets 3 -
                    // 1.5 = 1.5 and level 2 gets 4.5.
                    float finalH = i * 3f - (0.25f + 0.125f + .125f + 1f);

                    PaintWalls(structure.Levels[i].WallPieces.ToArray(),
                               GetCorners(structure.Width, structure.Depth, structure.Center, finalH),
                               structure.Center + Vector3.up * (finalH));

                    finalH = i * 3f;

                    PaintFloors(structure.Levels[i].FloorPieces.ToArray(),
                                GetCorners(structure.Width, structure.Depth, structure.Center, finalH),
                                structure.Center + Vector3.up * (finalH));

                    // The roof target sits 0.5 above the level's floor height, for example 3.5 for
                    // level 1.
                    finalH = i * 3f + 0.5f;

                    SetRoof(structure.Levels[i].Roof,
                            GetCorners(structure.Width, structure.Depth, structure.Center, finalH),
                            structure.Center + Vector3.up * (finalH));

                    SetItems(i, allItems, structure.Levels[i]);
                }

                // Cleared so the next level traces only its own outline.
                allPoints.Clear();
            }

            Complete = true;
        }

        /// <summary>
        /// Lays a sole plate 0.125 deep under each outline segment. Its top is 2.875 below the
        /// outline, exactly where the inner studs (dropped 0.25, 2.625 long) end, and its bottom is
        /// 3.0 below.
        /// </summary>
        private void SetSolePlate(Points[] points, Vector3 structureCenter)
        {
            //  Sole plate..
            for (int i = 0; i < points.Length; i++)
            {
                Point[] point = points[i].Array;

                // j runs up to point.Length inclusive so the last pass closes the loop. With 4
                // points the segments are 0→1, 1→2, 2→3 and 3→0.
                for (int j = 1; j <= point.Length; j++)
                {
                    if (j == point.Length)
                        SetPlate(SectionAction.SOLE_PLATE, point[j - 1].Vector, point[0].Vector, 2.875f, 0.125f, structureCenter);
                    else
                        SetPlate(SectionAction.SOLE_PLATE, point[j - 1].Vector, point[j].Vector, 2.875f, 0.125f, structureCenter);
                }
            }
        }

        /// <summary>
        /// Puts two corner studs on every segment: one at its start facing along it (SetStudTo) and
        /// one at its end (SetStudFrom). Each outline vertex therefore gets a stud from both
        /// segments that meet there. These studs start 0.25 below the outline and run 2.675 down.
        /// </summary>
        private void SetCornerStuds(Points[] points, Vector3 structureCenter)
        {
            //  Corner Studs..
            for (int i = 0; i < points.Length; i++)
            {
                Point[] point = points[i].Array;

                for (int j = 1; j <= point.Length; j++)
                {
                    if (j == point.Length)
                    {
                        // Closing segment: the end stud sits at point[0] and is oriented by the
                        // direction from the last point back to the first.
                        SetStudTo(SectionAction.CORNER_STUD, point[j - 1].Vector, point[0].Vector, .25f, 2.675f, structureCenter);
                        SetStudFrom(SectionAction.CORNER_STUD, point[0].Vector, point[j - 1].Vector, .25f, 2.675f, structureCenter);
                    }
                    else
                    {
                        SetStudTo(SectionAction.CORNER_STUD, point[j - 1].Vector, point[j].Vector, .25f, 2.675f, structureCenter);
                        SetStudFrom(SectionAction.CORNER_STUD, point[j].Vector, point[j - 1].Vector, .25f, 2.675f, structureCenter);
                    }
                }
            }
        }

        /// <summary>
        /// The top plate starts at the outline height and is 0.25 deep, so it ends exactly where
        /// the studs, dropped 0.25, begin.
        /// </summary>
        private void SetTopPlate(Points[] points, Vector3 structureCenter)
        {
            //  Top plate..
            for (int i = 0; i < points.Length; i++)
            {
                Point[] point = points[i].Array;

                for (int j = 1; j <= point.Length; j++)
                {
                    if (j == point.Length)
                        SetPlate(SectionAction.TOP_PLATE, point[j - 1].Vector, point[0].Vector, 0f, 0.25f, structureCenter);
                    else
                        SetPlate(SectionAction.TOP_PLATE, point[j - 1].Vector, point[j].Vector, 0f, 0.25f, structureCenter);
                }
            }
        }

        /// <summary>
        /// For each segment the walk runs from point[j-1] toward point[j], and from the last point
        /// back to the first, placing studs and frames through StartStep and Step.
        /// </summary>
        private void SetInnerStuds(int level, Points[] points, Vector3 structureCenter)
        {
            //   Inner Studs..
            for (int i = 0; i < points.Length; i++)
            {
                Point[] point = points[i].Array;

                for (int j = 1; j <= point.Length; j++)
                {
                    if (j == point.Length)
                        StartStep(level, point[0].Vector, point[j - 1].Vector, structureCenter);
                    else
                        StartStep(level, point[j].Vector, point[j - 1].Vector, structureCenter);
                }
            }
        }

        /// <summary>
        /// Starts the walk 0.5 in from the segment's start so the first inner stud clears the
        /// corner stud there. The direction is taken once from the whole segment and reused on
        /// every step.
        /// </summary>
        private void StartStep(int level, Vector3 target, Vector3 point, Vector3 structureCenter)
        {
            Step(level, target, Brivenexf.GetUnitDirection(point.x, point.z, target.x, target.z), Vector3.MoveTowards(point, target, 0.5f), 0.5f, structureCenter);
        }

        /// <summary>
        /// Recursive walk toward target in steps of length. At each point it either frames the
        /// first qualifying door or window on this level and jumps past it, or places a stud and
        /// moves one step. Every stud stands at least length short of target. For example, a 3-long
        /// segment walked in 0.5 steps gets studs at 0.5, 1.0, 1.5, 2.0 and 2.5. Recursion depth
        /// grows with segment length divided by length.
        /// </summary>
        private void Step(int level, Vector3 target, byte direction, Vector3 point, float length, Vector3 structureCenter)
        {
            if (Vector3.Distance(point, target) < length)
                return;

            // RemoveAt inside this loop does not skip entries, because each branch returns right
            // after it.
            for (int i = 0; i < FramedItems.Count; i++)
            {
                // The LevelIndex test filters first; ItemCheck then asks whether the item is
                // within reach of this step.
                if (FramedItems[i].LevelIndex == level && ItemCheck(direction, point, target, FramedItems[i], length, structureCenter))
                {
                    Bounds bounds = FramedItems[i].Bounds;

                    // Checks the item's actual height as well. An item that passes ItemCheck but
                    // fails this test stays in FramedItems, and the loop moves on to later items
                    // or to a plain stud.
                    if (CorrectLevel(level, FramedItems[i].Position.y, FramedItems[i].ItemType))
                    {
                        // Bounds.extents are half sizes, so the larger horizontal one doubled is
                        // the opening's full width. For example, extents (0.5, 1, 0.1) give 1.0.
                        // The frame methods use the undoubled value.
                        float width = (bounds.extents.x > bounds.extents.z) ? bounds.extents.x : bounds.extents.z;
                        width *= 2f;

                        if (FramedItems[i].ItemType == ItemType.DOORS)
                        {
                            // Moved into UsedItems before framing, so SetUsedItems for this level
                            // emits the door itself as a section.
                            UsedItems.Add(FramedItems[i]);
                            FramedItems.RemoveAt(i);

                            SetDoorFrame(bounds, direction, target, point, structureCenter);

                            // Jumps the full opening width plus one step, for example 1.0 + 0.5 =
                            // 1.5 forward. MoveTowards never passes target, so a jump beyond the
                            // end lands on target and the next call stops.
                            Step(level, target, direction, Vector3.MoveTowards(point, target, width + length), length, structureCenter);

                            return;
                        }
                        else
                        {
                            UsedItems.Add(FramedItems[i]);
                            FramedItems.RemoveAt(i);

                            SetWindowFrame(bounds, direction, target, point, structureCenter);

                            Step(level, target, direction, Vector3.MoveTowards(point, target, width + length), length, structureCenter);

                            return;
                        }
                    }
                }
            }

            // A plain stud, dropped 0.25 and 2.625 long, so it ends 2.875 below the outline, on
            // the sole plate's top.
            SetStudTo(SectionAction.STUD, point, target, 0.25f, 2.625f, structureCenter);

            Step(level, target, direction, Vector3.MoveTowards(point, target, length), length, structureCenter);
        }

        /// <summary>
        /// Emits a section for each framed door or window whose LevelIndex equals levelIndex.
        /// UsedItems keeps growing over the whole plan, so this filter stops earlier levels'
        /// openings from being emitted again.
        /// </summary>
        private void SetUsedItems(int levelIndex, Structure.Level level)
        {
            //  Add all the window and door items for this level..
            for (int i = 0; i < UsedItems.Count; i++)
            {
                if (levelIndex == UsedItems[i].LevelIndex)
                {
                    Section section = new Section();

                    if (UsedItems[i].ItemType == ItemType.STAIRS)
                        section.Initialize(Key, SectionAction.STAIRCASE, UsedItems[i]);
                    else
                        section.Initialize(Key, SectionAction.ITEM, UsedItems[i]);

                    Sections.Add(section);
                }
            }
        }

        /// <summary>
        /// Covers each outline segment with wall panels, walking from point[j-1] toward point[j]
        /// the same way the inner studs do.
        /// </summary>
        private void SetOuterWalls(Points[] points, Vector3 structureCenter)
        {
            //  Cover the outside walls..

            for (int i = 0; i < points.Length; i++)
            {
                Point[] point = points[i].Array;

                for (int j = 1; j <= point.Length; j++)
                {
                    if (j == point.Length)
                        CoverWalls(point[0].Vector, point[j - 1].Vector, structureCenter);
                    else
                        CoverWalls(point[j].Vector, point[j - 1].Vector, structureCenter);
                }
            }
        }

        private void CoverWalls(Vector3 target, Vector3 point, Vector3 structureCenter)
        {
            StepAlongWall(target, Brivenexf.GetUnitDirection(point.x, point.z, target.x, target.z), point, 1f, structureCenter);
        }

        /// <summary>
        /// Recursive walk laying one panel per step (1 unit from CoverWalls), each 3 tall and 0.25
        /// thick. The last call always adds a panel for whatever remains. A 3.4-long segment gets
        /// panels of 1, 1, 1 and 0.4; a 3.0 segment ends with a zero-length panel.
        /// </summary>
        private void StepAlongWall(Vector3 target, byte direction, Vector3 point, float length, Vector3 structureCenter)
        {
            if (Vector3.Distance(point, target) < length)
            {
                SetWallCover(SectionAction.WALL_COVER, direction, point, target, 0f, 3f, structureCenter);

                return;
            }

            SetWallCover(SectionAction.WALL_COVER, direction, point, Vector3.MoveTowards(point, target, length), 0f, 3f, structureCenter);

            StepAlongWall(target, direction, Vector3.MoveTowards(point, target, length), length, structureCenter);
        }

        /// <summary>
        /// Sends every block of every row on this level to SetFloorCover, which skips voids and
        /// chooses between a full slab and a triangle.
        /// </summary>
        private void CoverFloors(Row[] rows, Vector3 structureCenter)
        {
            //  Cover the floors..

            for (int i = 0; i < rows.Length; i++)
            {
                for (int j = 0; j < rows[i].Blocks.Count; j++)
                {
                    SetFloorCover(rows[i].Blocks[j], structureCenter);
                }
            }
        }

        /// <summary>
        /// Adds one WALL_PAINT section per siding piece. All pieces of one call share the same
        /// corner array and target, so they get the same build position.
        /// </summary>
        private void PaintWalls(Structure.Piece[] siding, Vector3[] corners, Vector3 target)
        {
            //  Add all the siding meshes here..

            for (int i = 0; i < siding.Length; i++)
            {
                Section section = new Section();
                section.Initialize(Key, SectionAction.WALL_PAINT, siding[i].MeshData, siding[i].MaterialData);

                //  Make sure all our positions are calculated..
                section.BuildPositions = SerializableVector3.ToSerializableVector3Array(corners);
                section.Target = target;

                Sections.Add(section);
            }
        }

        /// <summary>
        /// Works like PaintWalls but for flooring pieces, tagged FLOOR_PAINT.
        /// </summary>
        private void PaintFloors(Structure.Piece[] flooring, Vector3[] corners, Vector3 target)
        {
            //  Add all the flooring meshes here..

            for (int i = 0; i < flooring.Length; i++)
            {
                Section section = new Section();
                section.Initialize(Key, SectionAction.FLOOR_PAINT, flooring[i].MeshData, flooring[i].MaterialData);

                //  Make sure all our positions are calculated..
                section.BuildPositions = SerializableVector3.ToSerializableVector3Array(corners);
                section.Target = target;

                Sections.Add(section);
            }
        }

        /// <summary>
        /// Emits a section for each remaining item whose LevelIndex matches. Doors and windows were
        /// already taken out of list, so only other items arrive here.
        /// </summary>
        private void SetItems(int levelIndex, List<DesignData> list, Structure.Level level)
        {
            //  Add all the remaining items for this level..
            for (int i = 0; i < list.Count; i++)
            {
                if (levelIndex == list[i].LevelIndex)
                {
                    Section section = new Section();

                    if (list[i].ItemType == ItemType.STAIRS)
                        section.Initialize(Key, SectionAction.STAIRCASE, list[i]);
                    else
                        section.Initialize(Key, SectionAction.ITEM, list[i]);

                    Sections.Add(section);
                }
            }
        }

        /// <summary>
        /// Adds a single ROOF section for the level. Its build position is the one random corner
        /// from GetCorners.
        /// </summary>
        private void SetRoof(Structure.Roof roof, Vector3[] corners, Vector3 target)
        {
            Section section = new Section();
            section.Initialize(Key, SectionAction.ROOF, roof);

            //  Make sure all our positions are calculated..
            section.BuildPositions = SerializableVector3.ToSerializableVector3Array(corners);
            section.Target = target;

            Sections.Add(section);
        }

        //  Used for the Sole_Plate and the Top_Plate..
        private void SetPlate(SectionAction type, Vector3 point_0, Vector3 point_1, float initial, float final, Vector3 structureCenter)
        {
            // Works out direction and length from the two end points, then hands off to the
            // overload below. Used for sole, top, header and sill plates.
            byte direction = Brivenexf.GetUnitDirection(point_0.x, point_0.z, point_1.x, point_1.z);
            float length = Mathf.Abs(Vector3.Distance(point_0, point_1));

            SetPlate(type, direction, point_0, initial, final, length, structureCenter);
        }

        //  Used internally by SetPlate() to reduce code rework..
        private void SetPlate(SectionAction type, byte direction, Vector3 point, float initial, float final, float length, Vector3 structureCenter)
        {
            // Builds a plate footprint starting at point lowered by initial, running length along
            // direction and 0.25 across it, then extruded final deep. Cases 1, 3, 5 and 7 run
            // along +z, +x, -z and -x, and the even cases along the diagonals between them. The
            // 0.25 offset is always the same quarter turn from the run direction. Any other
            // direction is logged and adds no section.
            point.y -= initial;

            Vector3 point_0, point_1, point_2, point_3;

            switch (direction)
            {
                case 0:
                    point_2 = point;
                    point_1 = point + new Vector3(-1f, 0f, 1f).normalized * length;
                    Vector3 sum = new Vector3(-1f, 0f, -1f).normalized * 0.25f;
                    point_0 = point_1 + sum;
                    point_3 = point_2 + sum;
                    break;
                case 1:
                    point_2 = point;
                    point_1 = point + new Vector3(0f, 0f, 1).normalized * length;
                    sum = new Vector3(-1f, 0f, 0f) * 0.25f;
                    point_0 = point_1 + sum;
                    point_3 = point_2 + sum;

                    break;
                case 2:

                    point_3 = point;
                    point_2 = point + new Vector3(1f, 0f, 1f).normalized * length;
                    sum = new Vector3(-1f, 0f, 1f).normalized * 0.25f;
                    point_1 = point_2 + sum;
                    point_0 = point_3 + sum;
                    break;
                case 3:
                    point_3 = point;
                    point_2 = point + new Vector3(1f, 0f, 0f).normalized * length;
                    sum = new Vector3(0f, 0f, 1f) * 0.25f;
                    point_1 = point_2 + sum;
                    point_0 = point_3 + sum;
                    break;
                case 4:
                    point_3 = point;
                    point_2 = point + new Vector3(1f, 0f, -1f).normalized * length;
                    sum = new Vector3(1f, 0f, 1f).normalized * 0.25f;
                    point_1 = point_2 + sum;
                    point_0 = point_3 + sum;
                    break;
                case 5:
                    point_0 = point;
                    point_3 = point + new Vector3(0f, 0f, -1f).normalized * length;
                    sum = new Vector3(1, 0f, 0f) * 0.25f;
                    point_2 = point_3 + sum;
                    point_1 = point_0 + sum;
                    break;
                case 6:
                    point_1 = point;
                    point_0 = point + new Vector3(-1f, 0f, -1f).normalized * length;
                    sum = new Vector3(1f, 0f, -1f).normalized * 0.25f;
                    point_3 = point_0 + sum;
                    point_2 = point_1 + sum;
                    break;
                case 7:
                    point_1 = point;
                    point_0 = point + new Vector3(-1f, 0f, 0f).normalized * length;
                    sum = new Vector3(0f, 0f, -1f) * 0.25f;
                    point_3 = point_0 + sum;
                    point_2 = point_1 + sum;
                    break;
                default:
                    Debug.Log("Bad Direction: " + direction + " For point: " + point);
                    return;
            }

            Section section = new Section();
            
            section.Initialize(Key, type, GetMeshData(point_0, point_1, point_2, point_3, final), structureCenter);
            
            Sections.Add(section);
        }

        /// <summary>
        /// Places a stud with one corner at point, lowered by initial, extruded length deep. Its
        /// 0.125 side runs along the wall toward target, and its 0.25 side lies across the wall on
        /// the same side as the plates' 0.25 width. Used for corner studs at a segment's start and
        /// for inner studs.
        /// </summary>
        private void SetStudTo(SectionAction type, Vector3 point, Vector3 target, float initial, float length, Vector3 structureCenter)
        {
            point.y -= initial;

            Vector3 point_0 = point, point_1 = point, point_2 = point, point_3 = point;

            switch (Brivenexf.GetUnitDirection(point.x, point.z, target.x, target.z))
            {
                case 0:
                    point_2 = point;
                    point_3 = point_2 + new Vector3(-1f, 0f, -1f).normalized * 0.25f;
                    point_0 = point_3 + new Vector3(-1f, 0f, 1f).normalized * 0.125f;
                    point_1 = point_2 + new Vector3(-1f, 0f, 1f).normalized * 0.125f;
                    break;
                case 1:
                    point_2 = point;
                    point_3 = point_2 + new Vector3(-1f, 0f, 0f).normalized * 0.25f;
                    point_0 = point_3 + new Vector3(0f, 0f, 1).normalized * 0.125f;
                    point_1 = point_2 + new Vector3(0f, 0f, 1).normalized * 0.125f;
                    break;
                case 2:

                    point_2 = point;
                    point_3 = point_2 + new Vector3(-1f, 0f, 1f).normalized * 0.25f;
                    point_0 = point_3 + new Vector3(1f, 0f, 1f).normalized * 0.125f;
                    point_1 = point_2 + new Vector3(1f, 0f, 1f).normalized * 0.125f;
                    break;
                case 3:
                    point_3 = point;
                    point_0 = point_3 + new Vector3(0f, 0f, 1f).normalized * 0.25f;
                    point_1 = point_0 + new Vector3(1f, 0f, 0f).normalized * 0.125f;
                    point_2 = point_3 + new Vector3(1f, 0f, 0f).normalized * 0.125f;
                    break;
                case 4:
                    point_0 = point;
                    point_1 = point_0 + new Vector3(1f, 0f, 1f).normalized * 0.25f;
                    point_2 = point_1 + new Vector3(1f, 0f, -1f).normalized * 0.125f;
                    point_3 = point_0 + new Vector3(1f, 0f, -1f).normalized * 0.125f;
                    break;
                case 5:
                    point_0 = point;
                    point_1 = point_0 + new Vector3(1f, 0f, 0f).normalized * 0.25f;
                    point_2 = point_1 + new Vector3(0f, 0f, -1f).normalized * 0.125f;
                    point_3 = point_0 + new Vector3(0f, 0f, -1f).normalized * 0.125f;
                    break;
                case 6:
                    point_0 = point;
                    point_1 = point_0 + new Vector3(1f, 0f, -1f).normalized * 0.25f;
                    point_2 = point_1 + new Vector3(-1f, 0f, -1f).normalized * 0.125f;
                    point_3 = point_0 + new Vector3(-1f, 0f, -1f).normalized * 0.125f;
                    break;
                case 7:
                    point_1 = point;
                    point_2 = point_1 + new Vector3(0f, 0f, -1f).normalized * 0.25f;
                    point_0 = point_1 + new Vector3(-1f, 0f, 0f).normalized * 0.125f;
                    point_3 = point_2 + new Vector3(-1f, 0f, 0f).normalized * 0.125f;
                    break;
            }

            Section section = new Section();
            section.Initialize(Key, type, GetMeshData(point_0, point_1, point_2, point_3, length), structureCenter);
            Sections.Add(section);
        }

        /// <summary>
        /// Builds the same footprint as SetStudTo but for a segment's end. The direction is taken
        /// from PREVIOUS to point, and the 0.125 side runs back toward PREVIOUS so the stud stays
        /// on the segment. The red ray marks point for 25 seconds in the editor's scene view.
        /// </summary>
        private void SetStudFrom(SectionAction type, Vector3 point, Vector3 PREVIOUS, float initial, float length, Vector3 structureCenter)
        {
            Debug.DrawRay(point, Vector3.up, Color.red, 25f);
            point.y -= initial;

            Vector3 point_0 = point, point_1 = point, point_2 = point, point_3 = point;

            switch (Brivenexf.GetUnitDirection(PREVIOUS.x, PREVIOUS.z, point.x, point.z))
            {
                case 0:
                    point_1 = point;
                    point_0 = point_1 + new Vector3(-1f, 0f, -1f).normalized * 0.25f;
                    point_2 = point_1 + new Vector3(1f, 0f, -1f).normalized * 0.125f;
                    point_3 = point_0 + new Vector3(1f, 0f, -1f).normalized * 0.125f;
                    break;
                case 1:
                    point_1 = point;
                    point_0 = point_1 + new Vector3(-1f, 0f, 0f).normalized * 0.25f;
                    point_2 = point_1 + new Vector3(0f, 0f, -1f).normalized * 0.125f;
                    point_3 = point_0 + new Vector3(0f, 0f, -1f).normalized * 0.125f;
                    break;
                case 2:
                    point_1 = point;
                    point_0 = point_1 + new Vector3(-1f, 0f, 1f).normalized * 0.25f;
                    point_2 = point_1 + new Vector3(-1f, 0f, -1f).normalized * 0.125f;
                    point_3 = point_0 + new Vector3(-1f, 0f, -1f).normalized * 0.125f;
                    break;
                case 3:
                    point_2 = point;
                    point_1 = point_2 + new Vector3(0f, 0f, 1f).normalized * 0.25f;
                    point_0 = point_1 + new Vector3(-1f, 0f, 0f).normalized * 0.125f;
                    point_3 = point_2 + new Vector3(-1f, 0f, 0f).normalized * 0.125f;
                    break;
                case 4:
                    point_3 = point;
                    point_2 = point_3 + new Vector3(1f, 0f, 1f).normalized * 0.25f;
                    point_0 = point_3 + new Vector3(-1f, 0f, 1f).normalized * 0.125f;
                    point_1 = point_2 + new Vector3(-1f, 0f, 1f).normalized * 0.125f;
                    break;
                case 5:
                    point_3 = point;
                    point_2 = point_3 + new Vector3(1f, 0f, 0f).normalized * 0.25f;
                    point_0 = point_3 + new Vector3(0f, 0f, 1f).normalized * 0.125f;
                    point_1 = point_2 + new Vector3(0f, 0f, 1f).normalized * 0.125f;
                    break;
                case 6:
                    point_3 = point;
                    point_2 = point_3 + new Vector3(1f, 0f, -1f).normalized * 0.25f;
                    point_0 = point_3 + new Vector3(1f, 0f, 1f).normalized * 0.125f;
                    point_1 = point_2 + new Vector3(1f, 0f, 1f).normalized * 0.125f;
                    break;
                case 7:
                    point_0 = point;
                    point_3 = point_0 + new Vector3(0f, 0f, -1f).normalized * 0.25f;
                    point_1 = point_0 + new Vector3(1f, 0f, 0f).normalized * 0.125f;
                    point_2 = point_3 + new Vector3(1f, 0f, 0f).normalized * 0.125f;
                    break;
                default:
                    break;
            }

            Section section = new Section();

            section.Initialize(Key, type, GetMeshData(point_0, point_1, point_2, point_3, length), structureCenter);

            Sections.Add(section);
        }

        /// <summary>
        /// Works like SetStudFrom, but point is first moved 0.0625 forward along direction, which
        /// centres the 0.125 side on point. For direction 1 the stud spans z from point.z - 0.0625
        /// to point.z + 0.0625. Used for king, trimmer and cripple studs.
        /// </summary>
        private void SetStudCentered(SectionAction type, Vector3 point, byte direction, float initial, float length, Vector3 structureCenter)
        {
            point.y -= initial;

            Vector3 point_0 = point, point_1 = point, point_2 = point, point_3 = point;

            switch (direction)
            {
                case 0:
                    point_1 = point + new Vector3(-1f, 0f, 1f).normalized * (0.0625f);
                    point_0 = point_1 + new Vector3(-1f, 0f, -1f).normalized * 0.25f;
                    point_2 = point_1 + new Vector3(1f, 0f, -1f).normalized * 0.125f;
                    point_3 = point_0 + new Vector3(1f, 0f, -1f).normalized * 0.125f;
                    break;
                case 1:
                    point_1 = point + new Vector3(0f, 0f, 1f).normalized * (0.0625f);
                    point_0 = point_1 + new Vector3(-1f, 0f, 0f).normalized * 0.25f;
                    point_2 = point_1 + new Vector3(0f, 0f, -1f).normalized * 0.125f;
                    point_3 = point_0 + new Vector3(0f, 0f, -1f).normalized * 0.125f;
                    break;
                case 2:
                    point_1 = point + new Vector3(1f, 0f, 1f).normalized * (0.0625f);
                    point_0 = point_1 + new Vector3(-1f, 0f, 1f).normalized * 0.25f;
                    point_2 = point_1 + new Vector3(-1f, 0f, -1f).normalized * 0.125f;
                    point_3 = point_0 + new Vector3(-1f, 0f, -1f).normalized * 0.125f;
                    break;
                case 3:
                    point_2 = point + new Vector3(1f, 0f, 0f).normalized * (0.0625f);
                    point_1 = point_2 + new Vector3(0f, 0f, 1f).normalized * 0.25f;
                    point_0 = point_1 + new Vector3(-1f, 0f, 0f).normalized * 0.125f;
                    point_3 = point_2 + new Vector3(-1f, 0f, 0f).normalized * 0.125f;
                    break;
                case 4:
                    point_3 = point + new Vector3(1f, 0f, -1f).normalized * (0.0625f);
                    point_2 = point_3 + new Vector3(1f, 0f, 1f).normalized * 0.25f;
                    point_0 = point_3 + new Vector3(-1f, 0f, 1f).normalized * 0.125f;
                    point_1 = point_2 + new Vector3(-1f, 0f, 1f).normalized * 0.125f;
                    break;
                case 5:
                    point_3 = point + new Vector3(0f, 0f, -1f).normalized * (0.0625f);
                    point_2 = point_3 + new Vector3(1f, 0f, 0f).normalized * 0.25f;
                    point_0 = point_3 + new Vector3(0f, 0f, 1f).normalized * 0.125f;
                    point_1 = point_2 + new Vector3(0f, 0f, 1f).normalized * 0.125f;
                    break;
                case 6:
                    point_3 = point + new Vector3(-1f, 0f, -1f).normalized * (0.0625f);
                    point_2 = point_3 + new Vector3(1f, 0f, -1f).normalized * 0.25f;
                    point_0 = point_3 + new Vector3(1f, 0f, 1f).normalized * 0.125f;
                    point_1 = point_2 + new Vector3(1f, 0f, 1f).normalized * 0.125f;
                    break;
                case 7:
                    point_0 = point + new Vector3(-1f, 0f, 0f).normalized * (0.0625f);
                    point_3 = point_0 + new Vector3(0f, 0f, -1f).normalized * 0.25f;
                    point_1 = point_0 + new Vector3(1f, 0f, 0f).normalized * 0.125f;
                    point_2 = point_3 + new Vector3(1f, 0f, 0f).normalized * 0.125f;
                    break;
                default:
                    break;
            }

            Section section = new Section();
            section.Initialize(Key, type, GetMeshData(point_0, point_1, point_2, point_3, length), structureCenter);
            Sections.Add(section);
        }

        /// <summary>
        /// Frames a door with two king studs at the opening's edges, trimmers just inside them, a
        /// header and a cripple stud above it. Worked example with height 2, so topOut is 0.625:
        /// the header is 0.125 deep, from 0.875 to 1.0 below point. The trimmers start at 1.0 and
        /// run 2 down to 3.0 below point.
        /// </summary>
        private void SetDoorFrame(Bounds bounds, byte direction, Vector3 target, Vector3 point, Vector3 structureCenter)
        {
            float height = bounds.extents.y * 2f;
            float width = (bounds.extents.x > bounds.extents.z) ? bounds.extents.x : bounds.extents.z;
            // The bounds centre, measured from the structure centre and brought to the walk's
            // height so that the MoveTowards distances below stay horizontal.
            Vector3 center = InverseTransformPoint(structureCenter, bounds.center);

            center.y = point.y;

            //  When we are lining up with a door, we can only trust one axis..
            if (WithinRange(point.x, center.x, 0.15f))
                center.x = point.x;
            else
                center.z = point.z;

            // The king studs sit width + 0.0625 from the centre on each side, one toward the
            // walk's start and one toward target; a half size of 0.5 puts them 0.5625 out.
            Vector3 king_A = Vector3.MoveTowards(center, point, width + 0.0625f);
            Vector3 king_B = Vector3.MoveTowards(center, target, width + 0.0625f);

            SetStudCentered(SectionAction.KING_STUD, king_A, direction, 0.25f, 2.625f, structureCenter);
            SetStudCentered(SectionAction.KING_STUD, king_B, direction, 0.25f, 2.625f, structureCenter);

            // The gap between the top of the opening and the 2.625 stud height; a door taller than
            // 2.625 makes it negative.
            float topOut = 2.625f - height;

            // Trimmers sit 0.125 inside each king, on the opening side.
            Vector3 trimmer_A = Vector3.MoveTowards(king_A, center, 0.125f);
            Vector3 trimmer_B = Vector3.MoveTowards(king_B, center, 0.125f);

            SetStudCentered(SectionAction.TRIMMER, trimmer_A, direction, 0.375f + topOut, height, structureCenter);
            SetStudCentered(SectionAction.TRIMMER, trimmer_B, direction, 0.375f + topOut, height, structureCenter);

            // Each end moves a further 0.0625 outward, so the header reaches the outer faces of
            // the 0.125-wide king studs.
            king_A = Vector3.MoveTowards(king_A, point, 0.0625f);
            king_B = Vector3.MoveTowards(king_B, target, 0.0625f);

            SetPlate(SectionAction.HEADER, king_A, king_B, 0.25f + topOut, (0.125f), structureCenter);

            // The cripple stud fills topOut between the underside of the top plate (0.25) and the
            // header's top: 0.25 + 0.625 = 0.875 in the door example.
            SetStudCentered(SectionAction.CRIPPLE_STUD, center, direction, 0.25f, topOut, structureCenter);
        }

        /// <summary>
        /// Frames a window like a door, but with a header, a sill, and cripple studs above the
        /// header and below the sill. Worked example with point.y 2.75, centre y 1.5 and half
        /// height 0.5, giving bottomIn 1.0 and topOut 0.25. The header spans 0.5 to 0.75 below
        /// point, the opening 0.75 to 1.75 and the sill 1.75 to 1.875. The lower cripple runs 1.875
        /// to 2.875, level with the king studs' bottom.
        /// </summary>
        private void SetWindowFrame(Bounds bounds, byte direction, Vector3 target, Vector3 point, Vector3 structureCenter)
        {
            float extents = bounds.extents.y;
            float width = (bounds.extents.x > bounds.extents.z) ? bounds.extents.x : bounds.extents.z;
            Vector3 center = InverseTransformPoint(structureCenter, bounds.center);
            // Must be computed before center.y is overwritten. point.y - center.y + extents is how
            // far the window's bottom lies below point, and bottomIn is what remains of 2.75 below
            // that.
            float bottomIn = (2.75f) - (point.y - center.y + extents);

            center.y = point.y;
            // From here on extents holds the full window height.
            extents = extents * 2f;

            //  When we are lining up with a door, we can only trust one axis..
            if (WithinRange(point.x, center.x, 0.15f))
                center.x = point.x;
            else
                center.z = point.z;

            Vector3 king_A = Vector3.MoveTowards(center, point, width + 0.0625f);
            Vector3 king_B = Vector3.MoveTowards(center, target, width + 0.0625f);

            SetStudCentered(SectionAction.KING_STUD, king_A, direction, 0.25f, 2.625f, structureCenter);
            SetStudCentered(SectionAction.KING_STUD, king_B, direction, 0.25f, 2.625f, structureCenter);

            // The space above the window: 2.25 less the window height and the part below it.
            float topOut = 2.25f - (bottomIn + extents);

            Vector3 trimmer_A = Vector3.MoveTowards(king_A, center, 0.125f);
            Vector3 trimmer_B = Vector3.MoveTowards(king_B, center, 0.125f);

            // Trimmers start at the header's bottom (0.5 + topOut) and run 2.375 - topOut, so they
            // end 2.875 below point, like the king studs.
            SetStudCentered(SectionAction.TRIMMER, trimmer_A, direction, 0.5f + topOut, (2.375f - topOut), structureCenter);
            SetStudCentered(SectionAction.TRIMMER, trimmer_B, direction, 0.5f + topOut, (2.375f - topOut), structureCenter);

            king_A = Vector3.MoveTowards(king_A, point, 0.0625f);
            king_B = Vector3.MoveTowards(king_B, target, 0.0625f);

            SetPlate(SectionAction.HEADER, king_A, king_B, 0.25f + topOut, (0.25f), structureCenter);

            SetStudCentered(SectionAction.CRIPPLE_STUD, center, direction, 0.25f, topOut, structureCenter);
            // The lower cripple starts just under the 0.125 sill and runs bottomIn down to the
            // studs' bottom line.
            SetStudCentered(SectionAction.CRIPPLE_STUD, center, direction, topOut + extents + 0.625f, bottomIn, structureCenter);

            SetPlate(SectionAction.SILL, king_A, king_B, topOut + extents + 0.5f, 0.125f, structureCenter);
        }

        //  Used for the WALL_COVER..
        private void SetWallCover(SectionAction type, byte direction, Vector3 point_0, Vector3 point_1, float initial, float final, Vector3 structureCenter)
        {
            // Takes the panel length from the two points. Direction comes from the caller, because
            // both points lie on the same segment.
            float length = Mathf.Abs(Vector3.Distance(point_0, point_1));

            SetWallCover(type, direction, point_0, initial, final, length, structureCenter);
        }

        //  Used internally by SetWallCover() to reduce code rework..
        private void SetWallCover(SectionAction type, byte direction, Vector3 point, float initial, float final, float length, Vector3 structureCenter)
        {
            // Lays a panel with the same corner layout as the plate overload: length along
            // direction, 0.25 across it and final deep, starting initial below point. Unknown
            // directions are logged and add no section.
            point.y -= initial;

            Vector3 point_0, point_1, point_2, point_3;

            switch (direction)
            {
                case 0:
                    point_2 = point;
                    point_1 = point + new Vector3(-1f, 0f, 1f).normalized * length;
                    Vector3 sum = new Vector3(-1f, 0f, -1f).normalized * 0.25f;
                    point_0 = point_1 + sum;
                    point_3 = point_2 + sum;
                    break;
                case 1:
                    point_2 = point;
                    point_1 = point + new Vector3(0f, 0f, 1).normalized * length;
                    sum = new Vector3(-1f, 0f, 0f) * 0.25f;
                    point_0 = point_1 + sum;
                    point_3 = point_2 + sum;

                    break;
                case 2:

                    point_3 = point;
                    point_2 = point + new Vector3(1f, 0f, 1f).normalized * length;
                    sum = new Vector3(-1f, 0f, 1f).normalized * 0.25f;
                    point_1 = point_2 + sum;
                    point_0 = point_3 + sum;
                    break;
                case 3:
                    point_3 = point;
                    point_2 = point + new Vector3(1f, 0f, 0f).normalized * length;
                    sum = new Vector3(0f, 0f, 1f) * 0.25f;
                    point_1 = point_2 + sum;
                    point_0 = point_3 + sum;
                    break;
                case 4:
                    point_3 = point;
                    point_2 = point + new Vector3(1f, 0f, -1f).normalized * length;
                    sum = new Vector3(1f, 0f, 1f).normalized * 0.25f;
                    point_1 = point_2 + sum;
                    point_0 = point_3 + sum;
                    break;
                case 5:
                    point_0 = point;
                    point_3 = point + new Vector3(0f, 0f, -1f).normalized * length;
                    sum = new Vector3(1, 0f, 0f) * 0.25f;
                    point_2 = point_3 + sum;
                    point_1 = point_0 + sum;
                    break;
                case 6:
                    point_1 = point;
                    point_0 = point + new Vector3(-1f, 0f, -1f).normalized * length;
                    sum = new Vector3(1f, 0f, -1f).normalized * 0.25f;
                    point_3 = point_0 + sum;
                    point_2 = point_1 + sum;
                    break;
                case 7:
                    point_1 = point;
                    point_0 = point + new Vector3(-1f, 0f, 0f).normalized * length;
                    sum = new Vector3(0f, 0f, -1f) * 0.25f;
                    point_3 = point_0 + sum;
                    point_2 = point_1 + sum;
                    break;
                default:
                    Debug.Log("Bad Direction: " + direction + " For point: " + point);
                    return;
            }

            Section section = new Section();

            section.Initialize(Key, type, GetMeshData(point_0, point_1, point_2, point_3, final), structureCenter);

            Sections.Add(section);
        }

        private void SetFloorCover(Design.Block block, Vector3 structureCenter)
        {
            //  Watch out for voids..

            if (block.Value == 0)
                return;

            // Each block becomes a 0.125-thick slab 0.05 below its vertices. Value 1 gives the
            // full quad, and values 2 to 5 give a triangle without vertex 2, 3, 0 or 1
            // respectively. Value 0 has already returned, and any other value builds a section
            // that is never added.
            Vector3 point_0 = block.Vertex_0;
            point_0.y -= 0.05f;
            Vector3 point_1 = block.Vertex_1;
            point_1.y -= 0.05f;
            Vector3 point_2 = block.Vertex_2;
            point_2.y -= 0.05f;
            Vector3 point_3 = block.Vertex_3;
            point_3.y -= 0.05f;

            Section section = new Section();

            switch (block.Value)
            {
                case 1:
                    section.Initialize(Key, SectionAction.FLOOR_COVER, GetMeshData(point_0, point_1, point_2, point_3, 0.125f), structureCenter);
                    Sections.Add(section);
                    break;
                case 2:
                    section.Initialize(Key, SectionAction.FLOOR_COVER, GetMeshData(point_0, point_1, point_3, 0.125f), structureCenter);
                    Sections.Add(section);
                    break;
                case 3:
                    section.Initialize(Key, SectionAction.FLOOR_COVER, GetMeshData(point_0, point_1, point_2, 0.125f), structureCenter);
                    Sections.Add(section);
                    break;
                case 4:
                    section.Initialize(Key, SectionAction.FLOOR_COVER, GetMeshData(point_1, point_2, point_3, 0.125f), structureCenter);
                    Sections.Add(section);
                    break;
                case 5:
                    section.Initialize(Key, SectionAction.FLOOR_COVER, GetMeshData(point_0, point_2, point_3, 0.125f), structureCenter);
                    Sections.Add(section);
                    break;
            }
        }

        /// <summary>
        /// Extrudes a quad footprint depth downwards into a box. Each face has its own four
        /// vertices so it can carry a full 0–1 UV square, giving 24 vertices and 12 triangles, and
        /// FaceCount is set to that vertex count. Side faces join corners 0-1, 1-2, 2-3 and 3-0, so
        /// the points are expected in order around the footprint.
        /// </summary>
        private Mesh.Data GetMeshData(Vector3 point_0, Vector3 point_1, Vector3 point_2, Vector3 point_3, float depth)
        {
            Mesh.Data data = new Mesh.Data();

            // vertex_* keep the given heights and point_* are lowered by depth. The face tagged
            // insideTop uses the lowered corners; the one tagged outside_bottom uses the
            // originals.
            Vector3 vertex_0 = point_0;
            point_0.y -= depth;
            Vector3 vertex_1 = point_1;
            point_1.y -= depth;
            Vector3 vertex_2 = point_2;
            point_2.y -= depth;
            Vector3 vertex_3 = point_3;
            point_3.y -= depth;

            data.AddRange_Vertices(new Vector3[]
            {
                point_0, point_1, point_2, point_3, //insideTop

                //  Outside..
                vertex_3, vertex_0, point_0, point_3, //outside_left
                vertex_0, vertex_1, point_1, point_0, //outside_front
                vertex_2, vertex_3, point_3, point_2, //outside_back
                vertex_1, vertex_2, point_2, point_1, //outside_right
                vertex_3, vertex_2, vertex_1, vertex_0 //outside_bottom
            });

            Vector2 topRight = new Vector2(0f, 0f);
            Vector2 topLeft = new Vector2(1f, 0f);
            Vector2 bottomRight = new Vector2(0f, 1f);
            Vector2 bottomLeft = new Vector2(1f, 1f);

            // Every face reuses the same four UV values in the same order, so each face maps the
            // full texture once.
            data.AddRange_UVs(new Vector2[]
            {
                bottomLeft, bottomRight, topRight, topLeft, //insideTop

                //  Outside..
                bottomLeft, bottomRight, topRight, topLeft, //outside_left
                bottomLeft, bottomRight, topRight, topLeft, //outside_front
                bottomLeft, bottomRight, topRight, topLeft, //outside_back
                bottomLeft, bottomRight, topRight, topLeft, //outside_right
                bottomLeft, bottomRight, topRight, topLeft //outside_bottom
            });

            // Indices refer to the vertex list above. Each face's four vertices k to k+3 form the
            // two triangles (k+3, k+1, k) and (k+3, k+2, k+1).
            data.TrueTriangles = new int[]
            {
                3, 1, 0, //insideTop
                3, 2, 1, //insideTop
                7, 5, 4, //outside_left
                7, 6, 5, //outside_left
                11, 9, 8, //outside_front
                11, 10, 9, //outside_front
                15, 13, 12, //outside_back
                15, 14, 13, //outside_back
                19, 17, 16, //outside_right
                19, 18, 17, //outside_right
                23, 21, 20, //outside_bottom
                23, 22, 21 //outside_bottom
            };

            // Triangles receives the same index values that TrueTriangles holds.
            data.Triangles.AddRange(data.TrueTriangles);

            data.FaceCount = 24;

            // Only logs; both lists above hold 24 entries here.
            if (data.Count_Vertices() != data.Count_UVs())
                Debug.Log("<color=red>(data.Vertices.Count != data.UVs.Count)</color>: " + data.Count_Vertices() + ", " + data.Count_UVs() + ", " + data.Triangles.Count + ", " + data.FaceCount);

            return data;
        }

        //  The triangle version of the mesh data generation..
        private Mesh.Data GetMeshData(Vector3 point_0, Vector3 point_1, Vector3 point_2, float depth)
        {
            // The wedge counterpart for triangular floor pieces. It has two caps, indices 0–2 from
            // the lowered corners and 15–17 from the originals, wound in opposite order. Between
            // them are three four-vertex sides along edges 0-2, 0-1 and 1-2: 18 vertices and 8
            // triangles, with FaceCount again equal to the vertex count.
            Mesh.Data data = new Mesh.Data();

            Vector3 vertex_0 = point_0;
            point_0.y -= depth;

            Vector3 vertex_1 = point_1;
            point_1.y -= depth;

            Vector3 vertex_2 = point_2;
            point_2.y -= depth;

            data.AddRange_Vertices(new Vector3[]
            {
                point_0, point_1, point_2,
                vertex_2, vertex_0, point_0,
                point_2, vertex_0, vertex_1,
                point_1, point_0, vertex_1,
                vertex_2, point_2, point_1,
                vertex_0, vertex_1, vertex_2
            });

            Vector2 topRight = new Vector2(0f, 0f);
            Vector2 topLeft = new Vector2(1f, 0f);
            Vector2 bottomRight = new Vector2(0f, 1f);
            Vector2 bottomLeft = new Vector2(1f, 1f);

            data.AddRange_UVs(new Vector2[]
            {
                bottomLeft, bottomRight, topLeft,
                bottomLeft, bottomRight, topRight,
                topLeft, bottomLeft, bottomRight,
                topRight, topLeft, bottomLeft,
                bottomRight, topRight, topLeft,
                bottomLeft, topRight, topLeft
            });

            data.TrueTriangles = new int[]
            {
                2, 1, 0,
                6, 4, 3,
                6, 5, 4,
                10, 8, 7,
                10, 9, 8,
                14, 12, 11,
                14, 13, 12,
                15, 16, 17
            };

            data.Triangles.AddRange(data.TrueTriangles);

            data.FaceCount = 18;

            return data;
        }

        /// <summary>
        /// Decides whether item is close enough to point to frame now. Its centre, taken at point's
        /// height, must be no farther away than target is, and its near edge (centre distance minus
        /// the larger horizontal half size) must lie within one step. With step 0.5 and half size
        /// 0.5, a centre 0.9 away passes (0.4 ≤ 0.5), while one 1.1 away fails.
        /// </summary>
        private bool ItemCheck(byte direction, Vector3 point, Vector3 target, DesignData item, float length, Vector3 structureCenter)
        {
            Vector3 center = InverseTransformPoint(structureCenter, item.Position);
            center.y = point.y;

            float actual = Vector3.Distance(point, center);

            if (actual > Vector3.Distance(point, target))
                return false;

            Bounds bounds = item.Bounds;

            float width = (bounds.extents.x > bounds.extents.z) ? bounds.extents.x : bounds.extents.z;

            if (Mathf.Abs(actual) - width > length)
                return false;

            return true;
        }

        /// <summary>
        /// Returns the mesh of the first MeshFilter on t_object or its children, inactive ones
        /// included, or null when there is none.
        /// </summary>
        private UnityEngine.Mesh GetMesh(GameObject t_object)
        {
            //  Return first available Mesh..
            MeshFilter[] meshFilter = t_object.GetComponentsInChildren<MeshFilter>(true);
            if (meshFilter.Length > 0)
                return meshFilter[0].mesh;

            return null;
        }

        /// <summary>
        /// Looks for a Renderer on t_object itself, then on active children, then on every child
        /// including inactive ones. Returns the first one found, or null.
        /// </summary>
        private Renderer GetRenderer(GameObject t_object)
        {
            Renderer renderer = t_object.GetComponent(typeof(Renderer)) as Renderer;

            if (renderer == null)
                renderer = t_object.GetComponentInChildren(typeof(Renderer)) as Renderer;
            else
                return renderer;

            if (renderer == null)
            {
                Renderer[] renderers = t_object.GetComponentsInChildren<Renderer>(true);
                if (renderers.Length > 0)
                    return renderers[0];
            }
            else
                return renderer;

            return null;
        }

        /// <summary>
        /// Confirms that an item's height falls on level. Doors, windows, wall lights and wall
        /// items are measured 1.5 above their position, stairs at their position, and any other
        /// type never matches.
        /// </summary>
        private bool CorrectLevel(int level, float height, ItemType type)
        {
            switch (type)
            {
                case ItemType.DOORS:
                    if (level == GetLevelIndexAt(height + 1.5f))
                        return true;
                    break;
                case ItemType.WINDOWS:
                    if (level == GetLevelIndexAt(height + 1.5f))
                        return true;
                    break;
                case ItemType.STAIRS:
                    if (level == GetLevelIndexAt(height))
                        return true;
                    break;
                case ItemType.WALL_LIGHT:
                    if (level == GetLevelIndexAt(height + 1.5f))
                        return true;
                    break;
                case ItemType.WALL_ITEM:
                    if (level == GetLevelIndexAt(height + 1.5f))
                        return true;
                    break;
                default:
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Maps a height to a level index at 3 units per level, counted from BaseHeight + 0.5;
        /// anything below that is level 0. With BaseHeight 0, height 2.0 gives ceil(1.5 / 3) = 1
        /// and height 4.0 gives ceil(3.5 / 3) = 2, so a door positioned at 0.5 is tested at 2.0 and
        /// lands on level 1.
        /// </summary>
        private int GetLevelIndexAt(float height)
        {
            if (height < BaseHeight + 0.5f)
                return 0;

            return Mathf.CeilToInt((height - (BaseHeight + 0.5f)) * (0.3333333333333333f));
        }

        /// <summary>
        /// GetComponentsInChildren includes t_object's own Transform, so the object and every
        /// descendant get state. Any object named IconTarget is then switched off whatever state
        /// is.
        /// </summary>
        private void SetChildren(GameObject t_object, bool state)
        {
            Transform[] children = t_object.GetComponentsInChildren<Transform>(true);

            for (int i = 0; i < children.Length; i++)
            {
                children[i].gameObject.SetActive(state);
                if (children[i].gameObject.name == "IconTarget")
                    children[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Builds the four corners of a width-by-depth rectangle centred on the origin at height.
        /// It returns a one-element array holding one corner, chosen at random and offset by
        /// -structureCenter. Random.Range with int arguments excludes its upper bound, so the index
        /// is 0 to 3. Each call picks again, so the walls, floors and roof of one level may get
        /// different corners.
        /// </summary>
        private Vector3[] GetCorners(int width, int depth, Vector3 structureCenter, float height)
        {
            float halfWidth = width / 2f;
            float halfDepth = depth / 2f;

            Vector3[] corners = new Vector3[4];

            corners[0] = new Vector3(-halfWidth, height, halfDepth);
            corners[1] = new Vector3(halfWidth, height, halfDepth);
            corners[2] = new Vector3(-halfWidth, height, -halfDepth);
            corners[3] = new Vector3(halfWidth, height, -halfDepth);

            return new Vector3[] { InverseTransformPoint(structureCenter, corners[UnityEngine.Random.Range(0, 4)]) };
        }

        /// <summary>
        /// Inclusive at both ends: value 2.1 against 2.0 with range 0.15 gives a difference of 0.1
        /// and returns true. Every call is logged.
        /// </summary>
        public bool WithinRange(float value, float compare, float range)
        {
            Debug.Log("<color=yellow>WithinRange</color>: value: " + value + ", compare: " + compare + ", range: " + range);
            float difference = value - compare;

            return (difference >= -range && difference <= range);
        }

        /// <summary>
        /// With the identity rotation and unit scale this reduces to point - position. For example,
        /// position (10, 0, 5) and point (12, 1, 5) give (2, 1, 0).
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 position, Vector3 point)
        {
            return Vector3.Scale(Vector3.one, (Quaternion.Inverse(Quaternion.identity) * (point - position)));
        }
    }
}
