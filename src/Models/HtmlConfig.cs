/*
 * Keeps the settings for HTML generation as observable sections and re-raises every section's
 * change notifications on the config itself under dotted names. The constructor subscribes to the
 * initial section instances. The overrides move those subscriptions when a section property is
 * replaced: the outgoing instance is detached before assignment and the incoming one is attached
 * after it. The handlers find the property holding the sender by reflection. WebpOptions is not an
 * ObservableObject, so changes to it are not forwarded.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

public partial class HtmlConfig : ObservableObject
{
    [ObservableProperty]
    private MainHtmlSetup htmlSetup = new();

    [ObservableProperty]
    private Main mainColors = new();

    [ObservableProperty]
    private Buttons buttons = new();

    [ObservableProperty]
    private Forms forms = new();
    
    [ObservableProperty]
    private LoaderSetup loader = new();

    [ObservableProperty]
    private FlyoutMenu flyoutMenu = new();

    [ObservableProperty]
    private MyTooltips myTooltips = new();

    [ObservableProperty]
    private HtmlReplacements userHtml = new();
    
    [ObservableProperty]
    private PresetGroup presets = new();
    
    [ObservableProperty]
    private FlyoutSizes flyoutSizes = new();

    [ObservableProperty]
    private WebpOptions webpOptions = new();
    
    /// <summary>
    /// These five strings start as prompt text; being strings, they pass through the overrides
    /// without any subscription change.
    /// </summary>
    [ObservableProperty]
    private string selectedColorTheme = "Select Color Sheme";
    
    [ObservableProperty]
    private string selectedSavedPreset = "Select Saved Preset";
    
    [ObservableProperty]
    private string selectedMenuPos = "Select Menu Position";
    
    [ObservableProperty]
    private string selectedAnimEasing = "Select Easing";
    
    [ObservableProperty]
    private string selectedFlyOutFrom = "Select Flyout Start Position";

    /// <summary>
    /// Handlers attach to the section instances created here; a section assigned later (a preset,
    /// a loaded project) is attached by OnPropertyChanged below.
    /// </summary>
    public HtmlConfig()
    {
        HtmlSetup.PropertyChanging += ChildChanging;
        MainColors.PropertyChanging += ChildChanging;
        Buttons.PropertyChanging += ChildChanging;
        Forms.PropertyChanging += ChildChanging;
        Loader.PropertyChanging += ChildChanging;
        FlyoutMenu.PropertyChanging += ChildChanging;
        MyTooltips.PropertyChanging += ChildChanging;
        UserHtml.PropertyChanging += ChildChanging;
        Presets.PropertyChanging += ChildChanging;
        FlyoutSizes.PropertyChanging += ChildChanging;

        HtmlSetup.PropertyChanged += ChildChanged;
        MainColors.PropertyChanged += ChildChanged;
        Buttons.PropertyChanged += ChildChanged;
        Forms.PropertyChanged += ChildChanged;
        Loader.PropertyChanged += ChildChanged;
        FlyoutMenu.PropertyChanged += ChildChanged;
        MyTooltips.PropertyChanged += ChildChanged;
        UserHtml.PropertyChanged += ChildChanged;
        Presets.PropertyChanged += ChildChanged;
        FlyoutSizes.PropertyChanged += ChildChanged;
    }

    /// <summary>
    /// Runs before the generated setter stores the new value, so reflection still reads the
    /// outgoing section. Forwarded names such as "Buttons.X" match no property, so GetProperty
    /// returns null and nothing is detached.
    /// </summary>
    protected override void OnPropertyChanging(global::System.ComponentModel.PropertyChangingEventArgs e)
    {
        // The section about to be replaced stops forwarding.
        if (GetType().GetProperty(e.PropertyName ?? "")?.GetValue(this) is ObservableObject old)
        {
            old.PropertyChanging -= ChildChanging;
            old.PropertyChanged -= ChildChanged;
        }
        base.OnPropertyChanging(e);
    }
    /// <summary>
    /// Runs after the new value is stored, so the lookup yields the incoming section. For a dotted
    /// forwarded name or a string property the check fails and nothing is attached.
    /// </summary>
    protected override void OnPropertyChanged(global::System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (GetType().GetProperty(e.PropertyName ?? "")?.GetValue(this) is ObservableObject section)
        {
            section.PropertyChanging += ChildChanging;
            section.PropertyChanged += ChildChanged;
        }
        base.OnPropertyChanged(e);
    }

    private void ChildChanging(object? sender, global::System.ComponentModel.PropertyChangingEventArgs e)
    {
        // Scans every public property and compares each current value with the sender by
        // reference. A sender that no property holds any longer is ignored.
        var property = GetType().GetProperties().FirstOrDefault(p => p.GetValue(this) == sender);
        if (property != null)
        {
            // A change to AnimSpeed on the HtmlSetup section is raised here as
            // "HtmlSetup.AnimSpeed".
            var propertyPath = property.Name + "." + e.PropertyName;
            OnPropertyChanging(new global::System.ComponentModel.PropertyChangingEventArgs(propertyPath));
        }
    }
    private void ChildChanged(object? sender, global::System.ComponentModel.PropertyChangedEventArgs e)
    {
        var property = GetType().GetProperties().FirstOrDefault(p => p.GetValue(this) == sender);
        if (property != null)
        {
            var propertyPath = property.Name + "." + e.PropertyName;
            OnPropertyChanged(new global::System.ComponentModel.PropertyChangedEventArgs(propertyPath));
        }
    }
}

/// <summary>Whether the WebP conversion runs and from which folder.</summary>
public class WebpOptions
{
    public bool CreateWebP { get; set; }
    public string SourcePath { get; set; } = string.Empty;
    /// <summary>
    /// True for any non-empty SourcePath, so a whitespace-only path counts as set.
    /// </summary>
    public bool HasSourcePath => !string.IsNullOrEmpty(SourcePath);
}
