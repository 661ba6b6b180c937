using Brivenex.Data;
using Brivenex.Items;

namespace Brivenex.City.Design.Materials
{
	/// <summary>
	/// The design's materials. Defaults use the keys Roof starts with: flooring 1000001 on the
	/// foundation, siding 1100001, roofing 1200001 and dormers 1300001; upper storeys floor with
	/// 1000000, the deck the roof tracer follows. Selected* is what the paint brush lays: the
	/// current storey's keys (Level.UpdateLayers, Level.SetMaterial) and ItemMenu picks set it.
	/// </summary>
	[System.Serializable]
	public class Materials
	{
		public const int FoundationFlooringKey = 1000001;
		public const int StoreyFlooringKey = 1000000;
		public const int SidingKey = 1100001;
		public const int RoofKey = 1200001;
		public const int DormerKey = 1300001;

		public int DefaultFlooring = FoundationFlooringKey;
		public int DefaultSiding = SidingKey;

		public Brivenex.Items.Data DefaultFlooring_Material;
		public Brivenex.Items.Data DefaultSiding_Material;
		public Brivenex.Items.Data DefaultRoof_Material;
		public Brivenex.Items.Data DefaultDormer_Material;

		public Brivenex.Items.Data SelectedFlooring;
		public Brivenex.Items.Data SelectedSiding;

		public void Initialize()
		{
			DefaultSiding_Material = GetData(SidingKey, ItemType.WALLS);
			if (DefaultSiding_Material != null)
				DefaultSiding = DefaultSiding_Material.Key;

			DefaultRoof_Material = GetData(RoofKey, ItemType.ROOFING);
			DefaultDormer_Material = GetData(DormerKey, ItemType.DORMERS);

			SetDefaultFlooring(false);

			SelectedFlooring = DefaultFlooring_Material;
			SelectedSiding = DefaultSiding_Material;
		}

		public void SetDefaultFlooring(bool upperStorey)
		{
			DefaultFlooring_Material = GetData(upperStorey ? StoreyFlooringKey : FoundationFlooringKey, ItemType.FLOORING);
			if (DefaultFlooring_Material != null)
				DefaultFlooring = DefaultFlooring_Material.Key;
		}

		/// <summary>
		/// ItemMenu.OnSelectItem handler: flooring and wall picks become the paint selection. Null
		/// (a cancelled menu) and other item types change nothing.
		/// </summary>
		public void SetMaterial(Brivenex.Items.Data data)
		{
			if (data == null)
				return;

			if (data.ItemType == ItemType.FLOORING)
				SetFlooring(data);
			else if (data.ItemType == ItemType.WALLS)
				SetSiding(data);
		}

		public void SetFlooring(Brivenex.Items.Data data)
		{
			if (data != null)
				SelectedFlooring = data;
		}

		public void SetFlooring(int key)
		{
			SetFlooring(DataManager.GetData(key, ItemType.FLOORING));
		}

		public void SetSiding(Brivenex.Items.Data data)
		{
			if (data != null)
				SelectedSiding = data;
		}

		public void SetSiding(int key)
		{
			SetSiding(DataManager.GetData(key, ItemType.WALLS));
		}

		/// <summary>
		/// A table without the default key falls back to its lowest key, so a level never asks
		/// for a material that does not exist (Level.GetFlooringSection would recurse forever).
		/// </summary>
		private static Brivenex.Items.Data GetData(int key, ItemType type)
		{
			Brivenex.Items.Data data = DataManager.GetData(key, type);
			if (data != null)
				return data;

			Brivenex.Items.Data[] all = DataManager.GetData(type);
			if (all != null)
			{
				for (int i = 0; i < all.Length; i++)
				{
					if (data == null || all[i].Key < data.Key)
						data = all[i];
				}
			}
			return data;
		}
	}
}
