// Stand-in for Steamworks.NET's SteamUGC, a platform service (not rebuilt): workshop items live in SteamWorkshop/<id>/ under the working folder; no network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Steamworks
{
    public static class SteamUGC
    {
        const string Root = "SteamWorkshop";
        const int PageSize = 50;

        sealed class Item
        {
            public string Title { get; set; } = "";
            public string Description { get; set; } = "";
            public string Tags { get; set; } = "";
            public string Preview { get; set; }
            public ulong Owner { get; set; }
            public uint ConsumerApp { get; set; }
            public uint Created { get; set; }
            public uint Updated { get; set; }
            public ERemoteStoragePublishedFileVisibility Visibility { get; set; } = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
        }

        sealed class Update
        {
            public ulong Id;
            public string Title, Description, Content, Preview;
            public IList<string> Tags;
            public ERemoteStoragePublishedFileVisibility? Visibility;
        }

        sealed class Query
        {
            public Func<Item, bool> Match;
            public uint Page;
            public List<ulong> Results;
        }

        static readonly Dictionary<ulong, Update> updates = new Dictionary<ulong, Update>();
        static readonly Dictionary<ulong, Query> queries = new Dictionary<ulong, Query>();
        static ulong lastHandle;

        static uint Now => (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static string Folder(ulong id) => Path.Combine(Root, id.ToString());

        static string Meta(ulong id) => Path.Combine(Folder(id), "item.json");

        static string Content(ulong id) => Path.GetFullPath(Path.Combine(Folder(id), "content"));

        static Item Load(ulong id) => File.Exists(Meta(id)) ? JsonSerializer.Deserialize<Item>(File.ReadAllText(Meta(id))) : null;

        static void Save(ulong id, Item item)
        {
            Directory.CreateDirectory(Folder(id));
            File.WriteAllText(Meta(id), JsonSerializer.Serialize(item));
        }

        static IEnumerable<ulong> Ids()
        {
            if (!Directory.Exists(Root))
            {
                return Enumerable.Empty<ulong>();
            }
            return Directory.GetDirectories(Root).Select(d => ulong.TryParse(Path.GetFileName(d), out ulong id) ? id : 0UL).Where(id => id != 0 && File.Exists(Meta(id))).OrderBy(id => id).ToList();
        }

        static ulong Size(string dir) => Directory.Exists(dir) ? (ulong)Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) : 0UL;

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
            {
                File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
            }
            foreach (string d in Directory.GetDirectories(from))
            {
                Copy(d, Path.Combine(to, Path.GetFileName(d)));
            }
        }

        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
        {
            if (!SteamAPI.Ready)
            {
                return SteamAPICall_t.Invalid;
            }
            ulong id = Ids().DefaultIfEmpty(0UL).Max() + 1;
            // eFileType is ignored here; Steam stores the item with that file type.
            Save(id, new Item { Owner = SteamUser.GetSteamID().m_SteamID, ConsumerApp = nConsumerAppId.m_AppId, Created = Now, Updated = Now });
            return SteamAPI.Post(new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new PublishedFileId_t(id) });
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
        {
            if (!SteamAPI.Ready)
            {
                return UGCUpdateHandle_t.Invalid;
            }
            updates[++lastHandle] = new Update { Id = nPublishedFileID.m_PublishedFileId };
            return new UGCUpdateHandle_t(lastHandle);
        }

        static bool Edit(UGCUpdateHandle_t handle, Action<Update> edit)
        {
            if (!updates.TryGetValue(handle.m_UGCUpdateHandle, out Update u))
            {
                return false;
            }
            edit(u);
            return true;
        }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) => Edit(handle, u => u.Title = pchTitle);

        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) => Edit(handle, u => u.Description = pchDescription);

        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) => Edit(handle, u => u.Content = pszContentFolder);

        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) => Edit(handle, u => u.Preview = pszPreviewFile);

        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) => Edit(updateHandle, u => u.Tags = pTags);

        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility) => Edit(handle, u => u.Visibility = eVisibility);

        // Copies the content folder and preview file into the item's folder and writes its details.
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
        {
            if (!updates.Remove(handle.m_UGCUpdateHandle, out Update u))
            {
                return SteamAPICall_t.Invalid;
            }
            Item item = Load(u.Id);
            EResult result = item == null ? EResult.k_EResultFileNotFound
                : (u.Content != null && !Directory.Exists(u.Content)) || (u.Preview != null && !File.Exists(u.Preview)) ? EResult.k_EResultInvalidParam
                : EResult.k_EResultOK;
            if (result == EResult.k_EResultOK)
            {
                item.Title = u.Title ?? item.Title;
                item.Description = u.Description ?? item.Description;
                item.Tags = u.Tags != null ? string.Join(",", u.Tags) : item.Tags;
                item.Visibility = u.Visibility ?? item.Visibility;
                item.Updated = Now;
                // Content is copied before this returns here; Steam uploads it in the background,
                // with progress from GetItemUpdateProgress.
                if (u.Content != null)
                {
                    if (Directory.Exists(Content(u.Id)))
                    {
                        Directory.Delete(Content(u.Id), true);
                    }
                    Copy(u.Content, Content(u.Id));
                }
                if (u.Preview != null)
                {
                    item.Preview = "preview" + Path.GetExtension(u.Preview);
                    File.Copy(u.Preview, Path.Combine(Folder(u.Id), item.Preview), true);
                }
                Save(u.Id, item);
            }
            return SteamAPI.Post(new SubmitItemUpdateResult_t { m_eResult = result, m_nPublishedFileId = new PublishedFileId_t(u.Id) });
        }

        // Every item is public to all but private ones, which only their owner sees.
        public static UGCQueryHandle_t CreateQueryAllUGCRequest(EUGCQuery eQueryType, EUGCMatchingUGCType eMatchingeMatchingUGCTypeFileType, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
        {
            // Query type, file type and app ids are ignored, so the order is always newest first;
            // Steam sorts by eQueryType.
            ulong me = SteamUser.GetSteamID().m_SteamID;
            return NewQuery(i => i.Owner == me || i.Visibility == ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic, unPage);
        }

        // Published lists the account's own items; every local item counts as subscribed.
        public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t unAccountID, EUserUGCList eListType, EUGCMatchingUGCType eMatchingUGCType, EUserUGCListSortOrder eSortOrder, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
        {
            // Sort order and file type are ignored here; Steam applies both.
            return NewQuery(i => eListType == EUserUGCList.k_EUserUGCList_Subscribed || (uint)i.Owner == unAccountID.m_AccountID, unPage);
        }

        static UGCQueryHandle_t NewQuery(Func<Item, bool> match, uint page)
        {
            if (!SteamAPI.Ready)
            {
                return UGCQueryHandle_t.Invalid;
            }
            queries[++lastHandle] = new Query { Match = match, Page = Math.Max(1u, page) };
            return new UGCQueryHandle_t(lastHandle);
        }

        // Newest first, 50 a page.
        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle)
        {
            if (!queries.TryGetValue(handle.m_UGCQueryHandle, out Query q))
            {
                return SteamAPICall_t.Invalid;
            }
            List<ulong> all = Ids().Where(id => q.Match(Load(id))).OrderByDescending(id => id).ToList();
            q.Results = all.Skip((int)(q.Page - 1) * PageSize).Take(PageSize).ToList();
            return SteamAPI.Post(new SteamUGCQueryCompleted_t { m_handle = handle, m_eResult = EResult.k_EResultOK, m_unNumResultsReturned = (uint)q.Results.Count, m_unTotalMatchingResults = (uint)all.Count });
        }

        static ulong Result(UGCQueryHandle_t handle, uint index)
        {
            return queries.TryGetValue(handle.m_UGCQueryHandle, out Query q) && q.Results != null && index < q.Results.Count ? q.Results[(int)index] : 0UL;
        }

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            ulong id = Result(handle, index);
            Item item = id != 0 ? Load(id) : null;
            pDetails = item == null ? default : new SteamUGCDetails_t
            {
                m_nPublishedFileId = new PublishedFileId_t(id),
                m_eResult = EResult.k_EResultOK,
                m_nConsumerAppID = new AppId_t(item.ConsumerApp),
                m_rgchTitle = item.Title,
                m_rgchDescription = item.Description,
                m_ulSteamIDOwner = item.Owner,
                m_rtimeCreated = item.Created,
                m_rtimeUpdated = item.Updated,
                m_eVisibility = item.Visibility,
                m_rgchTags = item.Tags,
                m_nFileSize = (int)Size(Content(id))
            };
            return item != null;
        }

        // A file:// address of the stored preview.
        public static bool GetQueryUGCPreviewURL(UGCQueryHandle_t handle, uint index, out string pchURL, uint cchURLSize)
        {
            ulong id = Result(handle, index);
            string preview = id != 0 ? Load(id)?.Preview : null;
            // cchURLSize is ignored here, so the address is never cut; Steam fits it into that
            // many characters.
            pchURL = preview != null ? new Uri(Path.GetFullPath(Path.Combine(Folder(id), preview))).AbsoluteUri : "";
            return preview != null;
        }

        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle)
        {
            return queries.Remove(handle.m_UGCQueryHandle);
        }

        public static uint GetNumSubscribedItems()
        {
            return SteamAPI.Ready ? (uint)Ids().Count() : 0u;
        }

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
        {
            if (!SteamAPI.Ready)
            {
                return 0u;
            }
            ulong[] ids = Ids().Take((int)Math.Min(cMaxEntries, (uint)pvecPublishedFileID.Length)).ToArray();
            for (int i = 0; i < ids.Length; i++)
            {
                pvecPublishedFileID[i] = new PublishedFileId_t(ids[i]);
            }
            return (uint)ids.Length;
        }

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            ulong id = nPublishedFileID.m_PublishedFileId;
            Item item = Load(id);
            bool installed = item != null && Directory.Exists(Content(id));
            punSizeOnDisk = installed ? Size(Content(id)) : 0UL;
            // cchFolderSize is ignored here; Steam fits the path into that many characters.
            pchFolder = installed ? Content(id) : null;
            punTimeStamp = installed ? item.Updated : 0u;
            return installed;
        }
    }
}
