/*
 * Holds one palette entry for marching terrain. It carries the base, per-LOD and local materials,
 * an optional color generator, and the splat-map settings. Fields hidden in the inspector are
 * derived during the palette's Init. Clear resets the splat grouping and material info before that
 * runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace TerrainEngine
{
    [Serializable]
    public class MarchingInformation : VoxelInformation
    {
        [Serializable]
        public enum ColorTypes : int
        {
            COLOR_R = 0,
            COLOR_G = 1,
            COLOR_B = 2,
            COLOR_A = 3,
            COLOR_W = 4
        }



        [HideInInspector]
        public List<int> SplatVoxels = new List<int>();
        public UnityEngine.Material Material;
        public UnityEngine.Material[] MaterialsLOD;
        public UnityEngine.Material LocalMaterial;
        public IColorGenerator ColorGenerator;
        public bool UseSplatMap;
        public bool UseMegaSplat;
        public bool UseTextureCluster;
        public int MegaSplatIndex;
        public ColorTypes Color;

        [HideInInspector]
        public MaterialIdInformation MaterialInfo;
        [HideInInspector]
        public MaterialIdInformation[] MaterialsLODInfo;
        [HideInInspector]
        public Color SplatColor;
        [HideInInspector]
        public byte MainVoxelId;
        [HideInInspector]
        public IColorGenerator.GenerateColorDelegate ColorFunction;


        /// <summary>
        /// An entry takes part in splat grouping when either splat mode is on.
        /// </summary>
        public bool UseSplat { get { return UseSplatMap || UseMegaSplat; } }

        public MaterialIdInformation GetMaterialInfo(int LOD)
        {
            // Without a LOD list, or when LOD is past its end, the base material info is returned.
            if (MaterialsLODInfo == null || MaterialsLODInfo.Length <= LOD)
                return MaterialInfo;
            else
                return MaterialsLODInfo[LOD];
        }  

        public UnityEngine.Color GetSplatColor()
        {
            // MegaSplat stores the index in alpha as index / 255, so index 51 gives 0.2.
            if (UseMegaSplat)
            {
                Debug.Log(Name + ",Splat:" + (MegaSplatIndex/255f));
                return new UnityEngine.Color(0, 0, 0, (MegaSplatIndex) / 255f);
            }

            // Otherwise a single channel is set to 1. COLOR_W falls to the default case and yields
            // all zeros.
            switch (Color)
            {
                case ColorTypes.COLOR_R: return new Color(1, 0, 0, 0);
                case ColorTypes.COLOR_G: return new Color(0, 1, 0, 0);
                case ColorTypes.COLOR_B: return new Color(0, 0, 1, 0);
                case ColorTypes.COLOR_A: return new Color(0, 0, 0, 1);
                default: return new Color(0, 0, 0, 0);
            }
        }

        public override void Clear()
        {
            // Setting MainVoxelId back to 0 marks the entry as not yet claimed by any splat group.
            SplatVoxels.Clear();
            MainVoxelId = 0;
            MaterialInfo = null;
        }
    }
}
