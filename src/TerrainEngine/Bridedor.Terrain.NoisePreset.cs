/*
 * A named node in a noise graph that turns into a LibNoise module tree on request. GetModule
 * switches on Computation, looks up the input presets by name (PresetA, PresetB, PresetC) in the
 * given container and builds each input by calling their own GetModule recursively. The combined
 * module wraps those inputs. NOISES_CONTAINER moves into another container picked by index and
 * builds that container's main preset there. Computations without a case, and any exception thrown
 * in the switch, fall through to looking up a raw BiomeNoise by NoiseName and returning its
 * initialised module.
 */
using System.Collections.Generic;
using LibNoise;
using LibNoise.Modifiers;
using UnityEngine;
using System;
using System.Xml.Serialization;

namespace TerrainEngine
{
    [System.Serializable]
    public class NoisePreset 
    {
        public NoisePreset()
        {
            // Without a name given, the preset is named from the current clock tick count.
            Name = System.DateTime.Now.Ticks.ToString(); 
        }
        public NoisePreset(string Name)
        {
            this.Name = Name;
        }
        public string Name = string.Empty;
        public NoiseComputations Computation;
        public string NoiseName;

        /// <summary>
        /// Used only by the NOISESELECTER case; each entry's NoiseModule is overwritten on every
        /// GetModule call.
        /// </summary>
        public List<NoiseNameValues> NameNoises = new List<NoiseNameValues>(); 
        public string PresetA;
        public string PresetB;
        public string PresetC;

        public float EdgeFalloff;
        public Vector2 Bounds;
        public List<float> ControlPoints = new List<float>(); 
        public bool InvertTerrace;
        /// <summary>
        /// Index into the ExternalContainers list given to GetModule; -1 means no container is
        /// linked.
        /// </summary>
        public int ExternalIndex = -1; 
        /// <summary>
        /// Name of the preset looked up inside the external container by the NOISES_CONTAINER case.
        /// </summary>
        public string MainNoise_Container = "Main";

