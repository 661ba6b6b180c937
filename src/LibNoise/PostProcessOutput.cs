/*
 * A post-process step that overrides no processing and only holds a SafeBorderSize setting, 16 by
 * default.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using TerrainEngine;

namespace LibNoise
{
    /// <summary>
    /// Test shreds of code
    /// </summary>
    public class PostProcessOutput : IPostProcess
    {
        public Int32 SafeBorderSize = 16;

        public PostProcessOutput()
            : base()
        {
            
        }
    }
}
