/*
 * Fades a grass renderer over FadeTime seconds, starting at FadeStart. Each frame it writes a
 * progress value from 0 to 1 into the MaterialPropertyBlock shared on TerrainSubScript.
 * HasProperties[0] chooses which material property is animated. When the fade ends, FadeStart is
 * set back to 0 and the renderer's property block is cleared.
 */
using UnityEngine;

namespace TerrainEngine
{
    public class GrassScript : TerrainSubScript
    {
        public byte[] HasProperties;
        public string FadeName = string.Empty;
        public float FadeStart;
        public float FadeTime;

        public GrassScript()
            : base()
        {
        }

        public override void Init(int ScriptHashCode, int SubScriptHashCode, IBlockProcessor Processor, ITerrainScript Parent)
        {
            base.Init(ScriptHashCode, SubScriptHashCode, Processor, Parent);
        }

        public void UpdateFade()
        {
            // A FadeStart of 1 or less means no fade is running; this is why the end of a fade
            // resets it to 0.
            if (this.FadeTime > 0 && this.FadeStart > 1)
            {
                if (TerrainSubScript.Property == null)
                    TerrainSubScript.Property = new MaterialPropertyBlock();

                // For example, FadeStart 10, FadeTime 2 and a current time of 11 give 0.5.
                var dif = (Time.realtimeSinceStartup - this.FadeStart) / this.FadeTime;
                if (dif < 0)
                    dif = 0;
                if (dif > 1)
                {
                    this.FadeStart = 0;
                    this.CRenderer.SetPropertyBlock(null);
                    return;
                }

                // Type 1 sets the float named FadeName, 2 sets the cutoff, 3 sets the fade
                // colour's alpha and 4 sets the main colour's alpha. Any other value applies the
                // block without setting a value here.
                var type = this.HasProperties[0];
                dif = Mathf.Clamp01(dif);

                if (type == 1)
                {
                    TerrainSubScript.Property.SetFloat(this.FadeName, dif);
                }
                else if (type == 2)
                {
                    // The cutoff never goes below the material's own cutoff value.
                    TerrainSubScript.Property.SetFloat(GrassProcessor._CutoffId, Mathf.Clamp(dif, this.CRenderer.sharedMaterial.GetFloat(GrassProcessor._CutoffId), 1f));
                }
                else if (type == 3)
                {
                    var color = this.CRenderer.sharedMaterial.GetColor(GrassProcessor._FadeColorId);
                    color.a = 1f - dif;
                    TerrainSubScript.Property.SetColor(GrassProcessor._FadeColorId, color);
                }
                else if (type == 4)
                {
                    var color = this.CRenderer.sharedMaterial.GetColor(GrassProcessor._ColorId);
                    color.a = 1f - dif;
                    TerrainSubScript.Property.SetColor(GrassProcessor._ColorId, color);
                }

                this.CRenderer.SetPropertyBlock(TerrainSubScript.Property);
            }
        }

        public void Update()
        {
            this.UpdateFade();
        }
    }
}
