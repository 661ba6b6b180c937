using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using TerrainEngine;

namespace LibNoise
{
    /// <summary>
    /// Test shreds of code
    /// </summary>
    public class HydraulicErosionPostProcess : IPostProcess
    {
        /// <summary>
        /// ProcessFast handles only Thermal, Hydraulic and Tidal; any other type makes it return
        /// without changing the map.
        /// </summary>
        public enum ErosionType { Thermal, Hydraulic, Tidal, Wind, Glacial }
        public enum HydraulicType { Fast, Full, Velocity }
        public enum ErosionMode { Filter, Brush }
        public enum Neighbourhood { Moore, VonNeumann} // Moore 8 neighbourhood or Von Neumann 4 neighbourhood

        public ErosionMode erosionMode;
        public ErosionType erosionType;

        public int thermalIterations = 25;
        /// <summary>
        /// Slope fields are in degrees and pass through Mathf.Tan, so values near 90 give very
        /// large thresholds.
        /// </summary>
        public float thermalMinSlope = 1f;
        public float thermalFalloff = 0.5f;

        public int hydraulicIterations = 25;
        public float hydraulicMaxSlope = 60f;
        public float hydraulicFalloff = 0.5f;
        public float hydraulicRainfall = 0.01f;
        public float hydraulicEvaporation = 0.5f;
        public float hydraulicSedimentSolubility = 0.01f;
        public float hydraulicSedimentSaturation = 0.1f;

        public float hydraulicVelocityRainfall = 0.01f;
        public float hydraulicVelocityEvaporation = 0.5f;
        public float hydraulicVelocitySedimentSolubility = 0.01f;
        public float hydraulicVelocitySedimentSaturation = 0.1f;
        public float hydraulicVelocity = 20f;
        public float hydraulicMomentum = 1f;
        public float hydraulicDowncutting = 0.1f;

        public int tidalIterations = 25;
        /// <summary>
        /// ProcessFast divides this by Container.Size: a sea level of 50 on a 128 map becomes 0.39.
        /// </summary>
        public float tidalSeaLevel = 50f;
        public float tidalRangeAmount = 5f;
        public float tidalCliffLimit = 60f;

        public int iterations;

        public bool useDifferenceMaps = true;

        public bool UseFast;

        public int neighbourhoodInt;
        /// <summary>
        /// An unassigned Neighbourhood holds its first member, Moore.
        /// </summary>
        private Neighbourhood neighbourhood;
        public int hydraulicTypeInt;
        public HydraulicType hydraulicType;

        public float hydraulicEntropy;

        #region Hydraulic Data

        /// <summary>
        /// Working arrays cached on the biome under the key "HydraulicData", so repeated runs reuse
        /// them. All maps are square and indexed [x, y].
        /// </summary>
        public class HydraulicData : IPoolable
        {
            public Single[,] waterMap;
            public Single[,] waterDiffMap;
            public Single[,] sedimentMap;
            public Single[,] sedimentDiffMap;

            public Single[,] heightDiffMap;

            public HydraulicData()
            {

            }

            /// <summary>
            /// Both callers test only waterMap before calling Init, so all five arrays must be
            /// allocated together here.
            /// </summary>
            public void Init(Int32 Size)
            {
                waterMap = new Single[Size, Size];
                waterDiffMap = new Single[Size, Size];
                sedimentMap = new Single[Size, Size];
                sedimentDiffMap = new Single[Size, Size];
                heightDiffMap = new Single[Size, Size];
            }

            /// <summary>
            /// Leaves the arrays allocated; Process zeroes the maps it uses itself.
            /// </summary>
            public override void Clear()
            {
                
            }
        }

        #endregion

        public HydraulicErosionPostProcess()
            : base()
        { 

        }

