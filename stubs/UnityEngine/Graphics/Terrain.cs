// Stand-in for UnityEngine (engine not on this machine): TerrainData and its prototypes as plain data holders.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct TreeInstance
    {
        public Vector3 position;
        public float widthScale;
        public float heightScale;
        public float rotation;
        public Color32 color;
        public Color32 lightmapColor;
        public int prototypeIndex;
    }

    [Serializable]
    public class TreePrototype
    {
        public GameObject prefab;
    }

    [Serializable]
    public class DetailPrototype
    {
        public GameObject prototype;
        public Texture2D prototypeTexture;
        public float minWidth = 1f;
        public float maxWidth = 2f;
        public float minHeight = 1f;
        public float maxHeight = 2f;
    }

    public sealed class TerrainData : Object
    {
        float[,] m_Heights = new float[33, 33];
        float[,,] m_Alphamaps = new float[0, 0, 0];
        int[][,] m_Details = new int[0][,];
        int m_DetailResolution;

        public Vector3 size = new Vector3(1000f, 600f, 1000f);
        public TreeInstance[] treeInstances = new TreeInstance[0];
        public TreePrototype[] treePrototypes = new TreePrototype[0];
        public DetailPrototype[] detailPrototypes = new DetailPrototype[0];

        /// <summary>
        /// Any value is used as the side length here, unlike Unity, which clamps the resolution and
        /// rounds it to a power of two plus one.
        /// </summary>
        public int heightmapResolution
        {
            get { return m_Heights.GetLength(0); }
            set { m_Heights = new float[value, value]; }
        }

        public int heightmapWidth { get { return heightmapResolution; } }
        public int heightmapHeight { get { return heightmapResolution; } }

        public Vector3 heightmapScale
        {
            get { return new Vector3(size.x / (heightmapResolution - 1), size.y, size.z / (heightmapResolution - 1)); }
        }

        public int alphamapWidth { get { return m_Alphamaps.GetLength(1); } }
        public int alphamapHeight { get { return m_Alphamaps.GetLength(0); } }
        public int detailWidth { get { return m_DetailResolution; } }
        public int detailHeight { get { return m_DetailResolution; } }
        public int detailResolution { get { return m_DetailResolution; } }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            float[,] r = new float[height, width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    r[y, x] = m_Heights[yBase + y, xBase + x];
                }
            }
            return r;
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            for (int y = 0; y < heights.GetLength(0); y++)
            {
                for (int x = 0; x < heights.GetLength(1); x++)
                {
                    m_Heights[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
                }
            }
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            int layers = m_Alphamaps.GetLength(2);
            float[,,] r = new float[height, width, layers];
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    for (int l = 0; l < layers; l++)
                    {
                        r[j, i, l] = m_Alphamaps[y + j, x + i, l];
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Here the map grows to fit each write and takes its layer count from the map, unlike
        /// Unity, where the alphamap resolution and terrain layers fix the size; e.g. a 4x4x2 map
        /// written at x 10 onto an empty map makes it 4 high, 14 wide, 2 layers.
        /// </summary>
        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            int h = map.GetLength(0), w = map.GetLength(1), layers = map.GetLength(2);
            float[,,] old = m_Alphamaps;
            if (alphamapHeight < y + h || alphamapWidth < x + w || old.GetLength(2) != layers)
            {
                m_Alphamaps = new float[Math.Max(alphamapHeight, y + h), Math.Max(alphamapWidth, x + w), layers];
                Blit(old, m_Alphamaps, 0, 0, Math.Min(layers, old.GetLength(2)));
            }
            Blit(map, m_Alphamaps, x, y, layers);
        }

        static void Blit(float[,,] from, float[,,] to, int x, int y, int layers)
        {
            for (int j = 0; j < from.GetLength(0); j++)
            {
                for (int i = 0; i < from.GetLength(1); i++)
                {
                    for (int l = 0; l < layers; l++)
                    {
                        to[y + j, x + i, l] = from[j, i, l];
                    }
                }
            }
        }

        /// <summary>
        /// The per-patch resolution is ignored here, unlike Unity, which uses it to size detail
        /// patches.
        /// </summary>
        public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
        {
            m_DetailResolution = detailResolution;
            m_Details = new int[detailPrototypes.Length][,];
        }

        public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
        {
            int[,] r = new int[height, width];
            int[,] d = layer < m_Details.Length ? m_Details[layer] : null;
            for (int y = 0; d != null && y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    r[y, x] = d[yBase + y, xBase + x];
                }
            }
            return r;
        }

        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
        {
            if (layer >= m_Details.Length)
            {
                Array.Resize(ref m_Details, layer + 1);
            }
            if (m_Details[layer] == null)
            {
                m_Details[layer] = new int[m_DetailResolution, m_DetailResolution];
            }
            for (int y = 0; y < details.GetLength(0); y++)
            {
                for (int x = 0; x < details.GetLength(1); x++)
                {
                    m_Details[layer][yBase + y, xBase + x] = details[y, x];
                }
            }
        }
    }
}
