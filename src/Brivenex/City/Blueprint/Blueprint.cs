using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Brivenex.City.Design;
using Steamworks;
using UnityEngine;

namespace Brivenex.City.Blueprint
{
	/// <summary>
	/// A building design: its storeys (Level, ground first) plus the facts the blueprint browser
	/// lists. Saved as GameData/Blueprints/&lt;name&gt;/Blueprint.xml with Preview.jpg beside it,
	/// the layout DataManager.GetBlueprintData reads back (Name, Value, StructureType,
	/// UnitRotation, Width, Length, Stories under a Blueprint root).
	/// </summary>
	[Serializable]
	[XmlRoot("Blueprint")]
	public class Blueprint
	{
		[SerializeField] public string Name = string.Empty;
		[SerializeField] public int Value;
		[SerializeField] public Brivenex.City.Structure.StructureType StructureType;
		[SerializeField] public int UnitRotation;
		[SerializeField] public int Width;
		[SerializeField] public int Length;
		[SerializeField] public int Stories;

		[SerializeField, XmlArray("Levels"), XmlArrayItem("Level")]
		public List<Level> Levels = new List<Level>();

		private static XmlSerializer m_Serializer;
		private static CallResult<CreateItemResult_t> m_CreateItem;
		private static CallResult<SubmitItemUpdateResult_t> m_SubmitItem;

		/// <summary>
		/// A new, empty blueprint for a plot of width × length cells.
		/// </summary>
		public void Initialize(int unitRotation, int areaWidth, int areaLength)
		{
			UnitRotation = unitRotation;
			Width = areaWidth;
			Length = areaLength;
			Levels.Clear();
		}

		/// <summary>
		/// A loaded blueprint: each storey rebuilds its scene objects, ground first, so a storey
		/// finds the one below it already in place.
		/// </summary>
		public void Initialize()
		{
			for (int i = 0; i < Levels.Count; i++)
			{
				Levels[i].Initialize();
			}
		}

		/// <summary>
		/// Adds the next storey. It joins Levels before any mesh work, because blocks find their
		/// neighbours through Design.GetBlock. A storey has no roof until a style is picked for it.
		/// </summary>
		public void CreateLevel()
		{
			Level level = new Level();
			Levels.Add(level);

			level.Initialize(Levels.Count - 1);
			level.Create_Flooring();
			level.Create_Siding();
			level.UpdateMesh();
		}

		public void RemoveLevel(int index)
		{
			if (index < 0 || index >= Levels.Count)
				return;

			if (Levels[index].Container != null)
				UnityEngine.Object.Destroy(Levels[index].Container.gameObject);

			Levels.RemoveAt(index);
		}

		/// <summary>
		/// After an edit on levelIndex, the storeys above drop whatever no longer stands on it.
		/// </summary>
		public void UpdateLevelsAbove(int levelIndex)
		{
			for (int i = levelIndex + 1; i < Levels.Count; i++)
			{
				Levels[i].UpdatePlacementData();
			}
		}

		public void SetValue(int cost)
		{
			Value = cost;
		}

		public void SetAllLayers(int state)
		{
			for (int i = 0; i < Levels.Count; i++)
			{
				Levels[i].UpdateLayers(state);
			}
		}

		public Block GetBlockAt(int levelIndex, Vector3 localPosition, bool includeInvalid)
		{
			if (levelIndex < 0 || levelIndex >= Levels.Count)
				return null;

			return Levels[levelIndex].GetBlockAt(localPosition.x, localPosition.z, includeInvalid);
		}

		/// <summary>
		/// Null outside the storeys, which Block.BlockBelow and BlockAbove rely on.
		/// </summary>
		public Block GetBlock(int levelIndex, int column, int row)
		{
			if (levelIndex < 0 || levelIndex >= Levels.Count)
				return null;

			return Levels[levelIndex].GetBlock(column, row);
		}

		/// <summary>
		/// Items go to the storey whose walls surround them; one above the top storey stays on
		/// the top storey.
		/// </summary>
		public void AddItem(int levelIndex, Brivenex.Items.Design item)
		{
			if (Levels.Count > 0)
				Levels[Mathf.Clamp(levelIndex, 0, Levels.Count - 1)].AddItem(item);
		}

		public void AddStaircase(int levelIndex, Brivenex.Items.Design item, Brivenex.Items.Staircase.Staircase staircase)
		{
			if (Levels.Count > 0)
				Levels[Mathf.Clamp(levelIndex, 0, Levels.Count - 1)].AddStaircase(item, staircase);
		}

		public void RemoveItem(Brivenex.Items.Item item)
		{
			for (int i = 0; i < Levels.Count; i++)
			{
				if (Levels[i].RemoveItem(item))
					return;
			}
		}

		public List<Brivenex.Items.DesignData> GetEntrances()
		{
			List<Brivenex.Items.DesignData> entrances = new List<Brivenex.Items.DesignData>();
			for (int i = 0; i < Levels.Count; i++)
			{
				entrances.AddRange(Levels[i].GetEntrances());
			}
			return entrances;
		}

