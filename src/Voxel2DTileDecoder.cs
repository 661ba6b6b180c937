/*
 * Holds a set of tile rules: GenerateFlags prepares their masks, DecodeUvs cuts the tile texture
 * into a grid of UV rects, and GetTile picks the rule that best fits a cell's neighbour flags.
 */
using UnityEngine;

public class Voxel2DTileDecoder : MonoBehaviour {
    public string Name;
    public TerrainEngine.Voxel2DTile[] Tiles;
    public void GenerateFlags()
    {
        foreach (TerrainEngine.Voxel2DTile Tile in Tiles)
        {
            Tile.GenerateFlags();
        }
    }
    public Rect[,] DecodeUvs(TerrainEngine.Voxel2DInformation Info)
    {
        Rect[,] Uvs = new Rect[Info.TileCountX,Info.TileCountY];
        // Here y walks columns and x walks rows. A rect starts y tile-plus-separator widths across
        // and one separator plus x rows up. Row x is stored at TileCountY-x-1, so index 0 is the
        // texture's top row; with a 64-pixel texture, 16-pixel tiles and 2-pixel separators,
        // column 1 starts at 0.28125.
        for (int y = 0; y < Info.TileCountX; y++)
            for (int x = 0; x < Info.TileCountY; x++)
            {
                float SizeX = y * Info.UvSeparatorSize.x;
                float SizeY = (x + 1) * Info.UvSeparatorSize.y;
                SizeX += y * Info.UvSize.x;
                SizeY += x * Info.UvSize.y;
                Uvs[y, (Info.TileCountY-x-1)] = new Rect(SizeX, SizeY, Info.UvSize.x, Info.UvSize.y);
            }
        return Uvs;
    }

    public TerrainEngine.Voxel2DTile GetTile(int EmptyFlag, int FullFlag, int AffinityFullFlag, int EqualFullAroundFlag)
    {
        TerrainEngine.Voxel2DTile TileResult = null;
        int HighestConstrain = -1;
        // Scans from the last rule. A rule fits when all its required bits are present, and the
        // fit with the most constraints wins, with ties going to the later rule. An exact match on
        // all four masks stops the search, and null means no rule fits.
        for (int i = Tiles.Length - 1; i >= 0; i--)
        {

            if ((EmptyFlag & Tiles[i].EmptyFlag) == Tiles[i].EmptyFlag && (FullFlag & Tiles[i].FullFlag) == Tiles[i].FullFlag
                && (AffinityFullFlag & Tiles[i].AffinityFullFlag) == Tiles[i].AffinityFullFlag
                && (EqualFullAroundFlag & Tiles[i].EqualFullFlag) == Tiles[i].EqualFullFlag && HighestConstrain < Tiles[i].ConstrainCount)
            {

                TileResult = Tiles[i];
                HighestConstrain = Tiles[i].ConstrainCount;
                if (EmptyFlag == Tiles[i].EmptyFlag && FullFlag == Tiles[i].FullFlag
                    && AffinityFullFlag == Tiles[i].AffinityFullFlag
                    && EqualFullAroundFlag == Tiles[i].EqualFullFlag)
                {
                    TileResult = Tiles[i];
                    break;
                }
            }
        }
        return TileResult;
    }
}
