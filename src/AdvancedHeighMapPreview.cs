/*
 * Shows a top-down biome preview of the terrain around a followed transform in the top-right
 * corner of the debug GUI. Update turns the transform's position into terrain units and calls
 * UpdateTexture when the slider scale changes, when no texture exists yet, or when the position
 * has moved farther than DistanceBeforeUpdate from the last generated centre. UpdateTexture checks
 * the height map, its generator and its global noises, then fills a HeightMapBiomeContainer
 * centred on that position and writes it into PreviewTexture. OnGUI draws the texture, a scale
 * slider and a heading marker. Update and OnGUI do nothing while DebugGUIProcessor.DrawGUI is
 * false.
 */
using UnityEngine;
using TerrainEngine;

public class AdvancedHeighMapPreview : MonoBehaviour
{
	public AdvancedHeightMap HeightMap;
	public HeightMapBiomeContainer HeightMapBiome;
	public LibNoise.IModule Noises;
	public VoxelTypeOuput VoxelOutput;
	public Transform ToFollow;
	public Texture2D PreviewTexture;
	public float DistanceBeforeUpdate;
	public Vector2 RectSize = new Vector2(100, 100);
	public float RectScale = 2;
	public float PreviewScale = 1;
	public string ErrorMessage = string.Empty;
	public float MinScale = 0.1f;
	public float MaxScale = 2000;
	private Vector3 Position;
	private Vector3 LastPosition;
	private float LastScale;
	void Start()
	{
		if (this.ToFollow == null)
		{
			Debug.LogError(this + " ToFollow field is empty");
			return;
		}
	}
	void OnGUI()
	{
		if (!DebugGUIProcessor.DrawGUI)
			return;
		if (this.PreviewTexture != null)
		{
			// The rect is RectSize times RectScale and sits 30 pixels from the right and top
			// edges. With 100x100 at scale 2, it is 200x200 at x = Screen.width - 230.
			Rect rect = new Rect(Screen.width - this.RectSize.x * this.RectScale - 30, 30, this.RectSize.x * this.RectScale, this.RectSize.y * this.RectScale);
			GUI.DrawTexture(rect, this.PreviewTexture);
			this.PreviewScale = GUI.HorizontalSlider(new Rect(rect.x, rect.y + rect.height, rect.width, 20), this.PreviewScale, this.MinScale, this.MaxScale);
			// The rotation lasts for the rest of this OnGUI call, so only the marker drawn after
			// it turns with the followed transform's yaw.
			GUIUtility.RotateAroundPivot(this.ToFollow.eulerAngles.y - 90, new Vector2(rect.x + rect.width / 2, rect.y + rect.height / 2));
			GUI.color = Color.black;
			GUI.Toggle(new Rect(rect.x + rect.width / 2 - 10, rect.y + rect.height / 2 - 10, 50, 20), false, "===");
		}
	}
	public void UpdateTexture()
	{
		if (this.HeightMap == null)
		{
			this.ErrorMessage = "No HeightMap";
			return;
		}
		if (this.HeightMap.Gen == null)
		{
			this.ErrorMessage = "No Generator on HeightMap";
			return;
		}
		if (this.HeightMap.Gen.GlobalNoises == null)
		{
			this.ErrorMessage = "No GlobalNoise on HeightMap Generator";
			return;
		}
		if (this.PreviewTexture == null)
			this.PreviewTexture = new Texture2D((int)this.RectSize.x, (int)this.RectSize.y);
		if (this.Noises == null)
			this.HeightMap.Gen.GetMainNoises(ref this.Noises, ref this.VoxelOutput);

		// Larger preview scales cover more ground, so the preview needs more movement before it
		// regenerates. With width 100 and scale 1, the result is 100/6 ≈ 16.7 and is raised to 30.
		// With scale 10, it is 1000/33 ≈ 30.3.
		this.DistanceBeforeUpdate = (this.PreviewTexture.width * this.PreviewScale) / (3 + this.PreviewScale * 3);
		if (this.DistanceBeforeUpdate < 30)
			this.DistanceBeforeUpdate = 30;

		// Update measures movement from this stored centre.
		this.LastPosition = this.Position;

		if (this.HeightMapBiome == null)
			this.HeightMapBiome = new HeightMapBiomeContainer();
		this.HeightMapBiome.Init(this.PreviewTexture.width);
		this.HeightMapBiome.CenterX = this.Position.x;
		this.HeightMapBiome.CenterZ = this.Position.z;
		this.HeightMapBiome.Scale = this.PreviewScale;
		this.HeightMapBiome.Generate(this.Noises, this.HeightMap.GetBiomeColor, false);
		if (this.HeightMap.Gen.PostProcess != null)
			this.HeightMap.Gen.PostProcess.Process(this.HeightMapBiome.Biomes, this.HeightMapBiome);
		this.HeightMapBiome.ConvertToHeightMapTexture(ref this.PreviewTexture);
	}
	void Update()
	{
		if (this.ToFollow == null)
			return;
		if (!DebugGUIProcessor.DrawGUI)
			return;
		if (TerrainManager.Instance == null || !TerrainManager.Instance.isInited)
			return;
		if (this.HeightMap == null)
			return;
		// Dividing by the terrain scale puts the position in the same units as the generator
		// coordinates.
		this.Position = this.ToFollow.position / TerrainManager.Instance.Informations.Scale;
		// LastScale starts at 0 while PreviewScale starts at 1, so the first eligible Update
		// always regenerates.
		if (this.PreviewScale != this.LastScale || this.PreviewTexture == null)
		{
			this.LastScale = this.PreviewScale;
			this.UpdateTexture();
		}
		else if (this.PreviewTexture != null && Vector3.Distance(this.LastPosition, this.Position) > this.DistanceBeforeUpdate)
			this.UpdateTexture();
	}
}
