using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LibNoise;
using LibNoise.Modifiers;
using UnityEngine;

namespace TerrainEngine
{
    public enum NoiseComputations
    {
        MODULE,
        ADD,
        BLEND,
        LARGER_OUTPUT,
        MULTIPLY,
        POWER,
        SELECT,
        SMALLER_OUTPUT,
        NOISESELECTER,
        NOISES_CONTAINER,
        TERRACE
    }

    /// <summary>
    /// A named base noise: a module class (ModuleType, e.g. "Perlin") and its parameter values,
    /// applied by name when the module is created. NameNoise marks a noise that names a biome,
    /// VolcanoNoise a volcano (which adds its "center" and "river" biomes).
    /// </summary>
    [Serializable]
    public class BiomeNoise
    {
        public enum NoiseTypes
        {
            Noise,
            NameNoise,
            VolcanoNoise
        }

        public enum BiomePreCalculationTypes
        {
            None,
            NoiseSelecterName
        }

        [Serializable]
        public class PrecalculationInformations
        {
            public BiomePreCalculationTypes Name;
            public List<NoiseNameValues> NameNoises = new List<NoiseNameValues>();
        }

        public string Name = string.Empty;
        public NoiseTypes NoiseType;
        public string ModuleType = "Perlin";
        public List<NoiseValue> Values = new List<NoiseValue>();
        public List<PrecalculationInformations> PreCalculations = new List<PrecalculationInformations>();

        [XmlIgnore, NonSerialized]
        public IModule Noise;

        public BiomeNoise()
        {
        }

        /// <summary>
        /// Creates the module with the seed (a "Seed" value is offset by it).
        /// </summary>
        public void Init(int Seed)
        {
            Noise = HeightNoisesContainer.CreateModule(ModuleType) as IModule;
            if (Noise == null)
            {
                GeneralLog.LogError("BiomeNoise " + Name + ": unknown module " + ModuleType);
                return;
            }
            NoiseWindow W = new NoiseWindow();
            W.Name = ModuleType;
            W.Values = Values;
            W.InitObject(null, Noise, Seed);
        }

        public IModule GetModule()
        {
            if (Noise == null)
                Init(0);
            return Noise;
        }
    }

    /// <summary>
    /// A noise graph: each node (NoiseWindow) names a module class and holds its values; module
    /// inputs refer to other nodes by UniqueId. GenerateModules builds a fresh set of modules.
    /// The main module gives the ground height, the VoxelTypeOuput node the voxel type.
    /// </summary>
    [Serializable]
    public class HeightNoisesContainer
    {
        public List<NoiseWindow> Windows = new List<NoiseWindow>();
        public int MainModuleId = -1;

        [XmlIgnore, NonSerialized]
        public Dictionary<int, object> Modules;

        private static Dictionary<string, Type> Types;

        public static Type GetModuleType(string Name)
        {
            lock (typeof(HeightNoisesContainer))
            {
                if (Types == null)
                {
                    Types = new Dictionary<string, Type>();
                    foreach (Type T in typeof(HeightNoisesContainer).Assembly.GetTypes())
                    {
                        if (T.IsAbstract || T.GetConstructor(Type.EmptyTypes) == null)
                            continue;
                        if (T.IsSubclassOf(typeof(IModule)) || T.IsSubclassOf(typeof(IVoxelModule)) || T.IsSubclassOf(typeof(IPostProcess)))
                            Types[T.Name] = T;
                    }
                }
                Type Result;
                Types.TryGetValue(Name ?? "", out Result);
                return Result;
            }
        }

        public static object CreateModule(string Name)
        {
            Type T = GetModuleType(Name);
            return T != null ? Activator.CreateInstance(T) : null;
        }

        public void GenerateModules(int Seed)
        {
            Dictionary<int, object> New = new Dictionary<int, object>();
            for (int i = 0; i < Windows.Count; i++)
            {
                object Obj = CreateModule(Windows[i].Name);
                if (Obj != null)
                    New[Windows[i].UniqueId] = Obj;
            }
            Modules = New;
            for (int i = 0; i < Windows.Count; i++)
            {
                object Obj;
                if (New.TryGetValue(Windows[i].UniqueId, out Obj))
                    Windows[i].InitObject(this, Obj, Seed);
            }
        }

        public object GetModule(int Id)
        {
            object Obj = null;
            if (Modules != null)
                Modules.TryGetValue(Id, out Obj);
            return Obj;
        }

        public T GetModule<T>() where T : class
        {
            if (Modules == null)
                return null;
            for (int i = 0; i < Windows.Count; i++)
            {
                T Obj = GetModule(Windows[i].UniqueId) as T;
                if (Obj != null)
                    return Obj;
            }
            return null;
        }

