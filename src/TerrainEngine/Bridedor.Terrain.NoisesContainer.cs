/*
 * Holds one noise graph: raw BiomeNoise entries and the NoisePreset nodes that combine them.
 * Lookups go by name, index or reference. Removing a noise or preset blanks the name links that
 * pointed at it. GetBiomes collects biome names from this graph and recurses into external
 * containers linked by NOISES_CONTAINER presets. Save and Load write and read the whole container
 * as XML under the current working directory.
 */
using LibNoise;
using LibNoise.Modifiers;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
namespace TerrainEngine
{
    [System.Serializable]
    public class NoisesContainer
    {
        public List<BiomeNoise> Noises = new List<BiomeNoise>();
        public List<NoisePreset> NoisesPreset = new List<NoisePreset>();

        public NoisesContainer()
        {

        }
        public bool IsValid()
        {
            // False when deserialization left either list null, which callers can check before
            // using the lists.
            return (Noises != null && NoisesPreset != null);
        }
        public BiomeNoise GetNoise(string Name)
        {
            foreach (BiomeNoise N in Noises)
            {
                // Searches forward, so the first noise with the name wins.
                if (N.Name == Name)
                    return N;
            }
            return null;
        }
        public IModule GetNoiseModule(string Name)
        {
            if (string.IsNullOrEmpty(Name))
                return null;
            foreach (var p in Noises)
            {
                if (p.Name == Name)
                {
                    // The module comes from the noise's own GetModule, without the Init(Seed) call
                    // that NoisePreset uses.
                    return p.GetModule();
                }
            }
            return null;
        }
        public int GetNoise(BiomeNoise Noise)
        {
            for (int i = 0; i < Noises.Count; i++)
            {
                if (Noises[i] == Noise)
                    return i;
            }
            // Returns 0 both for the first noise and for a noise not in the list.
            return 0;
        }
        public NoisePreset GetPreset(string Name)
        {
            // Null or empty names never match, so blank links resolve to null.
            if (Name == null || Name.Length <= 0)
                return null;

            foreach (NoisePreset N in NoisesPreset)
            {
                if (N.Name == Name)
                    return N;
            }
            return null;
        }

        /// <summary>
        /// The preset is found in this container, but Biome is passed on, so its inputs resolve in
        /// Biome.
        /// </summary>
        public IModule GetPresetModule(NoisesContainer Biome, List<NoisesContainer> ExternalContainers, int Seed, string Name)
        {
            NoisePreset preset = GetPreset(Name);
            if (preset != null)
                return preset.GetModule(Biome, ExternalContainers, Seed);
            return null;
        }
        public NoisePreset GetPreset(int Id)
        {
            // Only the upper bound is checked; a negative Id reaches the list indexer, which
            // throws.
            if (Id >= NoisesPreset.Count)
                return null;
            return NoisesPreset[Id];
        }
        public int GetPreset(NoisePreset Preset)
        {
            for (int i = 0; i < NoisesPreset.Count; i++)
            {
                if (NoisesPreset[i] == Preset)
                    return i;
            }
            // As with GetNoise, 0 means both "first" and "not found".
            return 0;
        }
        public NoisePreset GetPreset(BiomeNoise Noise)
        {
            foreach (NoisePreset pre in NoisesPreset)
            {
                // Finds the MODULE preset that wraps this raw noise by NoiseName.
                if (pre.Computation == NoiseComputations.MODULE && pre.NoiseName == Noise.Name)
                {
                    return pre;
                }
            }
            return null;
        }
        /// <summary>
        /// The preset found by GetPreset(Noise) itself passes the NoiseName test in the loop, so
        /// the result is true exactly when such a MODULE preset exists.
        /// </summary>
        public bool IsNoisePreset(BiomeNoise Noise)
        {
            NoisePreset preset = GetPreset(Noise);
            if (preset == null)
                return false;
            foreach (NoisePreset pre in NoisesPreset)
            {
                if (pre.PresetA == preset.Name || pre.PresetB == preset.Name || pre.NoiseName == Noise.Name)
                {
                    return true;
                }
            }
            return false;
        }
        public void RemovePreset(NoisePreset Preset)
        {
            // The preset is removed first. Its name is then blanked in every A, B and C link, so
            // those presets' GetModule returns null for the missing input.
            NoisesPreset.Remove(Preset);
            foreach (NoisePreset pre in NoisesPreset)
            {
                if (pre == null || Preset == null) continue;
                if (pre.PresetA == Preset.Name)
                    pre.PresetA = string.Empty;
                if (pre.PresetB == Preset.Name)
                    pre.PresetB = string.Empty;
                if (pre.PresetC == Preset.Name)
                    pre.PresetC = string.Empty;
            }
        }
        public void RemoveNoise(BiomeNoise Noise)
        {
            // Only NoiseName links are cleared; a MODULE preset that used this noise stays in the
            // list with an empty NoiseName.
            Noises.Remove(Noise);
            foreach (NoisePreset pre in NoisesPreset)
            {
                if (pre.NoiseName == Noise.Name)
                {
                    pre.NoiseName = string.Empty;
                }
            }
        }

