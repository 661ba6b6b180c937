/*
 * Sets up voxel terrain rendering. After the base setup succeeds, InitTextures gives each non-null
 * palette entry its index as Type and gives fluids their own material. It packs each distinct top,
 * bottom and side texture once into a single atlas and stores per-type UV rectangles in the
 * palette. It then makes opaque and alpha materials from the atlas and exposes the opaque one as
 * WorldSharedMaterial, which the minimap renderers use. CreateTerrain makes VoxelBlock instances,
 * and CreatePalette reuses a VoxelPalette found in the scene or creates one.
 */
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

public class VoxelManager : TerrainManager
{
    public enum BuildTypes
    {
        VERTICES_4,
        VERTICES_5,
    }

    [HideInInspector] 
    public Rect[] WorldTextureAtlasUvs;

    [HideInInspector] 
    public Texture2D WorldTextureAtlas;

    public Shader WorldTextureShader;
    public Shader WorldTextureShaderAlpha;

    [HideInInspector]
    public Material WorldTextureMaterial;
    [HideInInspector]
    public Material WorldTextureMaterialAlpha;
    [HideInInspector]
    public Material[] WorldSharedMaterial;

    public GameObject ColorGameObject;

    public BuildTypes BuildType = BuildTypes.VERTICES_5;

    public override bool InitTextures()
    {
        // If the base setup fails, the method stops and leaves the atlas and materials unset.
        if (!base.InitTextures())
            return false;

        IColorGenerator[] cols = null; 

        if (ColorGameObject != null)
        {
            cols = ColorGameObject.GetComponentsInChildren<IColorGenerator>();
        }

        (Palette as VoxelPalette).BlockUvCoordinates = new BlockUVCoordinates[Palette.GetDataCount()];
        List<Texture2D> textures = new List<Texture2D>();
        int count = 0;
        BlockInformation block = null;

        for (int i = 0; i < Palette.GetDataCount(); i++)
        {
            block = Palette.GetVoxelData<BlockInformation>((byte) i);
            if (block == null)
                continue;
            // Type is set to the palette index, so BlockUvCoordinates[block.Type] lands in the
            // slot for this entry.
            block.Type = i;
            if (block.VoxelType == VoxelTypes.FLUID)
            {
                // Fluids skip the atlas. They get their own alpha material textured with Top,
                // full-tile rects, and the reciprocal of Top's size where solid blocks pass 0.02.
                if (block.FluidMaterial == null)
                {
                    block.FluidMaterial = new Material(WorldTextureShaderAlpha);
                    block.FluidMaterial.mainTexture = block.Top;
                }

                (Palette as VoxelPalette).BlockUvCoordinates[block.Type] = new BlockUVCoordinates(new Rect(0, 0, 1, 1),
                    new Rect(0, 0, 1, 1), new Rect(0, 0, 1, 1), 1f / block.Top.width, 1f / block.Top.height);
                continue;
            }

            //Hack For Colors
            if (cols != null)
            {
                // Generators from ColorGameObject's children are attached only to blocks that have
                // none, matched by lower-cased name. If several match, the last one wins.
                if (block.ColorGenerators.Length <= 0)
                {
                    for (int j = 0; j < cols.Length; j++)
                    {
                        if (block.Name.ToLower() == cols[j].Name.ToLower())
                        {
                            block.ColorGenerators = new[] { cols[j] };
                        }
                    }
                }
            }

            // Each distinct texture is listed once, and its ID is its list index, which matches
            // the index of its rect from PackTextures. For example, two blocks sharing one grass
            // texture get the same TopID.
            if (block.Top != null)
            {
                if (!textures.Contains(block.Top))
                {
                    textures.Add(block.Top);
                    block.TopID = count;
                    count++;
                }
                else
                {
                    block.TopID = textures.IndexOf(block.Top);
                }
            }

            if (block.Bottom != null)
            {
                if (!textures.Contains(block.Bottom))
                {
                    textures.Add(block.Bottom);
                    block.BottomID = count;
                    count++;
                }
                else
                {
                    block.BottomID = textures.IndexOf(block.Bottom);
                }
            }

            if (block.Side != null)
            {
                if (!textures.Contains(block.Side))
                {
                    textures.Add(block.Side);
                    block.SideID = count;
                    count++;
                }
                else
                {
                    block.SideID = textures.IndexOf(block.Side);
                }
            }
        }

        // PackTextures resizes this 2x2 texture to hold every listed texture with zero padding and
        // returns one UV rect per input, in input order.
        WorldTextureAtlas = new Texture2D(2, 2);
        WorldTextureAtlasUvs = WorldTextureAtlas.PackTextures(textures.ToArray(), 0);

        WorldTextureAtlas.filterMode = FilterMode.Trilinear;
        WorldTextureAtlas.anisoLevel = 1;
        WorldTextureAtlas.Apply();

        float xDecrease = 0.02f;
        float yDecrease = 0.02f;

        for (int i = 0; i < Palette.GetDataCount(); i++)
        {
            block = Palette.GetVoxelData<BlockInformation>((byte) i);
            if (block == null || block.VoxelType == VoxelTypes.FLUID)
                continue;
            // The rects come from IDs assigned in the first pass, so both loops must skip the same
            // entries, null and fluid.
            Rect topRect = WorldTextureAtlasUvs[block.TopID];
            Rect bottomRect = WorldTextureAtlasUvs[block.BottomID];
            Rect sideRect = WorldTextureAtlasUvs[block.SideID];

            (Palette as VoxelPalette).BlockUvCoordinates[block.Type] = new BlockUVCoordinates(topRect, sideRect,
                bottomRect, xDecrease, yDecrease);
        }

        if (WorldTextureShader != null)
        {
            WorldTextureMaterial = new Material(WorldTextureShader);
            WorldTextureMaterial.mainTexture = WorldTextureAtlas;
        }

        if (WorldTextureShaderAlpha != null)
        {
            WorldTextureMaterialAlpha = new Material(WorldTextureShaderAlpha);
            WorldTextureMaterialAlpha.mainTexture = WorldTextureAtlas;
        }

        // Only the opaque material is shared.
        WorldSharedMaterial = new Material[] {WorldTextureMaterial};
        return true;
    }

    public override TerrainBlock CreateTerrain()
    {
        return new VoxelBlock(this);
    }

    public override IVoxelPalette CreatePalette()
    {
        // An existing VoxelPalette in the scene is preferred, and a new GameObject is made only
        // when none is found. Either way it is renamed and stored as Palette.
        VoxelPalette p = FindObjectOfType(typeof(VoxelPalette)) as VoxelPalette;
        if (p != null)
        {
            Debug.LogWarning("Using existing Palette :" + p);
        }
        else
        {
            GameObject gob = new GameObject();
            p = gob.AddComponent<VoxelPalette>();
        }

        p.name = "3-Palette";
        this.Palette = p;
        return p;
    }
}
