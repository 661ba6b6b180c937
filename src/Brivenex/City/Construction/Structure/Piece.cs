using UnityEngine;

namespace Brivenex.City.Construction.Structure
{
	/// <summary>
	/// One painted wall or floor mesh of a level, with the material it is painted in.
	/// </summary>
	[System.Serializable]
	public class Piece
	{
		[SerializeField]
		public Brivenex.Mesh.Data MeshData;
		[SerializeField]
		public Brivenex.Items.Data MaterialData;
	}
}