        public IModule GetGlobalNoise(List<NoisesContainer> ExternalContainers, int Seed)
        {
            // "Main" is the graph's entry point, the same name NoisePreset.MainNoise_Container
            // uses by default.
            NoisePreset preset = GetPreset("Main");
            if (preset != null)
                return preset.GetModule(this, ExternalContainers, Seed); 

            return null;

        }

        /// <summary>
        /// Appends without duplicates. Names come from NameNoise noises, NoiseSelecter
        /// precalculation entries and volcano noises, and only noises with a MODULE preset count. A
        /// volcano named "Lava" adds "Lava", "Lavacenter" and "Lavariver".
        /// </summary>
        public void GetBiomes(List<NoisesContainer> ExternalContainers, List<string> Biomes)
        {
            foreach (BiomeNoise B in Noises)
            {
                if (B == null || !IsNoisePreset(B)) continue;
                if (B.NoiseType == BiomeNoise.NoiseTypes.NameNoise && !Biomes.Contains(B.Name))
                {
                    Biomes.Add(B.Name);
                }
                if (B.PreCalculations != null)
                {
                    foreach (BiomeNoise.PrecalculationInformations T in B.PreCalculations)
                    {
                        if (T.Name != BiomeNoise.BiomePreCalculationTypes.NoiseSelecterName)
                            continue;
                        foreach (NoiseNameValues V in T.NameNoises)
                        {
                            if (!Biomes.Contains(V.Name))
                                Biomes.Add(V.Name);
                        }
                    }
                }
                if (B.NoiseType == BiomeNoise.NoiseTypes.VolcanoNoise)
                {
                    string n1 = B.Name + "center";
                    string n2 = B.Name + "river";
                    if (!Biomes.Contains(B.Name))
                    {
                        Biomes.Add(B.Name);
                    }
                    if (!Biomes.Contains(n1))
                    {
                        Biomes.Add(n1);
                    }
                    if(!Biomes.Contains(n2))
                    {
                        Biomes.Add(n2); 
                    }

                }
               
            }

            foreach (NoisePreset P in NoisesPreset)
            {
                if (P == null || P.Computation != NoiseComputations.NOISES_CONTAINER) continue;
                if (P.ExternalIndex == -1) continue;
                // Recurses into the linked container with the same list, so its names join the
                // same collection.
                ExternalContainers[P.ExternalIndex].GetBiomes(ExternalContainers, Biomes);
            }
        }
        /// <summary>
        /// Same collection as the list overload, keyed by name. The first source for a key wins.
        /// </summary>
        public void GetBiomes(List<NoisesContainer> ExternalContainers, Dictionary<string,BiomeNoise> Biomes)
        {
            foreach (BiomeNoise B in Noises)
            {
                if (B == null || !IsNoisePreset(B)) continue;
                if (B.NoiseType == BiomeNoise.NoiseTypes.NameNoise && !Biomes.ContainsKey(B.Name))
                {
                    Biomes.Add(B.Name,B);
                }
                if (B.PreCalculations != null)
                {
                    foreach (BiomeNoise.PrecalculationInformations T in B.PreCalculations)
                    {
                        if (T.Name != BiomeNoise.BiomePreCalculationTypes.NoiseSelecterName)
                            continue;
                        foreach (NoiseNameValues V in T.NameNoises)
                        {
                            if (!Biomes.ContainsKey(V.Name))
                                Biomes.Add(V.Name,null);
                        }
                    }
                }
                if (B.NoiseType == BiomeNoise.NoiseTypes.VolcanoNoise)
                {
                    string n1 = B.Name + "center";
                    string n2 = B.Name + "river";
                    if (!Biomes.ContainsKey(B.Name))
                    {
                        Biomes.Add(B.Name,B);
                    }
                    if (!Biomes.ContainsKey(n1))
                    {
                        // The derived volcano names map to the volcano noise itself.
                        Biomes.Add(n1,B);
                    }
                    if (!Biomes.ContainsKey(n2))
                    {
                        Biomes.Add(n2,B);
                    }

                }

            }

            foreach (NoisePreset P in NoisesPreset)
            {
                if (P == null || P.Computation != NoiseComputations.NOISES_CONTAINER) continue;
                if (P.ExternalIndex == -1) continue;
                ExternalContainers[P.ExternalIndex].GetBiomes(ExternalContainers, Biomes);
            }
        }
        public static void Save(string Path, NoisesContainer Container)
        {
            // The path is joined to the current working directory with "/", so a relative Path is
            // expected.
            XmlMgr.SaveXMLFile(System.IO.Directory.GetCurrentDirectory() + "/" + Path, Container);
        }

        public static NoisesContainer Load(string Path)
        {
            NoisesContainer C = XmlMgr.GetXMLFile<NoisesContainer>(System.IO.Directory.GetCurrentDirectory() + "/" + Path);
            return C;
        }

    }
}