		/// <summary>
		/// Writes the blueprint and its preview image (the bytes as given) to its folder, named
		/// after the blueprint, and returns that folder, or null on failure. Orientation and size
		/// are taken from the open design; Stories is the storey count, the number the browser
		/// checks against rank. A blueprint without a name is saved as "Blueprint" so the browser
		/// lists it.
		/// </summary>
		public string Save(byte[] preview)
		{
			Brivenex.City.Design.Design design = Brivenex.City.Design.Design.Instance;
			if (design != null)
			{
				UnitRotation = design.UnitRotation;
				Width = design.AreaWidth;
				Length = design.AreaLength;
			}
			Stories = Levels.Count;

			if (string.IsNullOrEmpty(Name))
				Name = "Blueprint";

			string folderName = Name;
			foreach (char c in Path.GetInvalidFileNameChars())
				folderName = folderName.Replace(c, '_');

			string folder = Path.Combine(Directory.GetCurrentDirectory(), Brivenex.Data.DataManager.GameDataDirectory, Brivenex.Data.DataManager.BlueprintsDirectory, folderName);

			try
			{
				Directory.CreateDirectory(folder);

				using (XmlWriter writer = XmlWriter.Create(Path.Combine(folder, "Blueprint.xml"), new XmlWriterSettings { Indent = true }))
				{
					Serializer.Serialize(writer, this);
				}

				if (preview != null)
					File.WriteAllBytes(Path.Combine(folder, "Preview.jpg"), preview);
			}
			catch (Exception exception)
			{
				Debug.Log("<color=red>ERROR</color>: Blueprint not saved to " + folder + ": " + exception.Message);
				return null;
			}

			Debug.Log("<color=lime>Blueprint saved</color>: " + folder);
			return folder;
		}

		/// <summary>
		/// Reads a Blueprint.xml; null when it cannot be read.
		/// </summary>
		public Blueprint Load(string path)
		{
			try
			{
				using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
				using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { XmlResolver = null }))
				{
					return Serializer.Deserialize(reader) as Blueprint;
				}
			}
			catch (Exception exception)
			{
				Debug.Log("<color=red>ERROR</color>: Blueprint not loaded from " + path + ": " + exception.Message);
				return null;
			}
		}

		/// <summary>
		/// Roof.Data and Items.Data would both be the XML type "Data", which XmlSerializer
		/// refuses, so the roof settings get the type name RoofData.
		/// </summary>
		private static XmlSerializer Serializer
		{
			get
			{
				if (m_Serializer == null)
				{
					XmlAttributeOverrides overrides = new XmlAttributeOverrides();
					overrides.Add(typeof (Brivenex.City.Design.Roof.Data), new XmlAttributes { XmlType = new XmlTypeAttribute("RoofData") });
					m_Serializer = new XmlSerializer(typeof (Blueprint), overrides);
				}
				return m_Serializer;
			}
		}

		/// <summary>
		/// Saves, then publishes the saved folder as a new Steam Workshop item: title the name,
		/// description the comment, tag the structure type, preview the image. Steam answers
		/// through SteamAPI.RunCallbacks.
		/// </summary>
		public void Upload(string comment, byte[] preview)
		{
			string folder = Save(preview);
			if (folder == null)
				return;

			SteamAPICall_t call = SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
			if (call == SteamAPICall_t.Invalid)
			{
				Debug.Log("<color=red>ERROR</color>: Steam Workshop is not available; the blueprint was only saved.");
				return;
			}

			string title = Name;
			string tag = StructureType.ToString();
			m_CreateItem = CallResult<CreateItemResult_t>.Create((result, failure) =>
			{
				if (failure || !Brivenex.Steam.Utilities.CheckError(result.m_eResult))
					return;

				UGCUpdateHandle_t handle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), result.m_nPublishedFileId);
				SteamUGC.SetItemTitle(handle, title);
				SteamUGC.SetItemDescription(handle, comment ?? string.Empty);
				SteamUGC.SetItemTags(handle, new List<string> { tag });
				SteamUGC.SetItemVisibility(handle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
				SteamUGC.SetItemContent(handle, folder);
				if (File.Exists(Path.Combine(folder, "Preview.jpg")))
					SteamUGC.SetItemPreview(handle, Path.Combine(folder, "Preview.jpg"));

				m_SubmitItem = CallResult<SubmitItemUpdateResult_t>.Create((submitted, submitFailure) =>
				{
					if (!submitFailure && Brivenex.Steam.Utilities.CheckError(submitted.m_eResult))
						Debug.Log("<color=lime>Blueprint uploaded</color>: " + title + " (" + submitted.m_nPublishedFileId.m_PublishedFileId + ")");
				});
				m_SubmitItem.Set(SteamUGC.SubmitItemUpdate(handle, comment ?? string.Empty));
			});
			m_CreateItem.Set(call);
		}
	}
}
