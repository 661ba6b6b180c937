using System.Collections.Generic;
using UnityEngine;
using Brivenex.Items;

namespace Brivenex.City.Construction.Structure
{
	/// <summary>
	/// Snapshot of a finished design handed to construction. Levels, items and areas are copied
	/// while the Design is still alive, because the outline tracer reads block neighbours through
	/// Design.Instance. Center is the Design position; outline points and meshes are local to it.
	/// </summary>
	[System.Serializable]
	public class Structure
	{
		[SerializeField]
		public Brivenex.City.Structure.StructureType StructureType;
		[SerializeField]
		public int Value;
		[SerializeField]
		public int Revenue;
		[SerializeField]
		public int UnitRotation;
		[SerializeField]
		public int Width;
		[SerializeField]
		public int Depth;
		[SerializeField]
		public Vector3 Center;
		[SerializeField]
		public float GroundArea;
		[SerializeField]
		public float UpperArea;
		[SerializeField]
		public List<Level> Levels = new List<Level>();
		[SerializeField]
		public List<DesignData> Items = new List<DesignData>();

		public Structure() { }

		public void Initialize(Brivenex.City.Blueprint.Blueprint blueprint, int unitRotation, int width, int depth, Vector3 position, int revenue)
		{
			StructureType = blueprint.StructureType;
			Value = blueprint.Value;
			Revenue = revenue;
			UnitRotation = unitRotation;
			Width = width;
			Depth = depth;
			Center = position;

			GroundArea = 0f;
			UpperArea = 0f;
			Levels.Clear();
			Items.Clear();

			for (int i = 0; i < blueprint.Levels.Count; i++)
			{
				Brivenex.City.Design.Level designLevel = blueprint.Levels[i];

				// Level 0 is the foundation, so only it counts as ground area.
				if (i == 0)
					GroundArea += designLevel.GetArea();
				else
					UpperArea += designLevel.GetArea();

				Level level = new Level();
				level.Initialize(designLevel);
				Levels.Add(level);

				Items.AddRange(designLevel.Items);
			}
		}

		/// <summary>
		/// Raw summed level area, as Design.GetArea gives it; callers scale it.
		/// </summary>
		public float get_Area(bool groundOnly)
		{
			return groundOnly ? GroundArea : GroundArea + UpperArea;
		}
	}
}
