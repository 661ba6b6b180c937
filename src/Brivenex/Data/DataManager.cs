/*
 * Acts as the static hub for files and reference data, with every path built under the working
 * directory's GameData folder and missing folders created on demand. The live session lives in
 * ActiveData: NewGame and Save write GameData.xml and GameData.dat there, Save can copy that
 * folder elsewhere, and LoadGame reads a folder's GameData.dat back through a LevelLoader. Item,
 * personality and localized-text tables are parsed from XML text assets under Resources/Database
 * into static collections, and most lookups fill them lazily on first use. Save entries and
 * blueprints are listed by scanning subfolders and reading a few header fields from each one's
 * XML. Initialize must run before anything that reads GameSettings, such as LocalizeText().
 * Private helpers pack a folder's files into one gzip stream and unpack them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using System.Xml;
using Serialization;
using Blueprint = Brivenex.UserInterface.Blueprint;
using Brivenex.Items;
using System.Text;
using Jobs = Brivenex.City.Jobs;


namespace Brivenex.Data
{
    /// <summary>
    /// All state is static, so every caller shares the same settings, game data, item tables and
    /// text tables for the life of the process.
    /// </summary>
    public static class DataManager
    {
        /// <summary>
        /// Parameterless signature shared by the four lifecycle events below; handlers get no
        /// arguments and must read the static fields they need.
        /// </summary>
        public delegate void DataEvent();
        /// <summary>
        /// Raised first thing in LoadGame, before the loader object is created or any file is read.
        /// </summary>
        public static event DataEvent LoadBegin;
        /// <summary>
        /// Raised at the end of LoadGame after the item and personality tables are filled and the
        /// delay has passed, and also directly by CallComplete.
        /// </summary>
        public static event DataEvent LoadComplete;
        /// <summary>
        /// Raised by SaveGame before GameData.SetData and before waiting on the terrain server, so
        /// handlers run one step ahead of the write.
        /// </summary>
        public static event DataEvent SaveBegin;
        /// <summary>
        /// Raised inside Save after both data files are written and after the optional copy to the
        /// target folder.
        /// </summary>
        public static event DataEvent SaveComplete;

        /// <summary>
        /// Set only at the end of Initialize; while true, later Initialize calls return at once.
        /// </summary>
        public static bool Initialized = false;

        /// <summary>
        /// Folder names, not full paths: each is joined to the current working directory, e.g.
        /// ActiveData resolves to &lt;cwd&gt;/GameData/ActiveData, and Blueprints and Workshop sit
        /// beside it.
        /// </summary>
        public static string GameDataDirectory = "GameData";
        public static string SaveDataDirectory = "SaveData";
        public static string ActiveDirectory = "ActiveData";
        public static string BlueprintsDirectory = "Blueprints";
        public static string WorkshopDirectory = "Workshop";

        /// <summary>
        /// Replaced by NewGame and both LoadGameData overloads; SaveGame and Save dereference it,
        /// so one of those must have run first.
        /// </summary>
        public static GameData              GameData;
        /// <summary>
        /// Set by Initialize; LocalizeText() reads its Language, so it is null until Initialize has
        /// run.
        /// </summary>
        public static GameSettings          GameSettings;
        public static Items.Data            LatestItem;
        public static Blueprint.Data        LatestBlueprint;

        //Item Database
        private static bool                 ItemsPopulated                  = false;
        /// <summary>
        /// Item tables keyed by Items.Data.Key, one per ItemType handled in AddData; Dictionary.Add
        /// means a repeated key within one table throws ArgumentException during PopulateItemData.
        /// </summary>
        public static Dictionary<int, Items.Data> NatureItems               = new Dictionary<int, Items.Data>();
        public static Dictionary<int, Items.Data> TownItems                 = new Dictionary<int, Items.Data>();
        public static Dictionary<int, Items.Data> LightItems                = new Dictionary<int, Items.Data>();
        public static Dictionary<int, Items.Data> TrafficItems              = new Dictionary<int, Items.Data>();
        public static Dictionary<int, Items.Data> DoorItems                 = new Dictionary<int, Items.Data>();
        public static Dictionary<int, Items.Data> WindowItems               = new Dictionary<int, Items.Data>();
        public static Dictionary<int, Items.Data> StairItems                = new Dictionary<int, Items.Data>();
        public static Dictionary<int, Items.Data> WallLightItems            = new Dictionary<int, Items.Data>();
        public static Dictionary<int, Items.Data> WallItems                 = new Dictionary<int, Items.Data>();
        public static Dictionary<int, Items.Data> FlooringMaterials         = new Dictionary<int, Items.Data>();
        public static Dictionary<int, Items.Data> WallMaterials             = new Dictionary<int, Items.Data>();
        public static Dictionary<int, Items.Data> RoofingMaterials          = new Dictionary<int, Items.Data>();
        public static Dictionary<int, Items.Data> DormerMaterials           = new Dictionary<int, Items.Data>();
        public static Customization.CharacterSheet CharacterSheet           =  new Customization.CharacterSheet();

        /// <summary>
        /// Filled by PopulatePersonalityData, which clears it first; GetPersonality fills it on
        /// demand when empty and then picks one entry at random.
        /// </summary>
        public static List<Brivenex.Pedestrian.Personality.Data> Personalities = new List<Pedestrian.Personality.Data>();

        /// <summary>
        /// Maps text keys to strings in the current language, filled by LocalizeText and loaded
        /// lazily by GetText when empty.
        /// </summary>
        public static Dictionary<int, string> LocalizedText = new Dictionary<int, string>();
        
        /// <summary>
        /// Loads GameSettings.xml from the GameData folder if present, otherwise builds fresh
        /// settings, then saves and marks the manager initialized.
        /// </summary>
        public static void Initialize()
        {
            if (Initialized) return;
            
            // Relative to the process working directory, not to any Unity data path, so the folder
            // moves with where the executable is started.
            string path = System.IO.Directory.GetCurrentDirectory() + "/" + GameDataDirectory;
            // Creates GameData if absent, so the DirectoryExists test below turns on whether the
            // settings file exists.
            CheckFolders(path);

            // A default instance is needed either way: Load is an instance method whose return
            // value replaces it, while Initialize fills this one in place.
            GameSettings gameSettings = new GameSettings();
            if (DirectoryExists(path) && FileExists(path + "/GameSettings.xml"))
            {   gameSettings = gameSettings.Load(path + "/GameSettings.xml");  }
            else
            {   gameSettings.Initialize(); }
            // Assigned before Save so Save runs on the same object that is now published on the
            // static field, on both the loaded and the fresh path.
            GameSettings = gameSettings;
            GameSettings.Save();

            Initialized = true;
        }

        /// <summary>
        /// Starts a session: empties ActiveData, builds new GameData from the given text, flags it
        /// as new and writes GameData.xml into ActiveData.
        /// </summary>
        public static void NewGame(string text)
        {
            // Must come first; clearing afterwards would delete the GameData.xml written below.
            ResetGameData();

            GameData = new GameData();
            GameData.SetData(text);
            // Stays true until Save or a LoadGameData overload sets it back to false.
            GameData.NewGame = true;

            GameData.Save(GetPath_ActiveDirectory() + "/GameData.xml");
        }

        /// <summary>
        /// Empties ActiveData while keeping the folder itself, creating GameData and ActiveData
        /// first if either is missing.
        /// </summary>
        public static void ResetGameData()
        {
            string path = System.IO.Directory.GetCurrentDirectory() + "/" + GameDataDirectory;
            CheckFolders(path);
            path += "/" + ActiveDirectory;
            CheckFolders(path);

            //Step 1 - Delete all your files inside each sub-directory using the '*.*' wildcard.

            string[] subDirectories = System.IO.Directory.GetDirectories(path, "*", SearchOption.TopDirectoryOnly);
            // Each immediate subfolder is removed whole, so nested content of any depth goes with
            // it.
            foreach( string directory in subDirectories)
            {
                // Only the subfolder's own top-level files are removed here; deeper files are
                // removed by the recursive delete below.
                string[] files = System.IO.Directory.GetFiles(directory, "*.*", SearchOption.TopDirectoryOnly);

                foreach(string file in files)
                {
                   System.IO.File.Delete(file);
                }

                // The true flag deletes recursively; without it a subfolder that still held nested
                // folders would throw IOException.
                System.IO.Directory.Delete(directory, true);
            }

            //Step2 - Delete all your files inside parent.
            string[] files_0 = System.IO.Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly);
            // Second pass removes files sitting directly in ActiveData; with no files or
            // subfolders both loops do nothing.
            foreach (string file in files_0)
            {
                System.IO.File.Delete(file);
            }
        }
        
        /// <summary>
        /// Copies a folder's files into the destination and, when copySubDirs is true, repeats for
        /// each subfolder at any depth; used by CopyTo for subfolders.
        /// </summary>
        static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            // Fails fast with DirectoryNotFoundException before any destination folder is created.
            if (!dir.Exists)
            {   throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);    }

            // Subfolders are listed before the destination is created, so a destination inside the
            // source is not picked up and copied into itself.
            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {   Directory.CreateDirectory(destDirName); }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // Overwrite is false, so an existing file of the same name in the destination
                // throws IOException and stops the copy partway.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // Recursion passes the flag on, so with true the whole tree is copied, each
                    // level creating its destination folder first.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Reads GameData.xml from ActiveData into the static GameData and marks it as not a new
        /// game.
        /// </summary>
        public static void LoadGameData()
        {
            GameData data = new GameData();
            // Load's return value is what is kept; the instance created above only serves to call
            // it.
            data = data.Load(GetPath_ActiveDirectory() + "/GameData.xml");
            data.NewGame = false;
            GameData = data;
        }

        /// <summary>
        /// Same as the other overload but reads GameData.xml from the given folder, e.g. a SaveData
        /// subfolder.
        /// </summary>
        public static void LoadGameData(string directory)
        {
            GameData data = new GameData();
            data = data.Load(directory + "/GameData.xml");
            data.NewGame = false;
            GameData = data;
        }

        /// <summary>
        /// Coroutine: only runs when iterated, typically via a MonoBehaviour's StartCoroutine. It
        /// raises SaveBegin, refreshes GameData, then waits frame by frame until the terrain server
        /// and LevelSerializer are both free before writing in one step.
        /// </summary>
        public static IEnumerator SaveGame(string Id, string directoryPath = null, bool quickSave = false)
        {
            Debug.Log("<color=orange>Save Begin</color>: " + Id);
            if (SaveBegin != null)
            {   SaveBegin();    }

            // Called before the wait so game state is captured at the moment the save was
            // requested, not after the wait.
            GameData.SetData();

            // Each yield null resumes on the next frame; the loop keeps going as long as either
            // check stays true, so a save that never clears would stall here.
            while (TerrainManager.Instance.Server.IsSaving() || LevelSerializer.IsSuspended)
            {   yield return null; }

            // Runs synchronously in a single frame once the wait ends.
            Save(Id, directoryPath, quickSave);
        }

        /// <summary>
        /// Writes GameData.xml and the serialized level GameData.dat into ActiveData, restores
        /// input, copies ActiveData to directoryPath when one is given, raises SaveComplete, and
        /// logs the elapsed time.
        /// </summary>
        static void Save(string Id, string directoryPath, bool quickSave)
        {
            // Real time since startup ignores Time.timeScale, so the logged duration stays valid
            // even when a quick save has paused time.
            float time = Time.realtimeSinceStartup;

            GameData.Save(GetPath_ActiveDirectory() + "/GameData.xml");

            // The Id given to SaveGame is passed through to the level serializer.
            byte[] levelBytes = LevelSerializer.SerializeLevel(false, Id);

            string path = GetPath_ActiveDirectory();
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }            

            // WriteAllBytes replaces any existing GameData.dat in ActiveData.
            File.WriteAllBytes(path + "/GameData.dat", levelBytes);

            GameData.NewGame = false;
            // Input is turned back on for every save, quick or not.
            InputControl.Instance.AllowInput = true;

            // With a null or empty directoryPath the save stays only in ActiveData; otherwise the
            // destination must not already hold files with the same names, since CopyTo never
            // overwrites.
            if (!string.IsNullOrEmpty(directoryPath))
            {   CopyTo(path, directoryPath);    }

            if (SaveComplete != null)
            {   SaveComplete(); }

            // Only quick saves set the time scale back to 1; other saves leave it as it was.
            if (quickSave)
            {   Time.timeScale = 1; }

            Debug.Log("<color=orange>Save Complete</color>: " + (Time.realtimeSinceStartup - time));
        }

        /// <summary>
        /// Writes any object as XML with XmlSerializer and reports success; every exception,
        /// including serializer construction or file access failures, is turned into a false
        /// return.
        /// </summary>
        public static bool SaveXMLFile(string path, object t_object)
        {
            try
            {
                // Built from the runtime type, not a declared one, so derived objects serialize
                // with their own members.
                XmlSerializer serializer = new XmlSerializer(t_object.GetType());
                // For a bare file name GetDirectoryName gives an empty string, which CheckFolders
                // returns on without creating anything.
                CheckFolders(Path.GetDirectoryName(path));
                // File.Create truncates an existing file, so a failed Serialize can leave it
                // partly written.
                using (FileStream fs = File.Create(path))
                {
                    serializer.Serialize(fs, t_object);
                    fs.Close();
                }
            }
            catch (System.Exception)
            {   return false;   }

            return true;
        }

        /// <summary>
        /// Copies a whole folder tree: the top-level files first, then every subfolder through
        /// DirectoryCopy with recursion on; existing destination files cause IOException.
        /// </summary>
        public static void CopyTo(string sourcePath, string destinationPath)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourcePath);

            if (!dir.Exists)
            {   throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourcePath);    }

            // Taken before the destination is created, same as in DirectoryCopy.
            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destinationPath))
            {   Directory.CreateDirectory(destinationPath); }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destinationPath, file.Name);
                // Overwrite is false, so copying onto an earlier copy of the same save fails on
                // the first shared file name.
                file.CopyTo(temppath, false);
            }

            foreach (DirectoryInfo subdir in dirs)
            {
                string temppath = Path.Combine(destinationPath, subdir.Name);
                // True makes the copy reach every depth below each subfolder.
                DirectoryCopy(subdir.FullName, temppath, true);
            }
        }

        /// <summary>
        /// Coroutine that loads the level stored in directory/GameData.dat: a temporary LevelLoader
        /// receives the deserialized data and its Load coroutine is awaited, then the item and
        /// personality tables are filled, and LoadComplete follows a ten-second wait.
        /// </summary>
        public static IEnumerator LoadGame(string directory)
        {
            if (LoadBegin != null)
            {   LoadBegin();    }
            
            // A new empty GameObject hosts the loader because LevelLoader is a component and needs
            // one to run its coroutine.
            GameObject loaderGO = new GameObject();
            LevelLoader loader = loaderGO.AddComponent<LevelLoader>();
            // Keeps the loader from drawing its own interface during the load.
            loader.showGUI = false;
            // Lets the current frame finish rendering before the file read starts.
            yield return new WaitForEndOfFrame();

            // The directory must contain GameData.dat; File.Open with FileMode.Open throws
            // FileNotFoundException otherwise.
            FileStream dataStream = File.Open(directory + "/GameData.dat", FileMode.Open);
            // Buffer is sized to the whole file so the level data is read in one call.
            byte[] data = new byte[dataStream.Length];
            dataStream.Read(data, 0, (int)dataStream.Length);
            dataStream.Close();

            yield return new WaitForEndOfFrame();
            // The bytes are turned back into LevelData by the same serializer family that
            // LevelSerializer.SerializeLevel writes for in Save.
            LevelSerializer.LevelData levelData = UnitySerializer.Deserialize<LevelSerializer.LevelData>(data);

            loader.Data = levelData;
            // Passed to the loader along with the data before its Load starts.
            loader.DontDelete = false;
            // Yielding the started coroutine suspends this one until the loader's Load finishes.
            yield return loader.StartCoroutine(loader.Load());

            //Populate Item Database
            PopulateItemData();
            //Populate Personality Data
            PopulatePersonalityData();

            // WaitForSeconds counts scaled time, so the wait lasts longer when Time.timeScale is
            // below 1 and does not end while it is 0.
            yield return new WaitForSeconds(10);

            Debug.Log("<color=magenta>LoadComplete</color>");
            if (LoadComplete != null)
            {   LoadComplete(); }
        }

        /// <summary>
        /// Runs the end of LoadGame without loading a level or waiting: fills the tables and raises
        /// LoadComplete at once.
        /// </summary>
        public static void CallComplete()
        {
            //Populate Item Database
            PopulateItemData();
            //Populate Personality Data
            PopulatePersonalityData();

            if (LoadComplete != null)
            {   LoadComplete(); }
        }       
        
        /// <summary>
        /// Lists save entries: ensures GameData/SaveData exists, then turns each immediate
        /// subfolder into an entry, leaving out folders whose GameData.xml is missing or lacks the
        /// fields the entry needs.
        /// </summary>
        public static Brivenex.UserInterface.PauseMenu.General.Save.Data[] GetSavedData()
        {
            List<Brivenex.UserInterface.PauseMenu.General.Save.Data> datas = new List<Brivenex.UserInterface.PauseMenu.General.Save.Data>();

            //check to make sure the game-data folder exists, if not create it
            string path = System.IO.Directory.GetCurrentDirectory() + "/" + GameDataDirectory;
            CheckFolders(path);
            path += "/" + SaveDataDirectory;
            CheckFolders(path);
            
            //get directories within the directory
            string[] directories = System.IO.Directory.GetDirectories(path);

            foreach (string directory in directories)
            {
                // GetData returns null both for folders without GameData.xml and for files in
                // which no GameData element reaches the complete state.
                Brivenex.UserInterface.PauseMenu.General.Save.Data d = GetData(directory);
                if (d != null)
                datas.Add(d);
            }

            return datas.ToArray();
        }

        /// <summary>
        /// Builds a save-list entry from path/GameData.xml by reading only header fields of the
        /// first GameData element that supplies all it needs, stopping as soon as the entry reports
        /// complete.
        /// </summary>
        static Brivenex.UserInterface.PauseMenu.General.Save.Data GetData(string path)
        {
            if (System.IO.File.Exists(path + "/GameData.xml") == false)
            {   return null;    }

            // The whole file is read as text and parsed from the string, so the reader is closed
            // before any XML work.
            StreamReader reader = new StreamReader(path + "/GameData.xml");
            XmlDocument doc = new XmlDocument();
            // With no resolver, XmlDocument does not fetch external resources referenced by the
            // file.
            doc.XmlResolver = null;
            doc.LoadXml(reader.ReadToEnd());
            reader.Close();

            // GetElementsByTagName finds GameData elements at any depth in document order; each
            // one is tried with a fresh entry.
            XmlNodeList cols = doc.GetElementsByTagName("GameData");
            foreach (XmlNode col in cols)
            {
                XmlNodeList xmlItem = col.ChildNodes;
                Brivenex.UserInterface.PauseMenu.General.Save.Data buffer = new UserInterface.PauseMenu.General.Save.Data();
                // The folder path is set before parsing so any entry returned early carries it.
                buffer.SetPath(path);

                foreach (XmlNode childItem in xmlItem)
                {
                    // Only direct children are read, and unknown tags are ignored; the check after
                    // each setter lets parsing stop as soon as the last needed field arrives,
                    // whatever the tag order.
                    switch (childItem.Name)
                    {
                        case "ProfileName":
                            buffer.SetName(childItem.InnerText);
                            if (buffer.Complete())
                            {   return buffer;  }
                        break;

                        case "stats_Population":
                            buffer.SetPopulation(childItem.InnerText);
                            if (buffer.Complete())
                            {   return buffer;  }
                        break;

                        case "stats_Daily_Profit":
                            buffer.SetFunds(childItem.InnerText);
                            if (buffer.Complete())
                            {   return buffer;  }
                        break;

                        case "Date":
                            buffer.SetDate(childItem.InnerText);
                            if (buffer.Complete())
                            {   return buffer;  }
                        break;

                        case "Time":
                            buffer.SetTime(childItem.InnerText);
                            if (buffer.Complete())
                            {   return buffer;  }
                        break;

                        case "VersionNumber":
                            buffer.SetVersionNumber(childItem.InnerText);
                            if (buffer.Complete())
                            {   return buffer;  }
                        break;
                    }
                }

                // Reached when the element's children ran out; if still incomplete the next
                // GameData element, if any, starts over with a new entry.
                if (buffer.Complete())
                {   return buffer;  }
            }

            // No GameData element produced a complete entry, so the caller skips this folder.
            return null;
        }

        /// <summary>
        /// Recursive delete of the folder and everything under it; a missing path throws
        /// DirectoryNotFoundException.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            Directory.Delete(path, true);
        }

        /// <summary>
        /// Parses Resources/Database/JobDatabase into a new dictionary on each call, with no
        /// caching; returns null and logs an error when the asset is missing.
        /// </summary>
        public static Dictionary<int, Jobs.Data> PopulateJobData()
        {
            TextAsset textAsset = (TextAsset)Resources.Load("Database/JobDatabase", typeof(TextAsset));
            if (textAsset == null)
            {
                Debug.LogError("XML Database: <color=yellow><b>JobDatabase</b></color> - Not Found");
                return null;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(textAsset.text);
            // Every Job element at any depth becomes one entry; an empty file yields an empty
            // dictionary.
            XmlNodeList cols = doc.GetElementsByTagName("Job");
            Dictionary<int, Jobs.Data> Jobdatas = new Dictionary<int, Jobs.Data>();

            foreach (XmlNode col in cols)
            {
                XmlNodeList xmlItem = col.ChildNodes;
                // Each case hands a text value to SetData under a fixed index from 0 to 11; that
                // index order must match what Jobs.Data expects.
                Jobs.Data Jobdata = new Jobs.Data();

                foreach (XmlNode childItem in xmlItem)
                {
                    switch (childItem.Name)
                    {
                        case "Key":
                            Jobdata.SetData(0, childItem.InnerText);
                            break;
                        case "Title_Key":
                            Jobdata.SetData(1, childItem.InnerText);
                            break;
                        case "Reward_Funds":
                            Jobdata.SetData(2, childItem.InnerText);
                            break;
                        case "Reward_XP":
                            Jobdata.SetData(3, childItem.InnerText);
                            break;
                        case "Rank":
                            Jobdata.SetData(4, childItem.InnerText);
                            break;
                        case "Type":
                            Jobdata.SetData(5, childItem.InnerText);
                            break;
                        case "Method":
                            Jobdata.SetData(6, childItem.InnerText);
                            break;
                        case "Goal1":
                            Jobdata.SetData(7, childItem.InnerText);
                            break;
                        case "Goal2":
                            Jobdata.SetData(8, childItem.InnerText);
                            break;
                        case "Goal3":
                            Jobdata.SetData(9, childItem.InnerText);
                            break;
                        case "Required":
                            Jobdata.SetData(10, childItem.InnerText);
                            break;
                        case "Description_Key":
                            Jobdata.SetData(11, childItem.InnerText);
                            break;
                    }
                }
                // Key is read only after all children are applied, so the Key tag may come
                // anywhere inside Job; a repeated key throws ArgumentException.
                Jobdatas.Add(Jobdata.Key, Jobdata);
            }

            return Jobdatas;
        }

        /// <summary>
        /// One-shot load of Resources/Database/ItemDatabase: every Item element is parsed into
        /// Items.Data and routed into its category table by AddData.
        /// </summary>
        public static void PopulateItemData()
        {
            if (ItemsPopulated)
            {   return; }

            // Set before any loading, so a missing asset or a throw during parsing is not retried
            // and the tables stay as far as they got.
            ItemsPopulated = true;

            TextAsset textAsset = (TextAsset)Resources.Load("Database/ItemDatabase", typeof(TextAsset));
            if (textAsset == null)
            {
                Debug.LogError("XML Database: <color=yellow><b>ItemDatabase</b></color> - Not Found");
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(textAsset.text);
            XmlNodeList cols = doc.GetElementsByTagName("Item");
            foreach (XmlNode col in cols)
            {
                XmlNodeList xmlItem = col.ChildNodes;
                // Indexes 0 to 9 map tag names to fields inside Items.Data; ItemType and Key used
                // by AddData come from what SetData stores.
                Items.Data data = new Items.Data();
                foreach (XmlNode childItem in xmlItem)
                {
                    switch (childItem.Name)
                    {
                        case "Key":         data.SetData(0, childItem.InnerText);   break;
                        case "Name":        data.SetData(1, childItem.InnerText);   break;
                        case "Cost":        data.SetData(2, childItem.InnerText);   break;
                        case "Type":        data.SetData(3, childItem.InnerText);   break;
                        case "Subtype":     data.SetData(4, childItem.InnerText);   break;
                        case "InfluenceType":data.SetData(5, childItem.InnerText);  break;
                        case "Influence":   data.SetData(6, childItem.InnerText);   break;
                        case "Path":        data.SetData(7, childItem.InnerText);   break;
                        case "Removal":     data.SetData(8, childItem.InnerText);   break;
                        case "Rank":        data.SetData(9, childItem.InnerText);   break;
                    }
                }
                // Called once per Item after all its children are applied, so tag order inside an
                // Item does not matter.
                AddData(data);
            }
        }

        /// <summary>
        /// Stores an item in the table for its ItemType; a type not listed here is dropped
        /// silently, and a key already in that table throws ArgumentException.
        /// </summary>
        public static void AddData(Items.Data data)
        {
            switch (data.ItemType)
            {
                case ItemType.NATURE:           NatureItems.Add(data.Key, data);        break;
                case ItemType.TOWN_ITEM:        TownItems.Add(data.Key, data);          break;
                case ItemType.LIGHT:            LightItems.Add(data.Key, data);         break;
                case ItemType.TRAFFIC:          TrafficItems.Add(data.Key, data);       break;
                case ItemType.DOORS:            DoorItems.Add(data.Key, data);          break;
                case ItemType.WINDOWS:          WindowItems.Add(data.Key, data);        break;
                case ItemType.STAIRS:           StairItems.Add(data.Key, data);         break;
                case ItemType.WALL_LIGHT:       WallLightItems.Add(data.Key, data);     break;
                case ItemType.WALL_ITEM:        WallItems.Add(data.Key, data);          break;
                case ItemType.FLOORING:         FlooringMaterials.Add(data.Key, data);  break;
                case ItemType.WALLS:            WallMaterials.Add(data.Key, data);      break;
                case ItemType.ROOFING:          RoofingMaterials.Add(data.Key, data);   break;
                case ItemType.DORMERS:          DormerMaterials.Add(data.Key, data);    break;
            }
        }

        /// <summary>
        /// Returns a new array of one category's items, so callers may change the array without
        /// touching the table; a type not listed returns null.
        /// </summary>
        public static Items.Data[] GetData(ItemType type)
        {
            if (!ItemsPopulated)
            {   PopulateItemData(); }

            switch (type)
            {
                // Values comes out in the dictionary's own enumeration order, which is not
                // guaranteed to follow keys or file order.
                case ItemType.NATURE:           return NatureItems.Values.ToArray();
                case ItemType.TOWN_ITEM:        return TownItems.Values.ToArray();
                case ItemType.LIGHT:            return LightItems.Values.ToArray();
                case ItemType.TRAFFIC:          return TrafficItems.Values.ToArray();
                case ItemType.DOORS:            return DoorItems.Values.ToArray();
                case ItemType.WINDOWS:          return WindowItems.Values.ToArray();
                case ItemType.STAIRS:           return StairItems.Values.ToArray();
                case ItemType.WALL_LIGHT:       return WallLightItems.Values.ToArray();
                case ItemType.WALL_ITEM:        return WallItems.Values.ToArray();
                case ItemType.FLOORING:         return FlooringMaterials.Values.ToArray();
                case ItemType.WALLS:            return WallMaterials.Values.ToArray();
                case ItemType.ROOFING:          return RoofingMaterials.Values.ToArray();
                case ItemType.DORMERS:          return DormerMaterials.Values.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Looks an item up by key inside the table named by type; a missing key returns null since
        /// TryGetValue sets data to null on failure.
        /// </summary>
        public static Items.Data GetData(int key, ItemType type)
        {
            if (!ItemsPopulated)
            {   PopulateItemData(); }

            Items.Data data;
            
            switch (type)
            {
                case ItemType.NATURE:          NatureItems.TryGetValue(key, out data);          return data;
                case ItemType.TOWN_ITEM:       TownItems.TryGetValue(key, out data);            return data;
                case ItemType.LIGHT:           LightItems.TryGetValue(key, out data);           return data;
                case ItemType.TRAFFIC:         TrafficItems.TryGetValue(key, out data);         return data;
                case ItemType.DOORS:           DoorItems.TryGetValue(key, out data);            return data;
                case ItemType.WINDOWS:         WindowItems.TryGetValue(key, out data);          return data;
                case ItemType.STAIRS:          StairItems.TryGetValue(key, out data);           return data;
                case ItemType.WALL_LIGHT:      WallLightItems.TryGetValue(key, out data);       return data;
                case ItemType.WALL_ITEM:       WallItems.TryGetValue(key, out data);            return data;
                case ItemType.FLOORING:        FlooringMaterials.TryGetValue(key, out data);    return data;
                case ItemType.WALLS:           WallMaterials.TryGetValue(key, out data);        return data;
                case ItemType.ROOFING:         RoofingMaterials.TryGetValue(key, out data);     return data;
                case ItemType.DORMERS:         DormerMaterials.TryGetValue(key, out data);      return data;
            }

            return null;
        }

        /// <summary>
        /// Picks the table from the key's numeric band instead of a type: each band is 100000 wide
        /// from 200000 up. For example key 350000 fails the first two tests, passes key &lt; 400000
        /// and is looked up in LightItems. Keys below 200000, negatives included, go to
        /// NatureItems, and keys of 1400000 or more return null. An item whose key lies outside its
        /// category's band is only found through the typed overload.
        /// </summary>
        public static Items.Data GetData(int key)
        {
            if (!ItemsPopulated)
            {   PopulateItemData(); }

            Items.Data data;

            if      (key < 200000) { NatureItems.TryGetValue(key, out data); return data; }
            else if (key < 300000) { TownItems.TryGetValue(key, out data); return data; }
            else if (key < 400000) { LightItems.TryGetValue(key, out data); return data; }
            else if (key < 500000) { TrafficItems.TryGetValue(key, out data); return data; }
            else if (key < 600000) { DoorItems.TryGetValue(key, out data); return data; }
            else if (key < 700000) { WindowItems.TryGetValue(key, out data); return data; }
            else if (key < 800000) { StairItems.TryGetValue(key, out data); return data; }
            else if (key < 900000) { WallLightItems.TryGetValue(key, out data); return data; }
            else if (key < 1000000) { WallItems.TryGetValue(key, out data); return data; }
            else if (key < 1100000) { FlooringMaterials.TryGetValue(key, out data); return data; }
            else if (key < 1200000) { WallMaterials.TryGetValue(key, out data); return data; }
            else if (key < 1300000) { RoofingMaterials.TryGetValue(key, out data); return data; }
            else if (key < 1400000) { DormerMaterials.TryGetValue(key, out data); return data; }
            
            return null;
        }

        /// <summary>
        /// Returns one item of the given category chosen uniformly at random, or null when that
        /// table is empty or the type is not listed.
        /// </summary>
        public static Items.Data GetRandom(ItemType type)
        {
            if (!ItemsPopulated)
            {   PopulateItemData(); }            

            // Stays empty for unlisted types, which then takes the null path below.
            List<Items.Data> list = new List<Items.Data>();
            switch (type)
            {
                case ItemType.NATURE:           list = NatureItems.Values.ToList();         break;
                case ItemType.TOWN_ITEM:        list = TownItems.Values.ToList();           break;
                case ItemType.LIGHT:            list = LightItems.Values.ToList();          break;
                case ItemType.TRAFFIC:          list = TrafficItems.Values.ToList();        break;
                case ItemType.DOORS:            list = DoorItems.Values.ToList();           break;
                case ItemType.WINDOWS:          list = WindowItems.Values.ToList();         break;
                case ItemType.STAIRS:           list = StairItems.Values.ToList();          break;
                case ItemType.WALL_LIGHT:       list = WallLightItems.Values.ToList();      break;
                case ItemType.WALL_ITEM:        list = WallItems.Values.ToList();           break;
                case ItemType.FLOORING:         list = FlooringMaterials.Values.ToList();   break;
                case ItemType.WALLS:            list = WallMaterials.Values.ToList();       break;
                case ItemType.ROOFING:          list = RoofingMaterials.Values.ToList();    break;
                case ItemType.DORMERS:          list = DormerMaterials.Values.ToList();     break;
            }

            if (list.Count > 0)
            {   return list[UnityEngine.Random.Range(0, list.Count)];    }

            return null;
        }

        //BLUEPRINTS
        public static bool HasBlueprintData()
        {
            // Creates GameData and Blueprints if missing and reports whether Blueprints holds at
            // least one subfolder; Workshop is not counted.
            string path = System.IO.Directory.GetCurrentDirectory() + "/" + GameDataDirectory;
            if (!System.IO.Directory.Exists(path))
            {   System.IO.Directory.CreateDirectory(path);   }

            path = System.IO.Directory.GetCurrentDirectory() + "/" + GameDataDirectory + "/" + BlueprintsDirectory;
            if (!System.IO.Directory.Exists(path))
            {   System.IO.Directory.CreateDirectory(path); }

            string[] directories = System.IO.Directory.GetDirectories(path);
            // A subfolder counts even if it holds no Blueprint.xml.
            return directories.Length > 0;
        }

        /// <summary>
        /// Lists blueprints from every subfolder of Blueprints and then of Workshop, creating those
        /// folders when absent; Blueprints entries always come first in the array.
        /// </summary>
        public static Blueprint.Data[] GetBlueprintData()
        {
            List<Blueprint.Data> datas = new List<Blueprint.Data>();

            //check to make sure the game-data folder exists, if not create it
            string path = System.IO.Directory.GetCurrentDirectory() + "/" + GameDataDirectory;
            CheckFolders(path);
            path += "/" + BlueprintsDirectory;
            CheckFolders(path);

            //get directories within the directory
            string[] directories = System.IO.Directory.GetDirectories(path);

            foreach (string directory in directories)
            {
                // Each subfolder must hold a Blueprint.xml, since the reader below opens it
                // without checking and FileNotFoundException would leave this scan.
                Blueprint.Data d = GetBlueprintData(directory);
                if (d != null) datas.Add(d);
            }

            //check to make sure the game-data folder exists, if not create it
            path = System.IO.Directory.GetCurrentDirectory() + "/" + GameDataDirectory + "/" + WorkshopDirectory;            
            // Workshop sits directly under GameData, beside Blueprints.
            CheckFolders(path);

            //get directories within the directory
            directories = System.IO.Directory.GetDirectories(path);

            foreach (string directory in directories)
            {
                Blueprint.Data d = GetBlueprintData(directory);
                if (d != null) datas.Add(d);
            }

            return datas.ToArray();
        }

        /// <summary>
        /// Builds a blueprint entry from path/Blueprint.xml, pointing at Preview.jpg in the same
        /// folder, and returns it as soon as the needed header fields are set; returns null if no
        /// Blueprint element completes.
        /// </summary>
        private static Blueprint.Data GetBlueprintData(string path)
        {
            StreamReader reader = new StreamReader(path + "/Blueprint.xml");
            XmlDocument doc = new XmlDocument();
            // With no resolver, XmlDocument does not fetch external resources referenced by the
            // file.
            doc.XmlResolver = null;
            doc.LoadXml(reader.ReadToEnd());
            reader.Close();

            XmlNodeList cols = doc.GetElementsByTagName("Blueprint");
            foreach (XmlNode col in cols)
            {
                XmlNodeList xmlItem = col.ChildNodes;
                Blueprint.Data buffer = new Blueprint.Data();
                // Both paths are set before parsing so an entry returned early already knows where
                // its data file and preview image are.
                buffer.SetPath_Data(path + "/Blueprint.xml");
                buffer.SetPath_Image(path + "/Preview.jpg");
                foreach (XmlNode childItem in xmlItem)
                {
                    // Direct children only, any order; unknown tags are ignored and the first
                    // element to complete wins.
                    switch (childItem.Name)
                    {
                        case "Name":
                            buffer.SetName(childItem.InnerText);
                            if (buffer.Complete()) return buffer;
                            break;
                        case "Value":
                            buffer.SetValue(childItem.InnerText);
                            if (buffer.Complete()) return buffer;
                            break;
                        case "StructureType":
                            buffer.SetStructureType(childItem.InnerText);
                            if (buffer.Complete()) return buffer;
                            break;
                        case "UnitRotation":
                            buffer.SetUnitRotation(childItem.InnerText);
                            if (buffer.Complete()) return buffer;
                            break;
                        case "Width":
                            buffer.SetWidth(childItem.InnerText);
                            if (buffer.Complete()) return buffer;
                            break;
                        case "Length":
                            buffer.SetLength(childItem.InnerText);
                            if (buffer.Complete()) return buffer;
                            break;
                        case "Stories":
                            buffer.SetStories(childItem.InnerText);
                            if (buffer.Complete()) return buffer;
                            break;
                    }
                }
                if (buffer.Complete()) return buffer;                
            }

            return null;
        }

        //ACTORS

        public static void PopulatePersonalityData()
        {
            // Rebuilds Personalities from Resources/Database/PersonalityDatabase, one entry per
            // Personality element with each MIN and MAX tag parsed as a float into its matching
            // field; GetPersonality calls it when the list is empty.
            TextAsset textAsset = (TextAsset)Resources.Load("Database/PersonalityDatabase", typeof(TextAsset));
            if (textAsset == null)
            {
                Debug.LogError("XML Database: <color=yellow><b>PersonalityDatabase</b></color> - Not Found");
                return;
            }

            // Cleared only after the asset is found, so a missing asset keeps whatever list was
            // there before.
            Personalities.Clear();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(textAsset.text);
            XmlNodeList cols = doc.GetElementsByTagName("Personality");
            foreach (XmlNode col in cols)
            {
                XmlNodeList xmlItem = col.ChildNodes;
                Pedestrian.Personality.Data Personalitydata = new Pedestrian.Personality.Data();
                foreach (XmlNode childItem in xmlItem)
                {
                    switch (childItem.Name)
                    {
                        // Accepted so it is not logged as unknown, but its value is not stored.
                        case "PersonalityType":
                            break;

                        case "MovementSpeed_MIN":
                            // float.Parse uses the current culture, so the decimal separator in
                            // the file must match it; a malformed value throws FormatException,
                            // leaving the list holding only the entries before it.
                            Personalitydata.MovementSpeed_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "MovementSpeed_MAX":
                            Personalitydata.MovementSpeed_Maximum = float.Parse(childItem.InnerText);
                            break;

                        case "ReturnTime_MIN":
                            Personalitydata.ReturnTime_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "ReturnTime_MAX":
                            Personalitydata.ReturnTime_Maximum = float.Parse(childItem.InnerText);
                            break;

                        case "WakeTime_MIN":
                            // WakeTime tags in the file are stored in the ExitTime fields.
                            Personalitydata.ExitTime_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "WakeTime_MAX":
                            Personalitydata.ExitTime_Maximum = float.Parse(childItem.InnerText);
                            break;

                        case "Wander_MIN":
                            Personalitydata.Wander_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "Wander_MAX":
                            Personalitydata.Wander_Maximum = float.Parse(childItem.InnerText);
                            break;

                        case "Home_MIN":
                            Personalitydata.Home_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "Home_MAX":
                            Personalitydata.Home_Maximum = float.Parse(childItem.InnerText);
                            break;

                        case "GroceryStore_MIN":
                            Personalitydata.GroceryStore_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "GroceryStore_MAX":
                            Personalitydata.GroceryStore_Maximum = float.Parse(childItem.InnerText);
                            break;

                        case "DepartmentStore_MIN":
                            Personalitydata.DepartmentStore_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "DepartmentStore_MAX":
                            Personalitydata.DepartmentStore_Maximum = float.Parse(childItem.InnerText);
                            break;

                        case "PoliceDepartment_MIN":
                            // PoliceDepartment tags in the file are stored in the PoliceStation
                            // fields.
                            Personalitydata.PoliceStation_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "PoliceDepartment_MAX":
                            Personalitydata.PoliceStation_Maximum = float.Parse(childItem.InnerText);
                            break;

                        case "FireStation_MIN":
                            Personalitydata.FireStation_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "FireStation_MAX":
                            Personalitydata.FireStation_Maximum = float.Parse(childItem.InnerText);
                            break;

                        case "Hospital_MIN":
                            Personalitydata.Hospital_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "Hospital_MAX":
                            Personalitydata.Hospital_Maximum = float.Parse(childItem.InnerText);
                            break;

                        case "RecyclingPlant_MIN":
                            Personalitydata.RecyclingPlant_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "RecyclingPlant_MAX":
                            Personalitydata.RecyclingPlant_Maximum = float.Parse(childItem.InnerText);
                            break;

                        case "Restaurant_MIN":
                            Personalitydata.Restaurant_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "Restaurant_MAX":
                            Personalitydata.Restaurant_Maximum = float.Parse(childItem.InnerText);
                            break;

                        case "Entertainment_MIN":
                            Personalitydata.Entertainment_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "Entertainment_MAX":
                            Personalitydata.Entertainment_Maximum = float.Parse(childItem.InnerText);
                            break;

                        case "Salon_MIN":
                            Personalitydata.Salon_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "Salon_MAX":
                            Personalitydata.Salon_Maximum = float.Parse(childItem.InnerText);
                            break;

                        case "School_MIN":
                            Personalitydata.School_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "School_MAX":
                            Personalitydata.School_Maximum = float.Parse(childItem.InnerText);
                            break;

                        case "Nature_MIN":
                            Personalitydata.Nature_Minimum = float.Parse(childItem.InnerText);
                            break;

                        case "Nature_MAX":
                            Personalitydata.Nature_Maximum = float.Parse(childItem.InnerText);
                            break;

                        default:
                            // Any other child, including XML comment nodes, is logged by name and
                            // skipped, and the entry is still added.
                            Debug.Log("No Database Value - " + childItem.Name);
                            break;
                    }
                }

                // Fields with no tag keep the default values of a new Personality.Data.
                Personalities.Add(Personalitydata);
            }
        }

        //Random Rollers
        public static Pedestrian.Personality.Data   GetPersonality()    { if (Personalities.Count <= 0) { PopulatePersonalityData(); } return Personalities[UnityEngine.Random.Range(0, Personalities.Count)];    }

        //LocalizedText
        public static string GetText(int key)
        {
            // Lazy load; if the asset is missing the table stays empty and every call tries to
            // load it again.
            if (LocalizedText.Count <= 0)
            {   LocalizeText(); }

            string text;
            if (!LocalizedText.TryGetValue(key, out text))
            {   text = "ERROR"; }

            return text;
        }

        /// <summary>
        /// Uses the language in GameSettings, so Initialize must have run or GameSettings is null.
        /// </summary>
        public static void LocalizeText()
        {
            LocalizeText(GameSettings.Language);
        }

        /// <summary>
        /// Rebuilds LocalizedText for one language, falling back to the English text for any entry
        /// whose chosen language value is missing or empty.
        /// </summary>
        public static void LocalizeText(Language language)
        {
            // Cleared before the asset check, so a missing asset leaves the table empty rather
            // than in the old language.
            LocalizedText.Clear();

            TextAsset textAsset = (TextAsset)Resources.Load("Database/Localization", typeof(TextAsset));
            if (textAsset == null)
            {
                Debug.LogError("XML Database: <color=yellow><b>Localization</b></color> - Not Found");
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(textAsset.text);
            XmlNodeList cols = doc.GetElementsByTagName("Text");
            foreach (XmlNode col in cols)
            {
                XmlNodeList xmlItem = col.ChildNodes;

                // -1 marks a Text with no Key tag; such entries are skipped by the key > 0 check
                // below.
                int key = -1;
                string data = string.Empty;
                string data_EN = string.Empty;

                foreach (XmlNode childItem in xmlItem)
                {
                    switch (childItem.Name)
                    {
                        case "Key":
                            {
                                // int.Parse throws FormatException on non-numeric text, which
                                // stops the whole rebuild.
                                key = int.Parse(childItem.InnerText);
                                break;
                            }
                        case "EN":
                            {
                                if (language == Language.ENGLISH)
                                {   data = childItem.InnerText; }

                                // English is kept apart from data on every entry, so tag order
                                // does not matter and the fallback exists whichever language is
                                // chosen.
                                data_EN = childItem.InnerText;
                                break;
                            }
                        case "DE":
                            {
                                if (language == Language.GERMAN)
                                {   data = childItem.InnerText; }
                                break;
                            }
                        case "FR":
                            {
                                if (language == Language.FRENCH)
                                {   data = childItem.InnerText; }
                                break;
                            }
                        case "RU":
                            {
                                if (language == Language.RUSSIAN)
                                { data = childItem.InnerText; }
                                break;
                            }
                        case "ES":
                            {
                                if (language == Language.SPANISH)
                                {   data = childItem.InnerText; }
                                break;
                            }
                        case "JA":
                            {
                                if (language == Language.JAPANESE)
                                {   data = childItem.InnerText; }
                                break;
                            }
                        case "zh_CN":
                            {
                                if (language == Language.CHINESE_SIMPLIFIED)
                                {   data = childItem.InnerText; }
                                break;
                            }
                        default:
                            {
                                // Tags for other languages land here and are only logged.
                                Debug.Log("Localization: No Database Value - <color=yellow>" + childItem.Name + "</color>");
                                break;
                            }
                    }
                }
                // Only positive keys are stored, so 0 is never a valid text key. Example: Key 12
                // with EN Hello and an empty DE under GERMAN leaves data empty and stores Hello; a
                // repeated key throws ArgumentException from Add.
                if (key > 0)
                {
                    if (!string.IsNullOrEmpty(data))
                    {   LocalizedText.Add(key, data); }
                    else
                    {   LocalizedText.Add(key, data_EN); }
                }
            }
        }

        //Paths
        public static string GetPath_ActiveDirectory()
        {
            // The same path that ResetGameData empties and that NewGame and Save write into.
            return System.IO.Directory.GetCurrentDirectory() + "/" + GameDataDirectory + "/" + ActiveDirectory;
        }
        
                
        
        
        /// <summary>
        /// Creates the folder and any missing parents when absent; returns true when it created one
        /// or when the path is null or empty, false when the folder already existed.
        /// </summary>
        public static bool CheckFolders(string path)
        {
            // An empty path means no folder to create, e.g. when GetDirectoryName has no directory
            // part.
            if (path == null || path.Length <= 0) return true;
            if (!System.IO.Directory.Exists(path))
            {
                System.Console.WriteLine("[Loading] Creating Directory: " + path);
                System.IO.Directory.CreateDirectory(path);
                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Thin wrappers over System.IO for callers outside this class.
        /// </summary>
        public static bool DirectoryExists(string path)             {   return System.IO.Directory.Exists(path);   }
        public static bool FileExists(string path)                  {   return System.IO.File.Exists(path);     }

        /// <summary>
        /// Receives the relative path of each file as it is packed or unpacked.
        /// </summary>
        private delegate void ProgressDelegate(string sMessage);

        /// <summary>
        /// Packs every file under sInDir, at any depth, into one gzip file, one record per file in
        /// the form written by CompressFile and stored under its path relative to sInDir.
        /// </summary>
        private static void CompressDirectory(string sInDir, string sOutFile)
        {
            string[] sFiles = Directory.GetFiles(sInDir, "*.*", SearchOption.AllDirectories);
            // Length to strip from each full path, including one separator. Example: sInDir "Save"
            // has length 4 and no trailing separator, so 5 is used and a file at Save, separator,
            // GameData.xml is stored as GameData.xml; with a trailing separator the length itself
            // is used.
            int iDirLen = sInDir[sInDir.Length - 1] == Path.DirectorySeparatorChar ? sInDir.Length : sInDir.Length + 1;

            // Creating the output file truncates an existing one; both streams are disposed in
            // reverse order when the loop ends.
            using (FileStream outFile = new FileStream(sOutFile, FileMode.Create, FileAccess.Write, FileShare.None))
            using (Unity.IO.Compression.GZipStream str = new Unity.IO.Compression.GZipStream(outFile, Unity.IO.Compression.CompressionMode.Compress))
                foreach (string sFilePath in sFiles)
                {
                    string sRelativePath = sFilePath.Substring(iDirLen);
                    CompressFile(sInDir, sRelativePath, str);
                }
        }
        /// <summary>
        /// Same packing as the overload above, but calls progress with each relative path before
        /// its record is written.
        /// </summary>
        private static void CompressDirectory(string sInDir, string sOutFile, ProgressDelegate progress)
        {
            string[] sFiles = Directory.GetFiles(sInDir, "*.*", SearchOption.AllDirectories);
            int iDirLen = sInDir[sInDir.Length - 1] == Path.DirectorySeparatorChar ? sInDir.Length : sInDir.Length + 1;

            using (FileStream outFile = new FileStream(sOutFile, FileMode.Create, FileAccess.Write, FileShare.None))
            using (Unity.IO.Compression.GZipStream str = new Unity.IO.Compression.GZipStream(outFile, Unity.IO.Compression.CompressionMode.Compress))
                foreach (string sFilePath in sFiles)
                {
                    string sRelativePath = sFilePath.Substring(iDirLen);
                    // A null progress callback is allowed and simply skipped.
                    if (progress != null)
                        progress(sRelativePath);
                    CompressFile(sInDir, sRelativePath, str);
                }
        }

        /// <summary>
        /// Compresses a file.
        /// </summary>
        /// <param name="sRelativePath">Relative path.</param>
        private static void CompressFile(string sDir, string sRelativePath, Unity.IO.Compression.GZipStream zipStream)
        {
            //Compress file name

            char[] chars = sRelativePath.ToCharArray();

            // Record layout: an int32 character count, then each char as two bytes, then an int32
            // byte length, then the raw file bytes. Example: name a.xml gives 4 + 10 header bytes
            // before the content. BitConverter uses the machine's byte order, so DecompressFile
            // must read with the same order.
            zipStream.Write(BitConverter.GetBytes(chars.Length), 0, sizeof(int));

            foreach (char c in chars)
                zipStream.Write(BitConverter.GetBytes(c), 0, sizeof(char));

            //Compress file content

            byte[] bytes = File.ReadAllBytes(Path.Combine(sDir, sRelativePath));

            zipStream.Write(BitConverter.GetBytes(bytes.Length), 0, sizeof(int));
            zipStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Decompress to a directory.
        /// </summary>
        private static void DecompressToDirectory(string sCompressedFile, string sDir, ProgressDelegate progress)
        {
            // Reads records one after another until DecompressFile reports the end; the true
            // argument leaves inFile open when the gzip stream closes, and inFile's own using then
            // closes it.
            using (FileStream inFile = new FileStream(sCompressedFile, FileMode.Open, FileAccess.Read, FileShare.None))
            using (Unity.IO.Compression.GZipStream zipStream = new Unity.IO.Compression.GZipStream(inFile, Unity.IO.Compression.CompressionMode.Decompress, true))
                while (DecompressFile(sDir, zipStream, progress)) ;
        }
        /// <summary>
        /// Decompress a file.
        /// </summary>
        private static bool DecompressFile(string sDir, Unity.IO.Compression.GZipStream zipStream, ProgressDelegate progress)
        {
            //Decompress file name
            byte[] bytes = new byte[sizeof(int)];
            // A short read of the count prefix marks the end of the stream; with no more bytes
            // Read returns 0 and unpacking stops.
            int Readed = zipStream.Read(bytes, 0, sizeof(int));
            if (Readed < sizeof(int))
                return false;

            int iNameLen = BitConverter.ToInt32(bytes, 0);
            bytes = new byte[sizeof(char)];
            StringBuilder sFileName = new StringBuilder();
            // Each character takes two bytes, mirroring how CompressFile wrote the name.
            for (int i = 0; i < iNameLen; i++)
            {
                zipStream.Read(bytes, 0, sizeof(char));
                char c = BitConverter.ToChar(bytes, 0);
                sFileName.Append(c);
            }
            string sFileNameStr = sFileName.ToString();

            // Progress is reported with the relative name before the file is written.
            if (progress != null)
                progress(sFileNameStr);
            //Decompress file content
            bytes = new byte[sizeof(int)];

            zipStream.Read(bytes, 0, sizeof(int));
            int iFileLen = BitConverter.ToInt32(bytes, 0);

            // The buffer matches the length prefix written in CompressFile, so a zero-length file
            // writes an empty file.
            bytes = new byte[iFileLen];
            zipStream.Read(bytes, 0, bytes.Length);

            string sFilePath = Path.Combine(sDir, sFileNameStr);
            // Relative names may contain folders, so the parent folder is created as needed before
            // writing.
            string sFileDir = Path.GetDirectoryName(sFilePath);

            if (!Directory.Exists(sFileDir))
                Directory.CreateDirectory(sFileDir);

            // FileMode.Create replaces any existing file at the target path.
            using (FileStream outFile = new FileStream(sFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                outFile.Write(bytes, 0, iFileLen);

            // True asks the caller's loop to try the next record.
            return true;
        }        
    }
}
