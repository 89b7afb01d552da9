/*
 * Applies one of five graphics profiles. Apply scales the screen size captured by Initialize, maps
 * the profile onto Unity's quality level, shader LOD and fog, then copies the profile into
 * CurrentSettings. Initialize must run first, because it records the full screen size and finds
 * the selector component that the lifecycle calls forward to. Entering game mode applies the
 * selector's chosen quality. ReInitialize and leaving game mode never apply anything below
 * QL_Middle.
 */
using UnityEngine;

/** 
 * Manage graphic settings for the game engine.
 */
public class GFXQuality : MonoBehaviour
{
	/// <summary>
	/// Lower values mean higher quality: QL_Ultra is 0 and QL_VeryLow is 4.
	/// </summary>
	public enum EQualityLevel
	{
		QL_Ultra,
		QL_High,
		QL_Middle,
		QL_Low,
		QL_VeryLow,
	}

	[System.Serializable]
	public class Settings
	{
		/// <summary>
		/// -1 means no profile has been applied yet; Initialize resets both levels to -1.
		/// </summary>
		public int					Level					= -1;
		public int                  CorrectFxLevel          = -1;
		public float				ResolutionScale			= 1.0f;
		public EQualityLevel        MaterialQuality;
		public bool					HideDecorationLayer;
		public bool					Fog						= true;
		public float				BoostParticleRate		= 0.6f;

        public void CopyFrom(Settings src)
        {
            Level = src.Level;
            CorrectFxLevel = src.CorrectFxLevel;
            ResolutionScale = src.ResolutionScale;
            MaterialQuality = src.MaterialQuality;
            HideDecorationLayer = src.HideDecorationLayer;
            Fog = src.Fog;
            BoostParticleRate = src.BoostParticleRate;
        }
	}

    // Quality Settings
    Settings CurrentSettings = new Settings();
    /// <summary>
    /// Indexed by the EQualityLevel value, so element 0 is the Ultra profile and element 4 is the
    /// VeryLow profile.
    /// </summary>
    public Settings[]   SettingsGroup = new Settings[5];
    public EQualityLevel CurrentLevel { get { return ( EQualityLevel )CurrentSettings.Level; } }
    public EQualityLevel CurrentCorrectFxLevel { get { return (EQualityLevel)CurrentSettings.CorrectFxLevel; } }
    public Settings CurSetting { get { return CurrentSettings; } }
	
	private bool				bFullScreen;
    private bool                bGameMode;
	private GameObject			CachedGO;
	private float				FullDPI;
	private int					FullHeight;
	private int					FullWidth;
	private GFXQualitySelector	Selector;

	public float ScreenDPI { get { return FullDPI; } }
	public int ScreenHeight { get { return FullHeight; } }
	public int ScreenWidth { get { return FullWidth; } }
    private static GFXQuality instance;
    public static GFXQuality Instance { get { return instance; } }
	private void _ApplyHideDecorationLayer(bool bHide)
	{
	}

	public void Apply(EQualityLevel Quality)
	{
        Apply(SettingsGroup[(int)Quality]);
    }
    private void Apply(Settings InSettings)
    {
        // This scales the size recorded by Initialize, not the current screen size, so repeated
        // calls don't shrink the resolution cumulatively; for example, 1920x1080 at scale 0.75
        // gives 1440x810.
        int Width = Mathf.RoundToInt(FullWidth * InSettings.ResolutionScale);
        int Height = Mathf.RoundToInt(FullHeight * InSettings.ResolutionScale);
        Screen.SetResolution(Width, Height, bFullScreen);

        // Inverts the level for Unity's quality index: Level 0 maps to index 4, and Level 3 maps
        // to index 1. Passing false skips applying expensive changes such as anti-aliasing.
        QualitySettings.SetQualityLevel(4 - InSettings.Level, false);
        // Low and VeryLow material quality cap shader LOD at 50, and every other level caps it at
        // 500, so subshaders above the cap fall back.
        Shader.globalMaximumLOD = InSettings.MaterialQuality >= EQualityLevel.QL_Low ? 50 : 500;
        _ApplyHideDecorationLayer(InSettings.HideDecorationLayer);
        RenderSettings.fog = InSettings.Fog;

        CurrentSettings.CopyFrom(InSettings);
    }

    public void ApplyCorrectLevelValue(EQualityLevel quality)
    {
        CurrentSettings.CorrectFxLevel = (int)quality;
    }

    public void ApplyLayerCullingSetting()
    {
        _ApplyHideDecorationLayer(CurrentSettings.HideDecorationLayer);
    }

	public void Initialize()
	{
		CachedGO		= this.gameObject;
        // If the object has no Android selector, Selector stays null, and ReInitialize and the
        // game-mode calls apply no profile.
        Selector        = CachedGO.GetComponent<GFXQualitySelector_Android> ();

		FullWidth		= Screen.width;
		FullHeight		= Screen.height;
		FullDPI			= Screen.dpi;
		bFullScreen		= Screen.fullScreen;
        bGameMode       = false;
        CurrentSettings.Level = -1;
        CurrentSettings.CorrectFxLevel = -1;
		ReInitialize();
    }

	public void OnAppPause(bool bPause)
	{
		if(Selector != null)
		{
			Selector.OnAppPause(bPause);
		}
	}

	public void OnEnterGameMode()
	{
		if(Selector != null)
		{
			Selector.OnEnterGameMode();
            Apply(Selector.InitQuality);
            // This runs after Apply because Apply's CopyFrom overwrites CorrectFxLevel with the
            // profile's value.
            ApplyCorrectLevelValue(Selector.InitCorrentQuality);
        }
        bGameMode = true;
    }

	public void OnExitGameMode()
	{
        bGameMode = false;
		if(Selector != null)
		{
			Selector.OnExitGameMode(CurrentSettings);
            // Selector.OnExitGameMode may change CurrentSettings first; a resulting Level of 3
            // (Low) or 4 (VeryLow) is raised to QL_Middle, and other levels are reapplied as they
            // are.
            if (CurrentSettings.Level > (int)EQualityLevel.QL_Middle)
            {
                Apply(EQualityLevel.QL_Middle);
            }
            else
            {
                Apply((EQualityLevel)CurSetting.Level);
            }

            ApplyCorrectLevelValue(Selector.InitCorrentQuality);
        }
    }

	public void ReInitialize()
	{
		if(Selector != null)
        {
			Selector.Initialize();
            // For example, QL_High (1) is applied unchanged, while QL_Low (3) is raised to
            // QL_Middle.
            if (Selector.InitQuality < EQualityLevel.QL_Middle)
            {
                Apply ( Selector.InitQuality );
            }
            else
            {
                Apply ( EQualityLevel.QL_Middle );
            }
            ApplyCorrectLevelValue( Selector.InitCorrentQuality );
        }
    }

	public void Tick()
	{
		if(Selector != null)
        {
			Selector.Tick();
        }
    }
}
