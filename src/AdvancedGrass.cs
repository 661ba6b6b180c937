/*
 * Builds grass generators whose spawn requirements come from the container's grass noise objects,
 * and maps a noise object's name to a byte ground type. GetGenerator copies this processor's
 * settings onto a new AdvancedGrassGenerator and attaches the noise requirements only when a noise
 * container exists.
 */
using System;
using UnityEngine;
using TerrainEngine;

public class AdvancedGrass : GrassProcessor
{
    public BiomeObjectsContainer ObjectsContainer{
        get{return Container.GrassNoises;}
    }

    public override void OnInitSeed(int seed)
    {
        // The seed itself is not used; generation is only switched off.
        EnableGenerationFunction = false;
    }

    public override byte GetGroundType(string Name)
    {
        for (int Count = ObjectsContainer.Objects.Count, i = 0; i < Count; i++)
        {
            NoiseObjects ObjRow = ObjectsContainer.Objects.NoisesObjects[i];
            for (int y = 0; y < ObjRow.Objects.Count; y++)
            {
                NoiseObject Row = ObjRow.Objects[y];
                if (Row.Name == Name) {
                    // Ground types outside 0–255 do not fit a byte, so they map to 0, the same
                    // value returned when no name matches.
                    if (Row.GroundType < 0 || Row.GroundType > 255)
                        return 0;
                        return (byte)Row.GroundType;
                }
            }
        }
        return 0;
    }

    public override IWorldGenerator GetGenerator()
    {
        AdvancedGrassGenerator Loader = new AdvancedGrassGenerator();

        Loader.GroundType = GroundType;
        Loader.Priority = Priority;
        Loader.Density = Density;
        Loader.Name = InternalName;
        Loader.DataName = "Grass-"+DataName;

        Loader.GrassObjects = Container.Grass;
        if (ObjectsContainer != null) {
            Loader.ObjectsRequirements = ObjectsContainer.Objects;
            Loader.RequirementNoises = ObjectsContainer.Container;
        }

        return Loader;
    }
}
