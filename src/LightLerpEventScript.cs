/*
 * Blends a light's color and intensity, the fog color and the ambient light from their values at
 * enable time toward target values. Progress t is either real time over LerpTime seconds or the
 * distance TargetTransform has moved over LerpTime units. When t reaches 1 and DisableWhenDone is
 * set, it calls OnDone and disables itself. With CopyValuesOnAwake, the scene's values at Awake
 * become the targets and the component disables itself, so a later enable blends back to that
 * captured state.
 */
using UnityEngine;

public class LightLerpEventScript : MonoBehaviour
{
    public string Name = string.Empty;

    public Light TargetLight;

    public bool CopyValuesOnAwake;

    public float LerpTime;

    public float Targetintensity;
    public bool ModifyIntensity = true;

    public Color TargetColor;
    public bool ModifyColor = true;

    public bool DisableWhenDone = true;

    public bool UseDistance;
    public Transform TargetTransform;

    public bool Fog = true;
    public Color TargetFogColor;

    public Color TargetAmbientColor;
    public bool ModifyAmbientColor = true;

    public TerrainEngine.ActiveDisableContainer OnDone;

    public float t;

    private float StartTime;

    private float Startintensity;
    private Color StartColor;
    private Color StartFogColor;
    private Color StartAmbientColor;

    private Vector3 StartPosition;

    private void Awake()
    {
        if (CopyValuesOnAwake)
        {
            Targetintensity = TargetLight.intensity;
            TargetColor = TargetLight.color;
            TargetFogColor = RenderSettings.fogColor;
            TargetAmbientColor = RenderSettings.ambientLight;
            Fog = RenderSettings.fog;

            TargetFogColor = RenderSettings.fogColor;

            enabled = false;
        }

        // Falls back to this object's transform, so distance mode measures how far this object has
        // moved.
        if (TargetTransform == null)
            TargetTransform = transform;
    }

    private void OnEnable()
    {
        StartTime = Time.realtimeSinceStartup;

        Startintensity = TargetLight.intensity;
        StartColor = TargetLight.color;
        StartFogColor = RenderSettings.fogColor;
        StartAmbientColor = RenderSettings.ambientLight;

        StartPosition = TargetTransform.position;
    }

    private void Update()
    {
        if (!UseDistance)
        {
            // For example, LerpTime 2 with 0.5 s elapsed since enable gives t = 0.25.
            t = (Time.realtimeSinceStartup - StartTime) / LerpTime;
        }
        else
        {
            // In distance mode LerpTime is a length. For example, moving 3 units with LerpTime 6
            // gives t = 0.5.
            t = Mathf.Abs(Vector3.Distance(StartPosition, TargetTransform.position)) / LerpTime;
        }

        if (t < 0F)
            t = 0F;
        else if (t > 1F)
            t = 1F;

        if (ModifyColor)
            TargetLight.color = Color.Lerp(StartColor, TargetColor, t);

        if (ModifyIntensity)
            TargetLight.intensity = Mathf.Lerp(Startintensity, Targetintensity, t);

        // Fog is switched on or off every frame, even when its color is not blended.
        RenderSettings.fog = Fog;

        if (Fog)
            RenderSettings.fogColor = Color.Lerp(StartFogColor, TargetFogColor, t);

        if (ModifyAmbientColor)
            RenderSettings.ambientLight = Color.Lerp(StartAmbientColor, TargetAmbientColor, t);

        // Without DisableWhenDone the component keeps running at t = 1, writing the final values
        // every frame.
        if (DisableWhenDone && t >= 1F)
        {
            if (OnDone != null)
                OnDone.Call();
            
            enabled = false;
        }
    }
}
