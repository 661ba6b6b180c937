/*
 * Static helpers that reorder an array of rows in place and return that same array. Both sorts are
 * insertion sorts: each new element is walked leftward by swapping adjacent pairs that are out of
 * order. Equal keys keep their order, and the cost grows with the square of the count. Names use
 * string.Compare with the current culture, and values compare numerically.
 */
using System;


namespace Brivenex.UserInterface.Wardrobe.Selection
{ 
	public class Utility
	{
		public static Item[] AlphabeticalSort( bool ascending, Item[] items )
		{
			int itemCount = items.Length;
			if( itemCount > 0 )
			{
				// If the first row has no Data, the array comes back unsorted.
				if( items[0].Data != null )
				{
					for( int i = 0; i < itemCount - 1; i++ )
					{
						// The inner loop does not stop at the first pair already in order.
						// Ascending [b,c,a]: pass i=0 keeps b,c, and pass i=1 swaps c,a and then
						// b,a to give [a,b,c].
						for( int j = i + 1; j > 0; j-- )
						{
							int x = j - 1;
							if( ascending )
							{
								if( string.Compare( items[x].Data.Name, items[j].Data.Name ) > 0 )
								{
									Item item = items[x];
									items[x] = items[j];
									items[j] = item;
								}
							}
							else
							{
								if( string.Compare( items[x].Data.Name, items[j].Data.Name ) < 0 )
								{
									Item item = items[x];
									items[x] = items[j];
									items[j] = item;
								}
							}
						}
					}
				}
			}

			return items;
		}

		public static Item[] ValueSort( bool ascending, Item[] items )
		{
			int itemCount = items.Length;
			if( itemCount > 0 )
			{
				if( items[0].Data != null )
				{
					for( int i = 0; i < itemCount - 1; i++ )
					{
						for( int j = i + 1; j > 0; j-- )
						{
							int x = j - 1;
							if( ascending )
							{
								if( items[x].Data.Value > items[j].Data.Value )
								{
									Item item = items[x];
									items[x] = items[j];
									items[j] = item;
								}
							}
							else
							{
								if( items[x].Data.Value < items[j].Data.Value )
								{
									Item item = items[x];
									items[x] = items[j];
									items[j] = item;
								}
							}
						}
					}
				}
			}

			return items;
		}

		public static Item[] Reverse( Item[] items )
		{
			// Array.Reverse works in place, so the array passed in is reversed too.
			Array.Reverse( items );
			return items;
		}
	}
}
