/*
 * A serializable row of blocks. It builds the blocks from world positions, renumbers their
 * indices, totals their value and area, and passes each rotation on to every block in order.
 */
namespace Brivenex.City.Design
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Brivenex.Items;

	using System.Xml.Serialization;

	[Serializable]
	[XmlRoot("Row")]
    public class Row
	{
		[SerializeField]
		[XmlArray("Blocks")]
		[XmlArrayItem("Block")]
		public List<Block> Blocks = new List<Block>();

		public Row()
		{
		}

		/// <summary>
		/// Creates one block per position, with the loop index as the block's column. Both end
		/// blocks get Value -1 and the inner blocks get value; for example, four positions with
		/// value 1 give -1, 1, 1, -1.
		/// </summary>
		public void Initialize(int levelIndex, int rowIndex, Vector3[] positions, int flooringKey, int sidingKey, int value)
		{
			for(int i = 0; i < positions.Length; ++i)
			{
				Block block = new Block();
				block.Initialize(levelIndex, i, rowIndex, positions[i]);
				block.SetMaterial(flooringKey, sidingKey, true);
				block.Value = (i == 0 || i == positions.Length - 1) ? -1 : value;
				this.Blocks.Add(block);
			}
		}

		public void Initialize(Block[] blocks)
		{
			this.Blocks.AddRange(blocks);
		}

		/// <summary>
		/// Resets each block's column to its current place in the list, so indices stay contiguous
		/// after blocks are added or removed.
		/// </summary>
		public void UpdateBlocks(int rowIndex)
		{
			for(int i = 0; i < this.Blocks.Count; ++i)
			{
				this.Blocks[i].RowIndex = rowIndex;
				this.Blocks[i].ColumnIndex = i;
			}
		}

		/// <summary>
		/// An empty row yields 0.
		/// </summary>
		public float GetValue()
		{
			float value = 0.0f;

			for(int i = 0; i < Blocks.Count; ++i)
				value += this.Blocks[i].get_Value();

			return value;
		}

		public float Area
		{
			get
			{
				float value = 0f;

				for(int i = 0; i < Blocks.Count; ++i)
					value += this.Blocks[i].get_Area();

				return value;
			}
		}

		/// <summary>
		/// 0 turns the row clockwise, 1 counterclockwise, and 2 a half turn. Any other state leaves
		/// the blocks as they are.
		/// </summary>
		public void Rotate(byte state)
		{
            if (state == 0)
            {
                Rotate_90_CW();
            }
            else if (state == 1)
            {
                Rotate_90_CCW();
            }
            else if (state == 2)
            {
                Rotate_180();
            }
		}

		public void Rotate_90_CW()
		{
			for(int i = 0; i < this.Blocks.Count; ++i)
			{
				this.Blocks[i].Rotate_90_CW();
			}
		}

		public void Rotate_90_CCW()
		{
			for(int i = 0; i < this.Blocks.Count; ++i)
			{
				this.Blocks[i].Rotate_90_CCW();
			}
		}

		public void Rotate_180()
		{
			for(int i = 0; i < this.Blocks.Count; ++i)
			{
				this.Blocks[i].Rotate_180();
			}
		}
	}
}
