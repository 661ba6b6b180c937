using System;

using UnityEngine;

using Brivenex.City;
using Brivenex.City.Construction;
using Brivenex.Customization;
using Brivenex.Equipment;

namespace Brivenex.BuildTeam
{
	/// <summary>
	/// One builder of the team. The record is saved with the team; the Buildanaut that does the
	/// work exists only while the builder is active and relinks itself after loading.
	/// </summary>
	[Serializable]
	public class Data
	{
		[SerializeField]
		public int Key;
		[SerializeField]
		public BuilderType Type;
		[SerializeField]
		public string Name;
		[SerializeField]
		public CharacterSheet CharacterSheet;
		[SerializeField]
		public EquipmentType EquipmentType;
		[SerializeField]
		public float Speed_Movement = 4.0f;
		[SerializeField]
		public float Speed_Action = 1.0f;
		[SerializeField]
		public Section Section;

		[DoNotSerialize]
		public Buildanaut Buildanaut;

		public Data() { }

		/// <summary>
		/// The tool follows the crew: frames by hammer, roads by jackhammer, sidewalks by shovel,
		/// infrastructure by pickaxe and the brivenex crew by laser.
		/// </summary>
		public void Initialize(BuilderType type, int key, string name)
		{
			Type = type;
			Key = key;
			Name = name;

			switch(type)
			{
				case BuilderType.STRUCTURE:			EquipmentType = EquipmentType.HAMMER;		break;
				case BuilderType.ROAD:				EquipmentType = EquipmentType.JACKHAMMER;	break;
				case BuilderType.SIDEWALK:			EquipmentType = EquipmentType.SHOVEL;		break;
				case BuilderType.INFRASTRUCTURE:	EquipmentType = EquipmentType.PICKAXE;		break;
				default:							EquipmentType = EquipmentType.LASER;		break;
			}
		}

		/// <summary>
		/// Unity's null rule makes this false once JobComplete has destroyed the builder.
		/// </summary>
		public bool IsActive
		{
			get { return Buildanaut != null; }
		}

		/// <summary>
		/// Creates the builder next to the player. It stays idle until SetSection hands it work;
		/// BeginAction teleports it to a far job.
		/// </summary>
		public void Spawn()
		{
			if (IsActive)
				return;

			if (CharacterSheet == null && CharacterSpawner.Instance != null)
			{
				CharacterSheet = CharacterSpawner.Instance.GetSheet(true);
				CharacterSheet.Name = Name;
			}

			GameObject builder = new GameObject("Buildanaut_" + Type + "-(" + Key + ")");
			if (CityControl.Instance != null && CityControl.Instance.Construction.BuildTeam != null)
				builder.transform.parent = CityControl.Instance.Construction.BuildTeam.Container;

			if (Brivenex.Player.Player.Instance != null)
				builder.transform.position = Brivenex.Player.Player.Instance.transform.position + Vector3.up * 2.0f;

			Buildanaut = builder.AddComponent<Buildanaut>();
			Buildanaut.PreviousPosition = builder.transform.position;
			Buildanaut.Initialize(this, Type, Key);
			Buildanaut.SetSpeed(Speed_Movement, Speed_Action);
			Buildanaut.Spawn(CharacterSheet, EquipmentType);
		}

		/// <summary>
		/// The builder is counted on the section before it is sent, since it flies to the build
		/// position of its own count.
		/// </summary>
		public void SetSection(Section section)
		{
			Section = section;

			if (section != null)
				section.AddBuilder();

			if (IsActive)
				Buildanaut.SetSection();
		}

		public bool HasFrame_Road(int sectionKey, int pieceKey)
		{
			return IsActive && Section != null && !Section.Completed && Section.RoadFrameData != null &&
				Section.RoadFrameData.SectionKey == sectionKey && Section.RoadFrameData.PieceKey == pieceKey;
		}

		public bool HasFrame_Sidewalk(int sectionKey, int pieceKey)
		{
			return IsActive && Section != null && !Section.Completed && Section.SidewalkFrameData != null &&
				Section.SidewalkFrameData.SectionKey == sectionKey && Section.SidewalkFrameData.PieceKey == pieceKey;
		}
	}
}
