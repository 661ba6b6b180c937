/*
 * Stores server blocks as binary files and reads them back, loads biome generators from XML files
 * through reflection, and fills a table of operator network transmitters indexed by operator id.
 * SaveTerrain and LoadTerrain share one layout: a version int, the voxel data, a count, then each
 * custom data prefixed by its name. IsWorking is raised only while SaveTerrain runs. LoadOperators
 * scans every loaded assembly and fills the table slot by slot.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace TerrainEngine
{
    /// <summary>
    /// Block files under the working folder: FolderName/Terrain-[x,y,z].bin, written when the
    /// terrain's SaveEnabled is set and read back (LoadTerrain) when LoadEnabled is set. A file
    /// holds the save version, the voxel data, then each custom data by name.
    /// </summary>
    public class ITerrainSave
    {
        /// <summary>
        /// This is the first value in each file, and the version read back is handed to Datas.Read
        /// and to each Custom.Read.
        /// </summary>
        public const int SaveVersion = 2;
        public TerrainWorldServer Server;
        public bool IsWorking;

        public virtual void Init(TerrainWorldServer Server)
        {
            this.Server = Server;
        }

        public string GetFolder()
        {
            return Path.Combine(Directory.GetCurrentDirectory(), Server.Information.FolderName);
        }

        public string GetPath(ITerrainBlock Block)
        {
            return Path.Combine(GetFolder(), Block.ToString());
        }

        /// <summary>
        /// Reads each generator listed in GeneratorsFiles from BiomesFolder/FileName.xml.
        /// </summary>
        public virtual void LoadBiomes(WorldGenerator Generator)
        {
            for (int i = 0; i < Generator.GeneratorsFiles.Count; i++)
            {
                WorldGenerator.GeneratorInformation File = Generator.GeneratorsFiles[i];
                // FindType matches the simple class name, so the first loaded IWorldGenerator
                // subclass with that name is used; a missing type or file is logged and skipped,
                // and the remaining files still load.
                Type T = FindType(File.ClassName);
                string FilePath = Path.Combine(Server.BiomesFolder, File.FileName + ".xml");
                if (T == null || !System.IO.File.Exists(FilePath))
                {
                    GeneralLog.LogError("ITerrainSave: cannot load generator " + File.ClassName + " from " + FilePath);
                    continue;
                }
                using (FileStream Stream = System.IO.File.OpenRead(FilePath))
                {
                    // A deserialized object that is not an IWorldGenerator becomes null through
                    // the cast and is dropped without a log entry.
                    IWorldGenerator Gen = new XmlSerializer(T).Deserialize(Stream) as IWorldGenerator;
                    if (Gen != null)
                        Generator.AddGenerator(Gen, false);
                }
            }
            // Sorting runs once, after every listed file has been handled.
            Generator.SortGenerators();
        }

        private static Type FindType(string Name)
        {
            foreach (System.Reflection.Assembly A in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type T in A.GetTypes())
                {
                    if (T.Name == Name && T.IsSubclassOf(typeof(IWorldGenerator)))
                        return T;
                }
            }
            return null;
        }

        public virtual void UpdateThread(ActionThread Thread)
        {
        }

        public virtual bool SaveTerrain(ActionThread Thread, TerrainBlockServer Block)
        {
            TerrainDatas Datas = Block.Voxels;
            // A block without voxels, a block with unchanged data, or saving switched off returns
            // false and writes nothing.
            if (Datas == null || !Server.Information.SaveEnabled || !Datas.Dirty)
                return false;
            IsWorking = true;
            try
            {
                Directory.CreateDirectory(GetFolder());
                // File.Create truncates any existing file, so each save replaces the whole
                // previous file for that block.
                using (BinaryWriter Writer = new BinaryWriter(File.Create(GetPath(Block))))
                {
                    Writer.Write(SaveVersion);
                    Datas.Save(Writer);
                    Writer.Write(Datas.Customs.Count);
                    for (int i = 0; i < Datas.Customs.Count; i++)
                    {
                        // Customs are written in array order, each after its name; the loader
                        // finds each one by that name rather than by position.
                        Writer.Write(Datas.Customs.array[i].Name ?? "");
                        Datas.Customs.array[i].Save(Writer);
                    }
                }
                // Dirty is cleared only when writing completed; if writing throws, finally still
                // lowers IsWorking and the block stays dirty.
                Datas.Dirty = false;
                return true;
            }
            finally
            {
                IsWorking = false;
            }
        }

        /// <summary>
        /// Fills Datas from the block's file. Custom datas must already be registered; those not
        /// in the file keep their state. False when there is no file or loading is off.
        /// </summary>
        public virtual bool LoadTerrain(ActionThread Thread, TerrainBlockServer Block, TerrainDatas Datas)
        {
            if (!Server.Information.LoadEnabled)
                return false;
            string FilePath = GetPath(Block);
            if (!File.Exists(FilePath))
                return false;
            using (BinaryReader Reader = new BinaryReader(File.OpenRead(FilePath)))
            {
                int Version = Reader.ReadInt32();
                Datas.Read(Version, Reader);
                int Count = Reader.ReadInt32();
                for (int i = 0; i < Count; i++)
                {
                    string Name = Reader.ReadString();
                    // Because lookup is by name, file order need not match registration order; an
                    // unknown name ends the loop, since its payload cannot be skipped, and later
                    // customs in the file stay unread.
                    ICustomTerrainData Custom = Datas.GetCustomData<ICustomTerrainData>(Name);
                    if (Custom == null)
                        break;
                    Custom.Read(Version, Reader);
                }
            }
            // Freshly loaded data matches its file, so it is marked clean and SaveTerrain will not
            // rewrite it until it changes.
            Datas.Dirty = false;
            return true;
        }
    }

    /// <summary>
    /// Finds the operator network transmitters (classes marked with TerrainOperatorAttribute) by
    /// operator id.
    /// </summary>
    public class ITerrainOperatorNetworkManager
    {
        /// <summary>
        /// Slots are indexed directly by the attribute's OperatorId, so ids must fall in 0..255.
        /// </summary>
        public ITerrainOperatorNetwork[] Operators = new ITerrainOperatorNetwork[256];

        public void LoadOperators()
        {
            foreach (System.Reflection.Assembly A in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] Types;
                try
                {
                    Types = A.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    // The partial list from the exception holds null entries for types that failed
                    // to load, which the check below skips.
                    Types = e.Types;
                }
                foreach (Type T in Types)
                {
                    if (T == null || T.IsAbstract || !T.IsSubclassOf(typeof(ITerrainOperatorNetwork)))
                        continue;
                    foreach (TerrainOperatorAttribute Att in T.GetCustomAttributes(typeof(TerrainOperatorAttribute), false))
                    {
                        // The first class registered for an id keeps it unless a later attribute
                        // sets Override; among several overriding classes the last one scanned
                        // wins.
                        if (Operators[Att.OperatorId] != null && !Att.Override)
                            continue;
                        // Each attribute creates its own instance, so one class carrying several
                        // attributes serves several ids.
                        ITerrainOperatorNetwork Net = Activator.CreateInstance(T) as ITerrainOperatorNetwork;
                        Net.OperatorId = Att.OperatorId;
                        Net.OperatorType = Att.OperatorType;
                        Operators[Att.OperatorId] = Net;
                    }
                }
            }
        }
    }
}
