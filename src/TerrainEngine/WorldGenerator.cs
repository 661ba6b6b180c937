/*
 * Owns the terrain information, the voxel palette and the set of world generator plugins for one
 * world. AddGenerator wires each plugin to this world's Information and Palette and files it under
 * its GeneratorTypes value. It also records its class and file name for export, then runs Init.
 * ExportToXML replaces a folder under the current directory with one XML file per generator plus
 * this object's own serialized state.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace TerrainEngine
{
    //Thread Safe : NO
    [Serializable]
    public class WorldGenerator
    {
        [Serializable]
        public struct GeneratorInformation
        {
            public string FileName;

            public string ClassName;
        }


        public TerrainInformation Information;

        public VoxelInformation[] Palette;


        /// <summary>
        /// Indexed by the GeneratorTypes value, and each inner array holds generators in the order
        /// they were added. It stays null until the first generator of a bucketed type is added.
        /// </summary>
        [XmlIgnore] public IWorldGenerator[][] WorldGenerators;

        /// <summary>
        /// GeneratorsFiles is serialized into WorldGenerator.xml, while Generators and the buckets
        /// are not.
        /// </summary>
        public System.Collections.Generic.List<GeneratorInformation> GeneratorsFiles =new System.Collections.Generic.List<GeneratorInformation>();

        [XmlIgnore] public System.Collections.Generic.List<IWorldGenerator> Generators =new System.Collections.Generic.List<IWorldGenerator>();

        [XmlIgnore] public System.Collections.Generic.Dictionary<string, Type> GeneratorsTypes = new System.Collections.Generic.Dictionary<string, Type>();


        public virtual VoxelTypes GetType(byte Type)
        {

            {
                return Palette[Type].VoxelType;
            }
        }

        /// <summary>
        /// Uses the same case-insensitive lookup as IWorldGenerator.GetVoxelID: the first match
        /// wins, and a missing name is logged and returns 0.
        /// </summary>
        public virtual byte GetVoxelID(string Name)
        {
            Name = Name.ToLower();
            for (int i = 0; i < Palette.Length; i++)
            {
                if (Palette[i].Name.ToLower() == Name)
                {
                    return (byte) i;
                }
            }

            GeneralLog.Log("Can not find voxel in palette :" + Name);
            return 0;
        }

        public static int PriorityComparer(IWorldGenerator a, IWorldGenerator b)
        {

            if (a.Priority > b.Priority)
            {
                return 1;
            }

            if (a.Priority < b.Priority)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Returns 0 for a type that has no generator yet.
        /// </summary>
        public int GetGeneratorsCount(IWorldGenerator.GeneratorTypes Type)
        {

            if (WorldGenerators[(byte) Type] != null)
            {
                return WorldGenerators[(byte) Type].Length;
            }

            return 0;
        }

        public void SortGenerators()
        {
            // Only the Generators list is reordered. The per-type buckets and GeneratorsFiles keep
            // their insertion order.
            Generators.Sort(PriorityComparer);
        }


        public void AddGenerator(IWorldGenerator Gen, bool AddToFile = true)
        {
            Gen.World = this;
            Gen.Information = Information;
            Gen.Palette = Palette;
            Generators.Add(Gen);
            byte Type = (byte) Gen.GetGeneratorType();
            GeneralLog.Log("[Server][WorldGenerator]" + Gen + " : " + Gen.Priority + ",Type:" + (IWorldGenerator.GeneratorTypes) Type);

            // Types at or above MAX are kept in Generators but placed in no bucket.
            if (Type < (byte) IWorldGenerator.GeneratorTypes.MAX)
            {
                if (WorldGenerators == null)
                {
                    WorldGenerators = new IWorldGenerator[(byte) IWorldGenerator.GeneratorTypes.MAX][];
                }

                if (WorldGenerators[Type] == null)
                {
                    WorldGenerators[Type] = new IWorldGenerator[1];
                }
                else
                {
                    Array.Resize(ref WorldGenerators[Type], WorldGenerators[Type].Length + 1);
                }

                WorldGenerators[Type][WorldGenerators[Type].Length - 1] = Gen;
            }

            // When AddToFile is false, the generator is still exported by ExportToXML, but it is
            // absent from the GeneratorsFiles list saved in WorldGenerator.xml.
            if (AddToFile)
            {
                GeneratorInformation Info = new GeneratorInformation();
                Info.ClassName = Gen.ClassName;
                Info.FileName = Gen.FileName;

                GeneratorsFiles.Add(Info);
            }



            // Init runs before UID is assigned. UID then becomes the list count, so the first
            // generator added gets 1.
            Gen.Init();
            Gen.UID = (byte) Generators.Count;
        }

        public string ExportToXML()
        {
            if (GeneralLog.DrawLogs)
            {
                GeneralLog.Log("WorldGenerator : Exporting Biomes to XML Files");
            }

            string FilePath = Directory.GetCurrentDirectory();

            // The path is built with backslash separators and ends with one, and the method
            // returns it.
            string Path = FilePath + @"\" + Information.FolderName + @"\";
            if (Directory.Exists(Path))
            {
                // Any existing folder is deleted recursively, so earlier exports there are lost.
                Directory.Delete(Path, true);
            }
            Directory.CreateDirectory(Path);

            foreach (IWorldGenerator Gen in Generators)
            {
                // Two generators with the same class and DataName share a FileName, so the later
                // one overwrites the earlier file.
                XmlMgr.SaveXMLFile(Path + Gen.FileName + ".xml", Gen);
            }

            XmlMgr.SaveXMLFile(Path + "WorldGenerator.xml", this);
            return Path;
        }
    }
}
