/*
 * Serializable record of a named noise entry: its range, alpha and module id, plus runtime module
 * references.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace LibNoise
{
    [Serializable]
    public struct NoiseNameValues
    {
        public string Name;
        [HideInInspector, XmlIgnore]
        public int _NameHashCode;

        public float MinNoise;
        public float MaxNoise;
        public float Alpha;
        public int ModuleId;
        /// <summary>
        /// NonSerialized and XmlIgnore leave these module references out of saved data.
        /// </summary>
        [NonSerialized, XmlIgnore]
        public IModule NoiseModule;
        [NonSerialized, XmlIgnore]
        public IVoxelModule VoxelModule;
    }
}
