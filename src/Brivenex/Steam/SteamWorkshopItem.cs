using System.IO;
using Steamworks;
using Brivenex.Data;

namespace Brivenex.Steam
{
    /// <summary>
    /// One workshop item from a query. Folder is where Steam installed its content, or null when
    /// it is not installed.
    /// </summary>
    public class SteamWorkshopItem
    {
        public PublishedFileId_t Id { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public string[] Tags { get; private set; }
        public string Folder { get; private set; }

        public SteamWorkshopItem(SteamUGCDetails_t details)
        {
            Id = details.m_nPublishedFileId;
            Title = details.m_rgchTitle;
            Description = details.m_rgchDescription;
            Tags = string.IsNullOrEmpty(details.m_rgchTags) ? new string[0] : details.m_rgchTags.Split(',');

            ulong size;
            string folder;
            uint timeStamp;
            Folder = SteamUGC.GetItemInstallInfo(Id, out size, out folder, 1024, out timeStamp) ? folder : null;
        }

        /// <summary>
        /// Copies the installed content to GameData/Workshop/[id], where the blueprint menu lists
        /// downloaded blueprints.
        /// </summary>
        public void Install()
        {
            if (Folder != null)
            {
                Copy(Folder, Path.Combine(Directory.GetCurrentDirectory(), DataManager.GameDataDirectory, DataManager.WorkshopDirectory, Id.m_PublishedFileId.ToString()));
            }
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
            foreach (string directory in Directory.GetDirectories(from))
            {
                Copy(directory, Path.Combine(to, Path.GetFileName(directory)));
            }
        }
    }
}