        [XmlIgnore]
        public BiomeNoisesContainer NoiseScript_Container;
        /// <summary>
        /// Combination nodes are new objects on every call. A preset that several others reference
        /// is built again for each reference, all with the same Seed.
        /// </summary>
        public IModule GetModule(NoisesContainer Biome, List<NoisesContainer> ExternalContainers, int Seed = 0)
        {
            try
            {
                switch ( Computation )
                {
                    case NoiseComputations.ADD:
                        NoisePreset A = Biome.GetPreset(PresetA);
                        NoisePreset B = Biome.GetPreset(PresetB);
                        // A missing input returns null straight away; it does not fall back to the
                        // NoiseName lookup at the end.
                        if (A == null || B == null) return null;
                        return new Add(A.GetModule(Biome, ExternalContainers, Seed), B.GetModule(Biome, ExternalContainers, Seed));
                    case NoiseComputations.BLEND:
                        NoisePreset Ac = Biome.GetPreset(PresetA);
                        NoisePreset Bc = Biome.GetPreset(PresetB);
                        NoisePreset Cc = Biome.GetPreset(PresetC);
                        if (Ac == null || Bc == null || Cc == null) return null; 
                        return new Blend(Ac.GetModule(Biome, ExternalContainers, Seed), Bc.GetModule(Biome, ExternalContainers, Seed), Cc.GetModule(Biome, ExternalContainers, Seed));
                    case NoiseComputations.LARGER_OUTPUT:
                        NoisePreset Al = Biome.GetPreset(PresetA);
                        NoisePreset Bl = Biome.GetPreset(PresetB);
                        if (Al == null || Bl == null) return null;
                        return new LargerOutput(Al.GetModule(Biome, ExternalContainers, Seed), Bl.GetModule(Biome, ExternalContainers, Seed));
                    case NoiseComputations.MULTIPLY:
                       NoisePreset Am = Biome.GetPreset(PresetA);
                        NoisePreset Bm = Biome.GetPreset(PresetB);
                        if (Am == null || Bm == null) return null;
                        return new Multiply(Am.GetModule(Biome, ExternalContainers, Seed), Bm.GetModule(Biome, ExternalContainers, Seed));
                    case NoiseComputations.POWER:
                        NoisePreset Ao = Biome.GetPreset(PresetA);
                        NoisePreset Bo = Biome.GetPreset(PresetB);
                        if (Ao == null || Bo == null) return null;
                        return new Power(Ao.GetModule(Biome, ExternalContainers, Seed), Bo.GetModule(Biome, ExternalContainers, Seed));
                    case NoiseComputations.SELECT:
                        NoisePreset Ap = Biome.GetPreset(PresetA);
                        NoisePreset Bp = Biome.GetPreset(PresetB);
                        NoisePreset Cp = Biome.GetPreset(PresetC);
                        if (Ap == null || Bp == null || Cp == null) return null;
                        // PresetC's module goes in the first constructor slot, ahead of PresetA
                        // and PresetB.
                        Select SelNoise = new Select(Cp.GetModule(Biome, ExternalContainers, Seed), Ap.GetModule(Biome, ExternalContainers, Seed), Bp.GetModule(Biome, ExternalContainers, Seed));
                        // Bounds.x is passed as the lower bound and Bounds.y as the upper.
                        SelNoise.SetBounds(Bounds.x, Bounds.y); 
                        SelNoise.EdgeFalloff = EdgeFalloff; 
                        return SelNoise;
                    case NoiseComputations.SMALLER_OUTPUT:
                        NoisePreset Aq = Biome.GetPreset(PresetA);
                        NoisePreset Bq = Biome.GetPreset(PresetB);
                        if (Aq == null || Bq == null) return null;
                        return new SmallerOutput(Aq.GetModule(Biome, ExternalContainers, Seed), Bq.GetModule(Biome, ExternalContainers, Seed));
                    case NoiseComputations.NOISESELECTER:
                        for (int i = 0; i < NameNoises.Count; i++)
                        {
                            // The entry is copied out, updated and written back, so the update
                            // sticks even if NoiseNameValues is a value type.
                            NoiseNameValues N = NameNoises[i]; 
                            // The names are resolved as presets in this same container, and
                            // missing ones are logged but kept with a null module.
                            N.NoiseModule = Biome.GetPresetModule(Biome, ExternalContainers, Seed, NameNoises[i].Name); 
                            if(N.NoiseModule == null)
                                GeneralLog.LogError(Name +" Invalid Module :" + N.Name);
                            NameNoises[i] = N; 
                        }
                        // PresetC gives the selecting module; an empty PresetC yields null here,
                        // because GetPresetModule returns null for empty names.
                        NoiseSelecter selecter = new NoiseSelecter(Biome.GetPresetModule(Biome, ExternalContainers, Seed, PresetC), NameNoises); 
                        return selecter;
                    case NoiseComputations.NOISES_CONTAINER:
                        if (ExternalIndex == -1)
                            return null;
                        // An ExternalIndex outside the list throws. The catch below logs it, then
                        // control reaches the NoiseName fallback.
                        NoisePreset ext = ExternalContainers[ExternalIndex].GetPreset(MainNoise_Container); 
                        if (ext == null)
                            return null; 
                      
                        // The external container becomes the new Biome, so names inside its
                        // presets resolve there and not in the caller's container.
                        IModule __mod = ext.GetModule(ExternalContainers[ExternalIndex], ExternalContainers, Seed);
                        return __mod;
                    case NoiseComputations.TERRACE:
                        NoisePreset Ad = Biome.GetPreset(PresetA);
                        if (Ad == null)
                            return null;
                        Terrace __m = new Terrace(Ad.GetModule(Biome, ExternalContainers, Seed));
                        // The float control points are widened to double, in list order.
                        __m.ControlPoints = new SList<double>(ControlPoints.Count); 
                        foreach(float f in ControlPoints)
                        {
                            __m.ControlPoints.Add(f); 
                        }
                        __m.InvertTerraces = InvertTerrace; 
                     
                        return __m;
                }
            }
            catch (Exception E)
            {
                // The error is logged with the preset's links, and execution continues to the
                // raw-noise fallback instead of returning.
                GeneralLog.LogError("NoisePreset: " + Name + ",PresetA:" + PresetA + ",B:" + PresetB + ",C:" + PresetC + ",Noise:" + NoiseName + "\n" + E.ToString());
            }

            // Reached for MODULE and any other computation without a case above. Init(Seed) runs
            // on every call before the noise's module is returned.
            BiomeNoise Noise = Biome.GetNoise(NoiseName);
            if (Noise == null)
                return null;
            Noise.Init(Seed);
            return Noise.Noise;
        }
    }
}