        /// <summary>
        /// A faster sampled implementation of hydraulic erosion, primed for LOD.
        /// Less visually appealing but more worthwhile performance-wise.
        /// </summary>
        public void ProcessFast(BiomeData Biomes, HeightMapContainer Container)
        {
            HydraulicData Data = Biomes.GetCustomData("HydraulicData") as HydraulicData;

            if(Data == null)
            {
                Data = new HydraulicData();
                Biomes.SetCustomData("HydraulicData", Data);
            }

            // Arrays are sized only on first use, so a later Container with a different Size must
            // not share this cache.
            if(Data.waterMap == null)
            {
                Data.Init(Container.Size);
            }

            Int32 SizeX = Container.Size;
            Int32 SizeY = Container.Size;

            // This is a height difference map, which allows for a more accurate hydraulic erosion carving.
            // Rather than baking changes onto the heightmap as you go which may impact other erosions down the line,
            // we look at the raw differences between cells to get an idea of where to carve across a heightmap.
            Single[,] heightDiffMap = Data.heightDiffMap;

            // Set up our multipliers, allowing us to normalize everything later.
            Vector3 Scale = new Vector3(Container.Size, Container.Size, Container.Size);

            // Transform the slopes to local space.
            // X is the heightmap pixel interval multiplier, Y is the global height multiplier.
            // Finally, tan() is applied to get the final slope value out.

            // Set up temporary variables for beyond switch

            Single talusDegMin = 0f;
            Single talusDegMax = 0f;
            Single seaLevelScaled = 0f;
            Single heightMin = 0f;
            Single heightMax = 0f;
            Single heightInterval = 0f;
            Single maxCliff = 0f;

            switch(erosionType)
            {
                case ErosionType.Thermal:

                    // Scale.x equals SizeX, so this reduces to tan(slope) / Size: 1 degree on a
                    // 128 map gives 0.01746 / 128, about 0.000136.
                    talusDegMin = (Scale.x / (Single)SizeX) * Mathf.Tan(thermalMinSlope * Mathf.Deg2Rad) / Scale.y;

                    // Capped at 1, the full range the apply pass clamps heights to.
                    if(talusDegMin > 1f)
                    {
                        talusDegMin = 1f;
                    }

                    // In this model, thermal falloff refers to the amount of range of the cell's slope check.
                    // If the falloff is 0, then the end slope value will equal the starting one (no change).
                    // If the falloff is 1, then the end slope value will be equal to 90 degrees (all slopes are carved).

                    if(thermalFalloff == 1f)
                    {
                        // A falloff of 1 would reach 90 degrees, whose tangent is unbounded,
                        // so a value just below 1 is used instead for an effectively similar result.
                        thermalFalloff = .999f;
                    }

                    // The .999 substitution above is written to the field and stays for later
                    // calls. With a minimum slope of 1 and falloff 0.5, the end slope is 1 + 89 ×
                    // 0.5 = 45.5 degrees.
                    Single endSlope = thermalMinSlope + (90 - thermalMinSlope) * thermalFalloff;

                    talusDegMax = (Scale.x / (Single)SizeX) * Mathf.Tan(endSlope * Mathf.Deg2Rad) / Scale.y;
                    if(talusDegMax > 1f)
                    {
                        talusDegMax = 1f;
                    }

                    break;
                case ErosionType.Hydraulic:

                    // For Hydraulic, heightMin holds the threshold for hydraulicMaxSlope; a cell
                    // erodes only while its average drop is at or below it.
                    heightMin = (Scale.x / (Single)SizeX) * Mathf.Tan(hydraulicMaxSlope * Mathf.Deg2Rad) / Scale.y;

                    // Not as complex as thermal, since we're not going from one slope to another;
                    // we just need the relative value of the falloff slope so we know where the change begins.
                    if(hydraulicFalloff == 0f)
                    {
                        // Convert to 0.001 just to avoid possible divide-by-0 errors.
                        hydraulicFalloff = .001f;
                    }

                    // With 60 degrees and falloff 0.5 this is 30 degrees, so heightMax sits below
                    // heightMin. A falloff of 0 would make them equal, and the erodeScale division
                    // below would be by zero. The substitution is stored in the field.
                    Single falloffDegrees = hydraulicMaxSlope * (1 - hydraulicFalloff);

                    heightMax = (Scale.x / (Single)SizeX) * Mathf.Tan(falloffDegrees * Mathf.Deg2Rad) / Scale.y;

                    break;
                case ErosionType.Tidal:

                    // With sea level 50, range 5 and size 128: the sea is at 0.3906, the band runs
                    // from 0.3516 to 0.4297, and heightInterval is 0.0391.
                    seaLevelScaled = tidalSeaLevel / Scale.y;

                    // The upper and lower values are based on our tidal range / amplitude.
                    heightMin = ((tidalSeaLevel - tidalRangeAmount)) / Scale.y;
                    heightMax = ((tidalSeaLevel + tidalRangeAmount)) / Scale.y;

                    // We use this to get an idea of where to blend between sea level & the natural terrain.
                    heightInterval = heightMax - seaLevelScaled;

                    // The max cliff scales well if we just transform tidalCliffLimit as a slope value,
                    // rather than using it to scale against the terrain below.
                    maxCliff = (Scale.x / (Single)SizeX) * Mathf.Tan(tidalCliffLimit * Mathf.Deg2Rad) / Scale.y;

                    break;
                default:
                    // Types without a case leave before any iteration.
                    return;
            }

            for(Int32 Iteration = 0; Iteration < iterations; Iteration++)
            {
                for(Int32 y = 0; y < SizeY; y++)
                {
                    // In every branch centerY + offsetY is 0, so the centre cell is always row y.
                    // Rows y + offsetY through y + offsetY + offsetRows - 1 are scanned: two at
                    // the edges, three inside.
                    Int32 offsetRows;
                    Int32 centerY;
                    Int32 offsetY;

                    // Don't overshoot and end up with an index out of bounds error
                    if(y == 0)
                    {
                        offsetRows = 2;
                        offsetY = 0;
                        centerY = 0;
                    }
                    else if(y == SizeY - 1)
                    {
                        offsetRows = 2;
                        offsetY = -1;
                        centerY = 1;
                    }
                    else
                    {
                        offsetRows = 3;
                        offsetY = -1;
                        centerY = 1;
                    }

                    for(Int32 x = 0; x < SizeX; x++)
                    {
                        // Same window scheme as for rows; the centre is always column x.
                        Int32 offsetColumns;
                        Int32 centerX;
                        Int32 offsetX;

                        // Don't overshoot and end up with an index out of bounds error
                        if(x == 0)
                        {
                            offsetColumns = 2;
                            offsetX = 0;
                            centerX = 0;
                        }
                        else if(x == SizeX - 1)
                        {
                            offsetColumns = 2;
                            offsetX = -1;
                            centerX = 1;
                        }
                        else
                        {
                            offsetColumns = 3;
                            offsetX = -1;
                            centerX = 1;
                        }

                        // We're trying to find the change in heightmap value here.

                        // Use a moore neighbourhood or VonNeumann neighbourhood
                        Single maxDiff = 1f;
                        Single maxSlope = 0f;
                        Single totalDiff = 0f;// this is the sum of all the height differences
                        Single height = Container.Get(x + centerX + offsetX, y + centerY + offsetY); // this is the height at our position
                        // Collects the centre and every compared neighbour, lower or not; only the
                        // tidal blend uses it.
                        Single avgHeight = height; // this is the total height of the bottom & surrounding squares
                        Int32 minSlopeCount = 0; // this is how many neighbours were compared
                        
                        for (Int32 row = 0; row < offsetRows; row++)
                        {
                            for (Int32 col = 0; col < offsetColumns; col++)
                            {
                                if (col == centerX && row == centerY) // skip the center point
                                {
                                    continue;
                                }

                                // && binds tighter than ||: Moore takes all eight cells, Von
                                // Neumann only those sharing the centre's row or column.
                                if (neighbourhood == Neighbourhood.Moore || neighbourhood == Neighbourhood.VonNeumann && (col == centerX || row == centerY))
                                {
                                    Single heightNeighbour = Container.Get(x + col + offsetX, y + row + offsetY);
                                    avgHeight += heightNeighbour;
                                    Single nextDiff = height - heightNeighbour;

                                    if (nextDiff > 0)
                                    {
                                        totalDiff += nextDiff;

                                        // maxDiff ends as the smallest positive drop. Since it
                                        // starts at 1, drops of 1 or more leave it at 1.
                                        if (nextDiff < maxDiff)
                                        {
                                            maxDiff = nextDiff;
                                        }

                                        if (nextDiff > maxSlope)
                                        {
                                            maxSlope = nextDiff;
                                        }
                                    }

                                    // Counts every compared neighbour, lower or not: 8 inside for
                                    // Moore and 3 at a corner, 4 and 2 for Von Neumann. It is
                                    // never below 2 on a map of at least 2 by 2, so the division
                                    // below is defined.
                                    minSlopeCount++;
                                }
                                else
                                {
                                    continue;
                                }

                            }
                        }
                        // With drops of 0.2 and 0.1 among 4 compared neighbours this is 0.075.
                        Single averageHeight = totalDiff / minSlopeCount; // this is the average height difference to the neighbours

                        Boolean erode = false;

                        // Flag for erosion based on type
                        switch (erosionType)
                        {
                            case ErosionType.Thermal:
                                
                                // Since we control the falloff interval, we can shorten, extend, and balance our terrain to tailor the erosion
                                // to our liking.

                                if (averageHeight >= talusDegMin)
                                {
                                    erode = true;
                                }

                                break;

                            case ErosionType.Hydraulic:

                                // With hydraulic, we're just sending water down a hill to carry sediment. We can affect
                                // how the sediment is carved with the hydraulicFalloff value.
                                // With 0 falloff, we take away all height in a slope > hydraulicMaxSlope
                                // With 1 falloff, the height change remains smooth and is scaled with the height diff.
                                if (averageHeight > 0 && averageHeight <= heightMin)
                                {
                                    erode = true;
                                }

                                break;
                            case ErosionType.Tidal:

                                // With tidal, the cell is only carved while it lies within the tidal range
                                // and its slope isn't steeper than the cliff limit.
                                if (averageHeight > 0 && averageHeight <= maxCliff && height < heightMax && height > heightMin)
                                { 
                                    erode = true;
                                }

                                break;

                            default:
                                // Unreachable for other types, which the first switch already
                                // returned on.
                                return;
                        }

                        // We don't want to erode flat spots or areas higher than the talus.
                        if (erode)
                        {
                            // Tidal changes go straight into Container in every mode, so cells
                            // visited later in the sweep read the new height.
                            if(erosionType == ErosionType.Tidal)
                            {
                                // Blend towards sea level, scaled by how far the cell is from it.
                                Single avgSurrounding = avgHeight / (minSlopeCount + 1);
                                Single heightClamp = Mathf.Abs(seaLevelScaled - height);

                                // The remainder scale is just short-lined for performance reasons.
                                Single remainderScale = heightClamp / heightInterval;
                                // Erosion requires height strictly inside the tidal band, so
                                // remainderScale lies in 0..1. Halfway between sea level and
                                // heightMax it is 0.5, mixing the cell's own height and the
                                // neighbour average evenly.
                                Single clamp = (height * remainderScale + avgSurrounding * (1 - remainderScale));

                                // This cubes the raw distance, not remainderScale: a distance of
                                // 0.02 gives 0.000008, so the result is almost entirely clamp.
                                Single sqrRemainderScale = Mathf.Pow(heightClamp, 3);

                                // Here we're clamping the remainder based on the sqrRemainderScale, which is a 3rd power of the
                                // distance from the sea level.
                                Container.Set(x + centerX + offsetX, y + centerY + offsetY, seaLevelScaled * sqrRemainderScale + clamp * (1 - sqrRemainderScale));
                            }
                            else
                            {
                                // Here we're trying to look at the change at a given cell over the upper & lower boundaries.
                                Single erodeScale;

                                if (erosionType == ErosionType.Thermal)
                                {
                                    // The scale rises linearly from 0 at talusDegMin to 1 at
                                    // talusDegMax and stays at 1 above it.
                                    if (averageHeight > talusDegMax)
                                    {
                                        erodeScale = 1;
                                    }
                                    else
                                    {
                                        Single talusDiff = talusDegMax - talusDegMin;
                                        erodeScale = (averageHeight - talusDegMin) / talusDiff;
                                    }
                                }
                                else
                                {
                                    // The scale is 1 below heightMax and falls linearly to 0 at
                                    // heightMin.
                                    if (averageHeight < heightMax)
                                    {
                                        erodeScale = 1f;
                                    }
                                    else
                                    {
                                        Single talusDiff = heightMin - heightMax;
                                        erodeScale = 1 - ((averageHeight - heightMax) / talusDiff);
                                    }
                                }

                                // This is a pretty standard hydraulic erosion amount.
                                Single velocity = maxDiff / 2f * erodeScale; // amount of material that the current cell will erode

                                // Read before the centre's own erosion is written, so in direct
                                // mode the neighbour shares are measured against the height from
                                // before this cell eroded.
                                Single neighbourHeightVal = Container.Get(x + centerX + offsetX, y + centerY + offsetY);

                                // Difference-map modes collect changes and apply them after the
                                // sweep, so every cell in the sweep reads start-of-iteration
                                // heights. Direct Brush mode writes at once, and later cells see
                                // the change.
                                if(erosionMode == ErosionMode.Filter || (erosionMode == ErosionMode.Brush && useDifferenceMaps == true))
                                {
                                    // Set up a difference map
                                    Single diff = heightDiffMap[x + centerX + offsetX, y + centerY + offsetY];
                                    Single Result = diff - (velocity);
                                    heightDiffMap[x + centerX + offsetX, y + centerY + offsetY] = Result;
                                }
                                else
                                {
                                    // Erosion level goes down, so we lower the height.
                                    Single erosionAmt = neighbourHeightVal - velocity;

                                    if (erosionAmt < 0)
                                    {
                                        erosionAmt = 0;
                                    }

                                    // Erode.
                                    Container.Set(x + centerX + offsetX, y + centerY + offsetY, erosionAmt);
                                }

                                // Iterate through everything again, but this time sharing.
                                for (Int32 row = 0; row < offsetRows; row++)
                                {
                                    for (Int32 col = 0; col < offsetColumns; col++)
                                    {
                                        if (col == centerX && row == centerY)
                                        {
                                            continue;
                                        }

                                        if (neighbourhood == Neighbourhood.Moore || neighbourhood == Neighbourhood.VonNeumann && (col == centerX || row == centerY))
                                        {
                                            Single bottomNeighbour = Container.Get(x + col + offsetX, y + row + offsetY);
                                            Single diff = neighbourHeightVal - bottomNeighbour;

                                            if (diff > 0)
                                            {
                                                // totalDiff sums the same positive drops, so the
                                                // shares add up to velocity. With velocity 0.01 and
                                                // drops of 0.03 and 0.01, the neighbours get 0.0075
                                                // and 0.0025.
                                                Single share = velocity * (diff / totalDiff);

                                                if (erosionMode == ErosionMode.Filter || (erosionMode == ErosionMode.Brush && useDifferenceMaps == true))
                                                {
                                                    Single neighbourDiff = heightDiffMap[x + col + offsetX, y + row + offsetY];
                                                    Single setNeighbour = neighbourDiff + share;
                                                    heightDiffMap[x + col + offsetX, y + row + offsetY] = setNeighbour;
                                                }
                                                else
                                                {
                                                    bottomNeighbour += share;

                                                    if (bottomNeighbour < 0)
                                                    {
                                                        bottomNeighbour = 0;
                                                    }

                                                    Container.Set(x + col + offsetX, y + row + offsetY, bottomNeighbour);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

                // If we're using a continuous tidal model, we don't need to store a diff map.
                if(erosionMode == ErosionMode.Filter || (erosionMode == ErosionMode.Brush && useDifferenceMaps == true))
                {
                    if(erosionType != ErosionType.Tidal)
                    {
                        // Apply the changes from our diff map
                        for (Int32 y = 0; y < SizeY; y++)
                        {
                            for (Int32 x = 0; x < SizeX; x++)
                            {
                                // Clamped to 0..1 after adding the sweep's changes.
                                Single height = Container.Get(x, y) + heightDiffMap[x, y];

                                if (height > 1)
                                {
                                    height = 1;
                                }
                                else if (height < 0)
                                {
                                    height = 0;
                                }

                                Container.Set(x, y, height);
                                // Zeroed as it is applied, so the next iteration starts from an
                                // empty diff map.
                                heightDiffMap[x, y] = 0;
                            }
                        }
                    }
                }
            }
        }

        public override void Process(BiomeData Biomes, HeightMapContainer Container)
        {
            // ProcessFast clamps heights to 0..1 and compares them with slope tangents, so it runs
            // between the two Normalize calls. This path returns before base.Process.
            if (UseFast)
            {
                Vector2 FastMinMax = Container.Normalize();

                ProcessFast(Biomes, Container);

                Container.Normalize(FastMinMax.x, FastMinMax.y);
                return;
            }

            base.Process(Biomes, Container);

            Int32 SizeX = Container.Size;
            Int32 SizeY = Container.Size;

            HydraulicData Data = Biomes.GetCustomData("HydraulicData") as HydraulicData;

            if (Data == null)
            {
                Data = new HydraulicData();
                Biomes.SetCustomData("HydraulicData", Data);
            }

            if (Data.waterMap == null)
            {
                Data.Init(Container.Size);
            }

            // The returned pair is passed back to Normalize once the simulation ends.
            Vector2 MinMax = Container.Normalize();

            Single[,] waterMap = Data.waterMap;
            Single[,] waterDiffMap = Data.waterDiffMap;
            Single[,] sedimentMap = Data.sedimentMap;
            Single[,] sedimentDiffMap = Data.sedimentDiffMap;

            // Reset
            for (Int32 y = 0; y < SizeY; y++)
            {
                for (Int32 x = 0; x < SizeX; x++)
                {
                    waterMap[x, y] = 0;
                    waterDiffMap[x, y] = 0;
                    sedimentMap[x, y] = 0;
                    sedimentDiffMap[x, y] = 0;
                }
            }

            // Iterate
            for (Int32 iteration = 0; iteration < iterations; iteration++)
            {
                // Rainfall, sediment dissolution
                for (Int32 y = 0; y < SizeY; y++)
                {
                    for (Int32 x = 0; x < SizeX; x++)
                    {
                        //Avoid specks
                        Single water = waterMap[x, y] + hydraulicRainfall;
                        //Prevent overhills
                        if (water > 1)
                        {
                            water = 1;
                        }

                        waterMap[x, y] = water;
                    }
                }

                for (Int32 y = 0; y < SizeY; y++)
                {
                    for (Int32 x = 0; x < SizeX; x++)
                    {
                        // Dissolve surface material
                        // What material dissolves depends on water level
                        Single sediment = sedimentMap[x, y];
                        // Dissolving stops at water × saturation and never takes more than the
                        // terrain holds, so terrain stays at or above 0. Water at 0.5 with
                        // saturation 0.1 allows 0.05 sediment; solubility 0.01 dissolves 0.005 per
                        // pass.
                        Single maxSediment = waterMap[x, y] * hydraulicSedimentSaturation;

                        if (sediment < maxSediment)
                        {
                            Single dissolvedAmt = waterMap[x, y] * hydraulicSedimentSolubility;

                            if (sediment + dissolvedAmt > maxSediment)
                            {
                                dissolvedAmt = maxSediment - sediment;
                            }

                            Single terrain = (Single)Container.Get(x, y);

                            if (dissolvedAmt > terrain)
                            {
                                dissolvedAmt = terrain;
                            }

                            sedimentMap[x, y] = sediment + dissolvedAmt;
                            Container.Set(x, y, terrain - dissolvedAmt);
                        }
                    }
                }

                // This whole thing is just hydraulics
                for (Int32 y = 0; y < SizeY; y++)
                {
                    Int32 offsetRows;
                    Int32 centerY;
                    Int32 offsetY;

                    // we're trying to get the squares to calculate diff between neighbours
                    if (y == 0)
                    {
                        offsetRows = 2;
                        offsetY = 0;
                        centerY = 0;
                    }
                    else if (y == SizeY - 1)
                    {
                        offsetRows = 2;
                        offsetY = -1;
                        centerY = 1;
                    }
                    else
                    {
                        offsetRows = 3;
                        offsetY = -1;
                        centerY = 1;
                    }

                    // Surface and water movement
                    for (Int32 x = 0; x < SizeX; x++)
                    {
                        Int32 offsetColumns;
                        Int32 centerX;
                        Int32 offsetX;

                        // we're trying to get the squares to calculate diff between neighbours
                        if (x == 0)
                        {
                            offsetColumns = 2;
                            offsetX = 0;
                            centerX = 0;
                        }
                        else if (x == SizeX - 1)
                        {
                            offsetColumns = 2;
                            offsetX = -1;
                            centerX = 1;
                        }
                        else
                        {
                            offsetColumns = 3;
                            offsetX = -1;
                            centerX = 1;
                        }

                        // Determine downward water slope, and move matter
                        Single diffTotal = 0f;// this is the sum of all the height differences
                        // Starts with the centre water surface, terrain plus water, then adds the
                        // terrain plus water of each lower neighbour.
                        Single avgHeight = Container.Get(x + centerX + offsetX, y + centerY + offsetY) + waterMap[x + centerX + offsetX, y + centerY + offsetY]; // water surface at our position plus the total heights of the lower squares and their water
                        Int32 count = 0; // this is how many squares were lower than our current square
                        Single surface = Container.Get(x + centerX + offsetX, y + centerY + offsetY); // terrain height at our position
                        Single surfaceWater = waterMap[x + centerX + offsetX, y + centerY + offsetY]; // water level at our position

                        for (Int32 row = 0; row < offsetRows; row++)
                        {
                            for (Int32 column = 0; column < offsetColumns; column++)
                            {
                                if (column == centerX && row == centerY) // skip the center point
                                {
                                    continue;
                                }

                                if (neighbourhood == Neighbourhood.Moore || neighbourhood == Neighbourhood.VonNeumann && (column == centerX || row == centerY))
                                {
                                    Single neighbourH = Container.Get(x + column + offsetX, y + row + offsetY);
                                    Single neighbourW = waterMap[x + column + offsetX, y + row + offsetY];
                                    // Compares water surfaces, terrain plus water, rather than
                                    // bare terrain.
                                    Single nextDiff = surface + surfaceWater - (neighbourH + neighbourW);

                                    // Steeper slopes, cause more drastic movement.
                                    if (nextDiff > 0)
                                    {
                                        diffTotal += nextDiff;
                                        avgHeight += (neighbourH + neighbourW);
                                        count++;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }

                        // Calculate the average height, find the necessary change.
                        Single averageHeight = avgHeight / (count + 1);
                        Single calculatedHeight = surface + surfaceWater - averageHeight;
                        // With terrain at 0.5, water at 0.1 and one lower neighbour at 0.4: the
                        // average is (0.6 + 0.4) / 2 = 0.5 and calculatedHeight is 0.1, so all
                        // 0.1 water moves.
                        Single waterMovement = Mathf.Min(surfaceWater, calculatedHeight);

                        // Flow goes through the diff maps and is applied after the pass, so every
                        // cell reads the same start-of-pass water.
                        Single waterAdj = waterDiffMap[x + centerX + offsetX, y + centerY + offsetY] - waterMovement;
                        waterDiffMap[x + centerX + offsetX, y + centerY + offsetY] = waterAdj;
                        Single neighMatHeight = sedimentMap[x + centerX + offsetX, y + centerY + offsetY];

                        // Sediment leaves in the same fraction as the water: moving half the water
                        // moves half the sediment.
                        Single neighbourMatToErode = neighMatHeight * (waterMovement / surfaceWater);
                        Single sedimentAdj = sedimentDiffMap[x + centerX + offsetX, y + centerY + offsetY] - neighbourMatToErode;
                        sedimentDiffMap[x + centerX + offsetX, y + centerY + offsetY] = sedimentAdj;

                        // Add a portion to neighbours
                        for (Int32 row = 0; row < offsetRows; row++)
                        {
                            for (Int32 column = 0; column < offsetColumns; column++)
                            {
                                if (column == centerX && row == centerY)
                                {
                                    continue;
                                }

                                if (neighbourhood == Neighbourhood.Moore || neighbourhood == Neighbourhood.VonNeumann && (column == centerX || row == centerY))
                                {
                                    Single neighbourH = Container.Get(x + column + offsetX, y + row + offsetY);
                                    Single neighbourW = waterMap[x + column + offsetX, y + row + offsetY];
                                    Single nextDiff = surface + surfaceWater - (neighbourH + neighbourW);

                                    // Unlike with our basic hydraulic, we simply deposit material via our height diff map.
                                    if (nextDiff > 0)
                                    {
                                        Single neighbourDiff = waterDiffMap[x + column + offsetX, y + row + offsetY];
                                        // Both shares use the drops summed in diffTotal, so the
                                        // neighbours receive exactly waterMovement and
                                        // neighbourMatToErode between them.
                                        Single toMove = waterMovement * (nextDiff / diffTotal);
                                        Single setNeighbour = neighbourDiff + toMove;
                                        waterDiffMap[x + column + offsetX, y + row + offsetY] = setNeighbour;

                                        Single neighbourSedDiff = sedimentDiffMap[x + column + offsetX, y + row + offsetY];
                                        Single toErode = neighbourMatToErode * (nextDiff / diffTotal);
                                        Single setNeighbourSed = neighbourSedDiff + toErode;
                                        sedimentDiffMap[x + column + offsetX, y + row + offsetY] = setNeighbourSed;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                    }
                }

                // Finalize
                /*-1- update water levels -1-*/
                for (int y = 0; y < SizeY; y++)
                {
                    for (int x = 0; x < SizeX; x++)
                    {
                        // Finalize
                        float water = waterMap[x, y] + waterDiffMap[x, y];

                        // Evaporate
                        float evaporation = water * hydraulicEvaporation;
                        // hydraulicEvaporation is the fraction removed: 0.5 halves the water each
                        // iteration.
                        water -= evaporation;

                        // Prevent overspill
                        if (water < 0)
                        {
                            water = 0;
                        }

                        waterMap[x, y] = water;
                        waterDiffMap[x, y] = 0;
                    }
                }

                /*-2- update material settlement -2-*/
                for (int y = 0; y < SizeY; y++)
                {
                    for (int x = 0; x < SizeX; x++)
                    {
                        float sediment = sedimentMap[x, y] + sedimentDiffMap[x, y];
                        // Sediment is clamped to 0..1 once the pass's changes are added.
                        if (sediment > 1)
                            sediment = 1;
                        else if (sediment < 0)
                            sediment = 0;
                        sedimentMap[x, y] = sediment;
                        sedimentDiffMap[x, y] = 0;
                    }
                }

                // finally sediment gets deposited at the surface
                for (int y = 0; y < SizeY; y++)
                {
                    for (int x = 0; x < SizeX; x++)
                    {
                        // Deposition
                        float maxSediment = waterMap[x, y] * hydraulicSedimentSaturation;
                        float sediment = sedimentMap[x, y];

                        // If too much sediment, drop the excess
                        if (sediment > maxSediment)
                        {
                            float dSediment = sediment - maxSediment;
                            sedimentMap[x, y] = maxSediment;
                            float c = Container.Get(x, y);
                            Container.Set(x, y, c + dSediment);
                        }
                    }
                }
            }

            // Normalize, and reapply min/max.
            Container.Normalize(MinMax.x, MinMax.y);

            Data.Close();
        }
    }
}
