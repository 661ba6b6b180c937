using UnityEngine;

namespace Brivenex
{
	public static class Tools
	{
		/// <summary>
		/// Puts root and every child below it, active or not, on the layer.
		/// </summary>
		public static void SetLayers(int layer, Transform root)
		{
			root.gameObject.layer = layer;
			foreach (Transform child in root)
			{
				SetLayers(layer, child);
			}
		}
	}
}
