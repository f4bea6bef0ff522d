/*
 * Singleton settings asset that keeps one shader keyword enabled, named after a PostProcessQuality
 * value, to select the outline render resolution. Game-session events drive it: each resolution
 * change recomputes both the highest quality the screen supports and the effective quality clamped
 * by the user's maximum, and loading settings reapplies that maximum. The static PP_Quality
 * records which keyword is currently on. ChangePostProcessQuality is the only method that swaps
 * keywords, so PP_Quality must name the enabled keyword.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GraphicsSettings", menuName = "Settings/GraphicsSettings", order = 1)]
public class GraphicsSettings : ScriptableObject, ISerializationCallbackReceiver
{
	public enum PostProcessQuality
	{
		None,
		RES_800x450,
		RES_1024x576,
		RES_1280x720,
		RES_1600x900,
		RES_1920x1080
	}

	[SerializeField, HideInInspector]
	public PostProcessQuality _MaximumOutlineRes = PostProcessQuality.RES_1920x1080;

	private static GraphicsSettings _Instance;
	public static GraphicsSettings Instance {
		get {
			if (!_Instance)
				_Instance = Resources.Load<GraphicsSettings>("ScriptableObjects/Settings/GraphicsSettings");
			return _Instance;
		}
	}

	public PostProcessQuality MaximumOutlineRes {
		get => _MaximumOutlineRes;
		set {
			// Compares against the applied quality, not the stored maximum, and then applies
			// whichever is lower in enum order: the new maximum or the screen's quality. E.g.
			// setting RES_1920x1080 on a 1280-wide screen applies RES_1280x720. Before any
			// ResolutionChanged event, Screen_PP_Quality is None, so None is applied.
			if (value != PP_Quality)
			{
				ChangePostProcessQuality((PostProcessQuality)Mathf.Min((int)value, (int)Screen_PP_Quality));
			}
			_MaximumOutlineRes = value;
		}
	}

	public static PostProcessQuality Screen_PP_Quality { get; private set; }
	public static Vector2Int CurrentResolution { get; private set; } = new Vector2Int(1920, 1080);
	public static PostProcessQuality PP_Quality { get; private set; } = PostProcessQuality.RES_1920x1080;



	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	private static void OnGameLoad()
	{
		// Runs after the first scene loads and reads Instance, so the asset must exist at the
		// Resources path by then.
		EventSystem.Connect(Game.GameSession, "ResolutionChanged", Instance.OnResolutionChanged);
		EventSystem.Connect(Game.GameSession, "SettingsLoaded", Instance.OnSettingsLoaded);
	}

	private void OnSettingsLoaded(EventData obj)
	{
		ChangePostProcessQuality(MaximumOutlineRes);
	}

	private void OnResolutionChanged(EventData obj)
	{
		ResolutionEventData data = obj as ResolutionEventData;
		CurrentResolution = data.NewRes;
		// Stores the quality the screen alone supports, ignoring the user maximum, so the
		// MaximumOutlineRes setter can clamp against it later.
		Screen_PP_Quality = GetBestQualityFromResolution(data.NewRes, false);
		ChangePostProcessQuality(GetBestQualityFromResolution(data.NewRes, true));
	}

	private PostProcessQuality GetBestQualityFromResolution(Vector2Int resolution, bool clampToMax)
	{
		PostProcessQuality quality;
		// Tests tiers from lowest to highest and takes the first whose width covers resolution.x
		// or, when clamping, whose tier equals the maximum. E.g. width 1920 with maximum
		// RES_1280x720 fails the 800 and 1024 tiers and stops at RES_1280x720. A maximum of None
		// or RES_1920x1080 never clamps.
		if (resolution.x <= 800 || (clampToMax && MaximumOutlineRes == PostProcessQuality.RES_800x450))
			quality = PostProcessQuality.RES_800x450;
		else if (resolution.x <= 1024 || (clampToMax && MaximumOutlineRes == PostProcessQuality.RES_1024x576))
			quality = PostProcessQuality.RES_1024x576;
		else if (resolution.x <= 1280 || (clampToMax && MaximumOutlineRes == PostProcessQuality.RES_1280x720))
			quality = PostProcessQuality.RES_1280x720;
		else if (resolution.x <= 1600 || (clampToMax && MaximumOutlineRes == PostProcessQuality.RES_1600x900))
			quality = PostProcessQuality.RES_1600x900;
		else
			quality = PostProcessQuality.RES_1920x1080;
		return quality;
	}

	public static Vector2Int GetBestResolutionFromQuality(PostProcessQuality quality)
	{
		switch (quality)
		{
			case PostProcessQuality.RES_800x450:
				return new Vector2Int(800, 450);
			case PostProcessQuality.RES_1024x576:
				return new Vector2Int(1024, 576);
			case PostProcessQuality.RES_1280x720:
				return new Vector2Int(1280, 720);
			case PostProcessQuality.RES_1600x900:
				return new Vector2Int(1600, 900);
			case PostProcessQuality.RES_1920x1080:
				return new Vector2Int(1920, 1080);
			default:
				return new Vector2Int(1920, 1080);
		}
	}

	public static Vector2Int GetBestOutlineResolution()
	{
		return GetBestResolutionFromQuality(PP_Quality);
	}

	private static void ChangePostProcessQuality(PostProcessQuality quality)
	{
		// Turns off the keyword for the quality being replaced before turning on the new one;
		// PP_Quality is updated afterwards so it still names the old keyword here.
		Shader.DisableKeyword(PP_Quality.ToString());
		Shader.EnableKeyword(quality.ToString());
		PP_Quality = quality;
	}

	public void OnBeforeSerialize()
	{

	}

	public void OnAfterDeserialize()
	{

	}
}