        /// <summary>
        /// The node MainModuleId, else the last noise module of the graph.
        /// </summary>
        public object GetMainModule()
        {
            if (MainModuleId >= 0)
                return GetModule(MainModuleId);
            for (int i = Windows.Count - 1; i >= 0; i--)
            {
                object Obj = GetModule(Windows[i].UniqueId);
                if (Obj is IModule)
                    return Obj;
            }
            return null;
        }

        public VoxelTypeOuput GetMainVoxelModule()
        {
            return GetModule<VoxelTypeOuput>();
        }

        /// <summary>
        /// Id of the module a teleporter forwards to: the source of the other teleporter node with
        /// the same "Channel" value. 0 when there is none.
        /// </summary>
        public int GetTeleporter(Teleporter Teleporter)
        {
            string Channel = null;
            for (int i = 0; i < Windows.Count; i++)
            {
                if (GetModule(Windows[i].UniqueId) == Teleporter)
                    Channel = Windows[i].GetValue("Channel");
            }
            if (Channel == null)
                return 0;
            for (int i = 0; i < Windows.Count; i++)
            {
                object Obj = GetModule(Windows[i].UniqueId);
                if (Obj is Teleporter && Obj != Teleporter && Windows[i].GetValue("Channel") == Channel)
                {
                    int Index = Windows[i].GetValueIndex("SourceModule");
                    if (Index >= 0 && Windows[i].Values[Index].IntValue != 0)
                        return Windows[i].Values[Index].IntValue;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Noise setup of a height map processor kept in the scene: the noise presets, the object
    /// rules, external containers and the height graph. The statics describe node kinds by
    /// module class name for the graph editor.
    /// </summary>
    public class BiomeNoisesContainer : MonoBehaviour
    {
        public NoisesContainer Container = new NoisesContainer();
        public NoiseObjectsContainer NoiseTypes = new NoiseObjectsContainer();
        public List<NoisesContainer> ExternalContainers = new List<NoisesContainer>();
        public HeightNoisesContainer Noises = new HeightNoisesContainer();

        public static bool HasInput(string Name)
        {
            Type T = HeightNoisesContainer.GetModuleType(Name);
            if (T == null)
                return false;
            foreach (System.Reflection.FieldInfo F in T.GetFields())
            {
                if (F.FieldType == typeof(IModule) || F.FieldType == typeof(IVoxelModule) || F.FieldType == typeof(IPostProcess) || F.FieldType == typeof(SList<NoiseNameValues>))
                    return true;
            }
            return false;
        }

        public static bool HasOuput(string Name)
        {
            Type T = HeightNoisesContainer.GetModuleType(Name);
            return T != null && T != typeof(VoxelTypeOuput) && T != typeof(PostProcessOutput);
        }

        public static NoiseValue.ValueTypes GetOutputType(string Name)
        {
            Type T = HeightNoisesContainer.GetModuleType(Name);
            if (T != null && T.IsSubclassOf(typeof(IVoxelModule)))
                return NoiseValue.ValueTypes.VOXELMODULE;
            if (T != null && T.IsSubclassOf(typeof(IPostProcess)))
                return NoiseValue.ValueTypes.POSTPROCESS;
            return NoiseValue.ValueTypes.MODULE;
        }
    }

    /// <summary>
    /// Noise setup of an object processor kept in the scene: noises and object rules.
    /// </summary>
    public class BiomeObjectsContainer : MonoBehaviour
    {
        public NoisesContainer Container = new NoisesContainer();
        public NoiseObjectsContainer Objects = new NoiseObjectsContainer();
    }

    /// <summary>
    /// Placement rules of one object: which object (by Name), its second chance roll
    /// (Chance out of MaxChance), and the optional height, depth, ground type, required biome,
    /// noise range and slope tests.
    /// </summary>
    [Serializable]
    public class NoiseObject
    {
        public string Name = string.Empty;
        [XmlIgnore, NonSerialized]
        public IObjectBaseInformations Object;
        public int MaxChance = 100;
        public int Chance = 100;
        public bool CheckHeight;
        public int MinHeight, MaxHeight;
        public bool CheckDepth;
        public int MinDepth, MaxDepth;
        public bool CheckGroundType;
        public int GroundType;
        public bool CheckRequiredNoise;
        public string RequiredNoise = string.Empty;
        [XmlIgnore, NonSerialized]
        public int RequiredNoiseHashcode;
        public bool CheckModule;
        public string ModuleName = string.Empty;
        [XmlIgnore, NonSerialized]
        public IModule Module;
        public double MinNoise, MaxNoise;
        public bool CheckSlope;

        /// <summary>
        /// Side is the face (TOP: top of the ground, or of a fluid when VType is FLUID; BOTTOM:
        /// ceiling); an object grows there with its other side touching it. Whether a fluid top
        /// gets objects at all is its container's choice (NoiseObjectsContainer.ValidSides[2]).
        /// </summary>
        public bool IsValidBiome(BiomeData Data, HeightSides Side, VoxelTypes VType)
        {
            if (Object == null)
                return false;
            return Object.HeightSide != Side;
        }
    }

    /// <summary>
    /// A group of objects that may appear where one of its biomes is (any biome when the list is
    /// empty), and where its optional noise lies in [MinNoise, MaxNoise].
    /// </summary>
    [Serializable]
    public class NoiseObjects
    {
        public List<string> Biomes = new List<string>();
        public List<NoiseObject> Objects = new List<NoiseObject>();
        public string ModuleName = string.Empty;
        public double MinNoise = -1, MaxNoise = 1;
        [XmlIgnore, NonSerialized]
        public IModule Module;
        [XmlIgnore, NonSerialized]
        public int[] BiomesHash = new int[0];

        public bool IsValidBiome(BiomeData Data)
        {
            if (BiomesHash.Length == 0)
                return true;
            for (int i = 0; i < BiomesHash.Length; i++)
            {
                if (Data.ContainsInAnyVoxel(BiomesHash[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True at the current point of Data (its loaded biomes and world position).
        /// </summary>
        public bool IsValid(BiomeData Data)
        {
            if (BiomesHash.Length != 0)
            {
                bool Found = false;
                for (int i = 0; i < BiomesHash.Length && !Found; i++)
                    Found = Data.Contains(BiomesHash[i]);
                if (!Found)
                    return false;
            }
            if (Module != null)
            {
                double V = Module.GetValue(Data.WorldX, Data.WorldZ);
                return V >= MinNoise && V <= MaxNoise;
            }
            return true;
        }
    }

    /// <summary>
    /// Object placement rules of a generator: the noise groups, the sides objects may sit on
    /// (top of ground, bottom of ground, top of fluid) and the noises the rules read.
    /// </summary>
    [Serializable]
    public class NoiseObjectsContainer
    {
        public List<NoiseObjects> NoisesObjects = new List<NoiseObjects>();
        public bool[] ValidSides = new bool[] { true, false, false };
        [XmlIgnore, NonSerialized]
        public NoisesContainer _Container;

        [XmlIgnore]
        public NoisesContainer Container
        {
            get { return _Container; }
            set { _Container = value; }
        }

        public int Count
        {
            get { return NoisesObjects.Count; }
        }

        /// <summary>
        /// Links every rule to its object by name.
        /// </summary>
        public void Init(Func<string, IObjectBaseInformations> GetInfo)
        {
            for (int i = 0; i < NoisesObjects.Count; i++)
                foreach (NoiseObject Obj in NoisesObjects[i].Objects)
                    Obj.Object = GetInfo(Obj.Name);
        }

        /// <summary>
        /// Resolves the noises and biome names of the rules, seeded.
        /// </summary>
        public void Init(IWorldGenerator Generator, object Custom, int Seed)
        {
            for (int i = 0; i < NoisesObjects.Count; i++)
            {
                NoiseObjects Group = NoisesObjects[i];
                Group.BiomesHash = new int[Group.Biomes.Count];
                for (int b = 0; b < Group.Biomes.Count; b++)
                    Group.BiomesHash[b] = Group.Biomes[b].GetHashCode();
                Group.Module = GetModule(Group.ModuleName, Seed);
                foreach (NoiseObject Obj in Group.Objects)
                {
                    Obj.RequiredNoiseHashcode = string.IsNullOrEmpty(Obj.RequiredNoise) ? 0 : Obj.RequiredNoise.GetHashCode();
                    Obj.Module = GetModule(Obj.ModuleName, Seed);
                    if (Obj.CheckModule && Obj.Module == null)
                        Obj.CheckModule = false;
                }
            }
        }

        private IModule GetModule(string Name, int Seed)
        {
            if (string.IsNullOrEmpty(Name) || Container == null)
                return null;
            IModule M = Container.GetPresetModule(Container, null, Seed, Name);
            return M ?? Container.GetNoiseModule(Name);
        }

        /// <summary>
        /// Density roll of a ground point: accepted (0) for MinDensity out of MaxDensity points.
        /// </summary>
        public int IsValid(BiomeData Data, float MinDensity, float MaxDensity)
        {
            if (MaxDensity <= 0 || MinDensity >= MaxDensity)
                return 0;
            return Data.Random.Next((int)MaxDensity) < MinDensity ? 0 : 1;
        }
    }
}
