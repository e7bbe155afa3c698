/*
 * Holds one project's settings as observable properties with starting values, so bound views are
 * notified when any of them changes. The toolkit generates each partial property's body, which
 * raises PropertyChanged after a new value is stored. A new instance is ready to use because every
 * default comes from an initializer.
 */
using System.IO;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

public partial class ProjectConfig : ObservableObject
{
    /// <summary>
    /// Nothing is set here; every default comes from the property initializers below.
    /// </summary>
    public ProjectConfig()
    {
    }

    /// <summary>
    /// No initializer, so the name is null until something assigns it.
    /// </summary>
    [ObservableProperty]
    public partial string ProjectName { get; set; }

    /// <summary>
    /// Defaults to an "AldeZa" folder inside the user's profile, for example /home/user/AldeZa when
    /// the profile is /home/user.
    /// </summary>
    [ObservableProperty]
    public partial string ProjectRootFolder { get; set; } = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "AldeZa");

    [ObservableProperty]
    public partial string ServerAddress { get; set; } = "http://localhost:3000";

    /// <summary>
    /// A string token rather than a bool records the choice, starting as "rbFromCdn".
    /// </summary>
    [ObservableProperty]
    public partial string UseCdnOrNpm { get; set; } = "rbFromCdn";

    /// <summary>
    /// Get-only and not generated, so the manager instance cannot be swapped and raises no change
    /// notification of its own here.
    /// </summary>
    public MenuItemManager MenuItems { get; } = new();

    [ObservableProperty]
    public partial bool UseNodeServer { get; set; } = false;

    [ObservableProperty]
    public partial bool IsNodeInstalled { get; set; } = false;
    
    [ObservableProperty]
    public partial bool IncLightSliders { get; set; } = true;

    [ObservableProperty]
    public partial bool IncExposureSlider { get; set; } = true;

    [ObservableProperty]
    public partial bool IncMappingSetup { get; set; } = true;

    [ObservableProperty]
    public partial bool IncMatSetup { get; set; } = true;

    [ObservableProperty]
    public partial bool AddAnimations { get; set; } = true;

    [ObservableProperty]
    public partial bool IncCameraPoints { get; set; } = true;

    [ObservableProperty]
    public partial bool IncSceneCameras { get; set; } = true;

    [ObservableProperty]
    public partial bool IncHelp { get; set; } = false;

    [ObservableProperty]
    public partial bool AddLightHelper { get; set; } = false;

    [ObservableProperty]
    public partial bool AddObjectHelper { get; set; } = false;

    [ObservableProperty]
    public partial bool AddAxisHelper { get; set; } = false;

    [ObservableProperty]
    public partial bool AddCameraHelper { get; set; } = false;

    [ObservableProperty]
    public partial bool AddGrid { get; set; } = true;

    [ObservableProperty]
    public partial double LightHelperSize { get; set; } = 1;

    [ObservableProperty]
    public partial double ArrowHelperSize { get; set; } = 1;

    /// <summary>
    /// Starts as a 10-unit grid with 10 divisions.
    /// </summary>
    [ObservableProperty]
    public partial double GridSize { get; set; } = 10;

    [ObservableProperty]
    public partial double GridDivisions { get; set; } = 10;
    
    /// <summary>
    /// Parsed from the named colour "White".
    /// </summary>
    [ObservableProperty]
    public partial Color SetHelpersColor { get; set; } = Avalonia.Media.Color.Parse("White");

    [ObservableProperty]
    public partial bool AddRemoveAllHtml { get; set; } = true;

    [ObservableProperty]
    public partial bool IncSceneExport { get; set; } = false;

    [ObservableProperty]
    public partial bool IncLoader { get; set; } = true;

    [ObservableProperty]
    public partial bool IncLogo { get; set; } = true;

    [ObservableProperty]
    public partial bool IncFullScreenButton { get; set; } = true;

    [ObservableProperty]
    public partial bool IncCopyright { get; set; } = true;

    [ObservableProperty]
    public partial bool IncFavicon { get; set; } = true;

    [ObservableProperty]
    public partial bool ArrowHelperRayCast { get; set; } = true;

    [ObservableProperty]
    public partial bool AddStats { get; set; } = true;
    
    /// <summary>
    /// Each configuration gets its own SceneStats instance; assigning a new one raises a change
    /// notification.
    /// </summary>
    [ObservableProperty]
    public partial SceneStats SceneStats { get; set; } = new SceneStats();
}
