using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.City.Construction.Structure
{
	/// <summary>
	/// One storey of a Structure: its outline (for framing), the design rows (for floor covers),
	/// the painted wall and floor pieces, and the roof.
	/// </summary>
	[System.Serializable]
	public class Level
	{
		[SerializeField]
		public Points[] OutsidePoints = new Points[0];
		[SerializeField]
		public List<Brivenex.City.Design.Row> Rows = new List<Brivenex.City.Design.Row>();
		[SerializeField]
		public List<Piece> WallPieces = new List<Piece>();
		[SerializeField]
		public List<Piece> FloorPieces = new List<Piece>();
		[SerializeField]
		public Roof Roof;

		public Level() { }

		/// <summary>
		/// Must run while Design.Instance holds the level, since block neighbours resolve through it.
		/// </summary>
		public void Initialize(Brivenex.City.Design.Level level)
		{
			Rows = new List<Brivenex.City.Design.Row>(level.Rows);

			// The tracer needs every block unvisited; ConfigureInterior leaves the marks behind.
			for (int i = 0; i < Rows.Count; i++)
			{
				for (int j = 0; j < Rows[i].Blocks.Count; j++)
				{
					Rows[i].Blocks[j].Visited = false;
				}
			}

			OutsidePoints = PointUtility.GetOutsidePoints(Rows.ToArray());

			AddPieces(WallPieces, level.SidingSections);
			AddPieces(FloorPieces, level.FlooringSections);

			if (level.Roof != null && level.Roof.Vertices.Count > 0)
			{
				Roof = new Roof();
				Roof.Initialize(level.Roof);
			}
		}

		private void AddPieces(List<Piece> pieces, List<Brivenex.City.Design.SectionData> sections)
		{
			for (int i = 0; i < sections.Count; i++)
			{
				Brivenex.City.Design.Section section = sections[i].Section;

				// Sections without geometry would only send a builder to paint nothing.
				if (section == null || section.Mesh == null || section.Mesh.Data == null || !section.Mesh.Data.HasData)
					continue;

				Piece piece = new Piece();
				piece.MeshData = section.Mesh.Data;
				piece.MaterialData = sections[i].Material;
				pieces.Add(piece);
			}
		}
	}
}
