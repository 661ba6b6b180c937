using System;
using System.IO;
using System.Xml.Serialization;

namespace TerrainEngine
{
    /// <summary>
    /// Reads and writes objects as XML files with XmlSerializer. Save uses the object's runtime
    /// type and creates the folder if needed; Get returns null when the file is missing or
    /// unreadable.
    /// </summary>
    public static class XmlMgr
    {
        public static void SaveXMLFile(string Path, object Obj)
        {
            string Folder = System.IO.Path.GetDirectoryName(Path);
            if (!string.IsNullOrEmpty(Folder))
                Directory.CreateDirectory(Folder);
            using (FileStream Stream = File.Create(Path))
            {
                new XmlSerializer(Obj.GetType()).Serialize(Stream, Obj);
            }
        }

        public static T GetXMLFile<T>(string Path) where T : class
        {
            if (!File.Exists(Path))
                return null;
            try
            {
                using (FileStream Stream = File.OpenRead(Path))
                {
                    return new XmlSerializer(typeof(T)).Deserialize(Stream) as T;
                }
            }
            catch (Exception e)
            {
                GeneralLog.LogError("XmlMgr: cannot read " + Path + " : " + e.Message);
                return null;
            }
        }
    }
}
