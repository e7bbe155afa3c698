namespace AldeZa.Models;

/// <summary>
/// The user's preferences, stored in the settings file; the *Setting flags are the defaults a
/// new project, scene, model and camera views start from.
/// </summary>
public class UserSettings
{
    public bool AreTooltipsEnabled { get; set; } = true;
    /// <summary>"System", "Light" or "Dark".</summary>
    public string Theme { get; set; } = "System";
    public int WindowWidth { get; set; } = 1400;
    public int WindowHeight { get; set; } = 900;
    public bool FixedPanelPosition { get; set; }
    /// <summary>Index into HTMLSetupViewModel.HtmlMenuPos.</summary>
    public int HtmlMenuPosSetting { get; set; }
    /// <summary>Index into HTMLSetupViewModel.ThemePicker.</summary>
    public int ThemePickerSetting { get; set; }
    public string StartPageTextBox { get; set; } = string.Empty;
    public bool MinifyCodeOnFtpExport { get; set; }
    public bool AcceptAllFtpCertificates { get; set; }

    /// <summary>
    /// The *Setting flags default on, except RemoveGlobalImg, CreatePlane, UseAdvConn,
    /// SpriteUnlited and EnableAR, which default off.
    /// </summary>
    public bool AddGridSetting { get; set; } = true;
    public bool AddStatsSetting { get; set; } = true;
    public bool AddArrowHelperSetting { get; set; } = true;
    public bool AddAllHtmlSetting { get; set; } = true;
    public bool UseCullingSetting { get; set; } = true;
    public bool RemoveGlobalImgSetting { get; set; }
    public bool RaycastLimitedObjSetting { get; set; } = true;
    public bool CastShadowsObjSetting { get; set; } = true;
    public bool AddMissingUvObjSetting { get; set; } = true;
    public bool CreatePlaneSetting { get; set; }
    public bool UseAdvConnSetting { get; set; }
    public bool SpriteUnlitedSetting { get; set; }
    public bool EnableARSetting { get; set; }
}

/// <summary>Copies the user's default flags onto a new configuration.</summary>
public static class UserSettingsMapper
{
    /// <summary>
    /// Each Apply method overwrites the target fields. Apply it to a new configuration before the
    /// user edits it, never after. Settings not named in these methods never reach a configuration.
    /// </summary>
    public static void ApplyToProject(UserSettings s, ProjectConfig c)
    {
        c.AddGrid = s.AddGridSetting;
        c.AddStats = s.AddStatsSetting;
        // The names differ: AddArrowHelperSetting sets ArrowHelperRayCast, and AddAllHtmlSetting
        // sets AddRemoveAllHtml.
        c.ArrowHelperRayCast = s.AddArrowHelperSetting;
        c.AddRemoveAllHtml = s.AddAllHtmlSetting;
    }

    public static void ApplyToScene(UserSettings s, SceneConfig c)
    {
        // EnableAR is the only scene default. ArVr must be non-null.
        c.ArVr.EnableAR = s.EnableARSetting;
    }

    public static void ApplyToModel(UserSettings s, ModelConfig c)
    {
        c.UseCulling = s.UseCullingSetting;
        // RemoveGlobalImgSetting maps to RemoveGlobalToo.
        c.RemoveGlobalToo = s.RemoveGlobalImgSetting;
        c.RaycastLimited = s.RaycastLimitedObjSetting;
        // Only cast shadows has a default here; ReceiveShadows keeps the configuration's own
        // value.
        c.CastShadows = s.CastShadowsObjSetting;
        c.AddMissingUv = s.AddMissingUvObjSetting;
        // GroundPlane must be non-null.
        c.GroundPlane.CreateGroundPlane = s.CreatePlaneSetting;
    }

    public static void ApplyToCameraPoints(UserSettings s, CamPointConfig c)
    {
        c.AdvConnectionData.UseAdvConn = s.UseAdvConnSetting;
        // SpriteUnlitedSetting maps to TweenMeta.SpriteUnlitOrNot.
        c.TweenMeta.SpriteUnlitOrNot = s.SpriteUnlitedSetting;
    }
}
