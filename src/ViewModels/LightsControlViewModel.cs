/*
 * Backs a dialog that edits one light, either a new one or one already in the current lights
 * config. CurrentLight is the light being edited and IsNew tells which case applies; for an
 * existing light, OrigLightBackup is what Cancel puts back. Save and Cancel record a close reason
 * and close HostWindow, and its Closing handler acts on that reason, clears the editor and raises
 * RequestReload. Spot-map image files are registered under a key built from the light's Id, and
 * deleting a replaced file of an edited light waits until SaveLight.
 */
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace AldeZa.ViewModels
{
  public partial class LightsControlViewModel : ViewModelBase
  {
    private readonly AppState _appState;
    private readonly IProjectCreator _projectCreator;
    private readonly ILightsCreator _lightsCreator;

    /// <summary>
    /// Tells the Closing handler which command closed the window. A close by any other route leaves
    /// None, so nothing is reverted, but the editor is still cleared.
    /// </summary>
    private enum CloseReason { None, Save, Cancel }
    private CloseReason _closeReason = CloseReason.None;
    /// <summary>
    /// Stays true from the start of the Closing handler until after ClearEditor has finished.
    /// </summary>
    public bool IsClosing = false;

    public event Action? RequestReload;
    /// <summary>
    /// The view supplies this; LightDataFromBrowser parses the string it returns.
    /// </summary>
    public Func<Task<string>>? RequestLightData { get; set; } // hook for the View

    [ObservableProperty] private string title = "Lights";
    [ObservableProperty] private Bitmap? spotMapImg;
    public bool ShowLightManipulateButtons { get; set; } = false;
    /// <summary>
    /// These depend on SelectedLight, so OnSelectedLightChanged raises their change notifications.
    /// </summary>
    public bool ShowPosition => SelectedLight is "Spot Light" or "Point Light" or "Directional Light" or "Rectangular Light";
    public bool ShowTarget => SelectedLight is "Spot Light" or "Directional Light" or "Rectangular Light";

    [ObservableProperty] private ILight? currentLight;
    /// <summary>
    /// Each typed view is null unless CurrentLight is of that type.
    /// </summary>
    public SpotLight? SpotLight => CurrentLight as SpotLight;
    public PointLight? PointLight => CurrentLight as PointLight;
    public DirectionalLight? DirectionalLight => CurrentLight as DirectionalLight;
    public RectangularLight? RectangularLight => CurrentLight as RectangularLight;
    public AmbientLight? AmbientLight => CurrentLight as AmbientLight;
    public HemisphereLight? HemisphereLight => CurrentLight as HemisphereLight;
    public IHasPosition? CurrentLightPosition => CurrentLight as IHasPosition;
    public IHasTarget? CurrentLightTarget => CurrentLight as IHasTarget;
    /// <summary>
    /// On Cancel of an existing light, this object replaces the edited one in AllLights.
    /// </summary>
    [ObservableProperty] private ILight? origLightBackup;

    [ObservableProperty] private string selectedLight = string.Empty;
    [ObservableProperty] private bool isNew = false;

    public static bool AreTooltipsEnabled
      => SettingsManager.CurrentSettings.UserSettings.AreTooltipsEnabled;

    public AppState AppState => _appState;

    public LightsControlViewModel(AppState appState, IProjectCreator projectCreator, ILightsCreator lightsCreator)
    {
      _appState = appState; 
      _projectCreator = projectCreator;
      _lightsCreator = lightsCreator;
    }

    private Avalonia.Controls.Window? _hostWindow;
    /// <summary>
    /// The setter moves the Closing subscription from the old window to the new one, so assigning
    /// the same window again never subscribes the handler twice.
    /// </summary>
    public Avalonia.Controls.Window? HostWindow
    {
      get => _hostWindow;
      set
      {
        if (_hostWindow == value) return;
        _hostWindow?.Closing -= HostWindow_Closing;
        _hostWindow = value;
        _hostWindow?.Closing += HostWindow_Closing;
      }
    }

    [RelayCommand]
    private async Task LoadSpotMapImg()
    {
      var provider = App.TopLevel?.StorageProvider;
      // Does nothing unless the current light is a SpotLight and a storage provider is available.
      if (provider == null || SpotLight == null) return;

      var files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
      {
        Title = "Open Image",
        AllowMultiple = false,
        SuggestedStartLocation = await provider.TryGetWellKnownFolderAsync(WellKnownFolder.Pictures),
        FileTypeFilter = [
          new FilePickerFileType("Select Environment Image") {
            Patterns = ["*.bmp", "*.jpg", "*.png", "*.hdr", "*.hdri", "*.exr", "*.gif"]
          }, FilePickerFileTypes.All
        ]
      });

      if (files is null || files.Count == 0) return;
      var file = files[0];
      var oldPath = SpotLight.SpotImgPath.Path;
      var sourcePath = file.TryGetLocalPath();
      if (string.IsNullOrEmpty(sourcePath))
        return;

      var ext = Path.GetExtension(sourcePath)?.TrimStart('.').ToLowerInvariant() ?? "";
      // The key is built from the first six characters of the Id, so an Id string starting
      // "a1b2c3" gives "spotLightMap_a1b2c3".
      var cacheKey = "spotLightMap_" + CurrentLight!.Id.ToString()[..6];

      try
      {
        // Delete old file using same key only; an edited light's file goes when it is stored, as
        // Cancel puts the light back with it
        if (IsNew && !string.IsNullOrEmpty(oldPath) && File.Exists(oldPath)
            && !EnvMapHelper.IsFileInUse(oldPath, cacheKey))
        {
          _projectCreator.FileDelete(oldPath, ProjectCreator.FoldersToCopy[4]);
        }

        // Register new file
        SpotLight.SpotImgPath.Path = sourcePath;
        EnvMapHelper.RegisterSpotMap(cacheKey, sourcePath);
        // HDR and EXR files get a generated 200x150 preview instead of being decoded directly as a
        // Bitmap. The preview it replaces is disposed.
        var shown = SpotMapImg;
        // The old preview is disposed only after the new one is assigned, so the binding never
        // holds a disposed bitmap.
        SpotMapImg = ext is "hdri" or "hdr" or "exr"
          ? PreviewImageHelper.CreatePrevImgHdrExr(ext, 200, 150)
          : new Bitmap(sourcePath);
        shown?.Dispose();
      }
      catch (Exception ex)
      {
        // A failure in deleting, registering or decoding lands here, and by then the light's path
        // may already point to the new file.
        await DialogHelper.ShowMessage(
          "Cannot read file from disk. Original error: " + ex.Message,
          "Error Loading Env Map");
      }
    }

    [RelayCommand]
    private async Task RemoveSpotMapImg()
    {
      var oldPath = SpotLight?.SpotImgPath.Path;
      if (oldPath != null && !string.IsNullOrEmpty(oldPath))
      {
        // Delete file only if not in use by another light (an edited light's, when it is stored)
        var cacheKey = "spotLightMap_" + CurrentLight!.Id.ToString()[..6];
        // Only a new light's file is deleted here; for an edited light, SaveLight deletes it.
        if (IsNew && !EnvMapHelper.IsFileInUse(oldPath, cacheKey))
        {
          _projectCreator.FileDelete(oldPath, ProjectCreator.FoldersToCopy[4]);
        }

        SpotLight!.SpotImgPath.Path = string.Empty;
        EnvMapHelper.UnregisterSpotMap(cacheKey);
        SpotMapImg?.Dispose();
        SpotMapImg = null;
      }
    }

    /// <summary>
    /// E.Cancel is never set, so the window closes whatever this handler does after its await.
    /// </summary>
    private async void HostWindow_Closing(object? sender, CancelEventArgs e)
    {
      IsClosing = true;

      if (_closeReason == CloseReason.Save)
      {
        // nothing to revert
      }
      else if (_closeReason == CloseReason.Cancel)
      {
        // A new light is only added to AllLights by SaveLight, so dropping the reference discards
        // it.
        if (IsNew)
        {
          SpotMapImg = null;
          CurrentLight = null;
          IsNew = false;
        }
        else if (OrigLightBackup != null)
        {
          // Edits were made in place on CurrentLight, so the backup goes back at the same index to
          // discard them.
          var idx = _appState.CurrentLightsConfig!.AllLights.IndexOf(CurrentLight!);
          _appState.CurrentLightsConfig.AllLights[idx] = OrigLightBackup;
          SpotMapImg = null;
          CurrentLight = null;
        }
      }
      await _lightsCreator.ClearEditor();
      RequestReload?.Invoke();
      // Reset so that a later close not started by Save or Cancel is not treated like the previous
      // one.
      _closeReason = CloseReason.None;
      IsClosing = false;
    }

    [RelayCommand]
    private async Task AddGizmoControl()
    {
      if (CurrentLight == null) return;
      await _lightsCreator.AddGizmoControl(CurrentLight.CleanLightName);
      RequestReload?.Invoke();
    }

    [RelayCommand]
    private async Task LightDataFromBrowser()
    {
      if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
      {
        await DialogHelper.ShowMessage("Please create project first.", "Project not created");
        return;
      }
      if (RequestLightData is null) return;

      var data = await RequestLightData();
      if (string.IsNullOrEmpty(data)) return;

      // Expected form is "Pos:x,y,z@@Targ:x,y,z". For "Pos:1.5,2,-3@@Targ:0,0,0" the position
      // becomes (1.5, 2, -3) and the target becomes (0, 0, 0).
      if (!data.Contains("Pos:"))
      {
        await DialogHelper.ShowMessage("Data list is empty! Make sure you set your light position.", "No Data");
        return;
      }

      // Remove all quotes first
      data = data.Replace("\"", "");

      // Split into two lines using the @@ delimiter
      var lines = data.Split(new string[] { "@@" }, StringSplitOptions.None);

      // Parse position (first line)
      var posLine = (lines.ElementAtOrDefault(0) ?? string.Empty).Replace("Pos:", "");
      var posParts = posLine.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
      // Parsing uses the invariant culture, so '.' is the decimal separator. If any of the first
      // three parts fails to parse, the position stays as it was, and parts beyond the third are
      // ignored.
      if (posParts.Length >= 3 &&
          double.TryParse(posParts[0], NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var px) &&
          double.TryParse(posParts[1], NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var py) &&
          double.TryParse(posParts[2], NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var pz))
      {
        // Lights without a position ignore the parsed values.
        if (CurrentLight is IHasPosition hasPos)
        {
          hasPos.Position.X = px;
          hasPos.Position.Y = py;
          hasPos.Position.Z = pz;
        }
      }

      // Parse target (second line)
      var tgtLine = (lines.ElementAtOrDefault(1) ?? string.Empty).Replace("Targ:", "");
      // A missing second segment yields no parts, leaving the target untouched.
      var tgtParts = tgtLine.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
      if (tgtParts.Length >= 3 &&
          double.TryParse(tgtParts[0], NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var tx) &&
          double.TryParse(tgtParts[1], NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var ty) &&
          double.TryParse(tgtParts[2], NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var tz))
      {
        if (CurrentLight is IHasTarget hasTarget)
        {
          hasTarget.Target.X = tx;
          hasTarget.Target.Y = ty;
          hasTarget.Target.Z = tz;
        }
      }
    }

    [RelayCommand]
    private void SaveLight()
    {
      if (CurrentLight == null || _appState.CurrentLightsConfig == null)
        return;
      if (IsNew)
      {
        // A new light joins AllLights only here.
        _appState.CurrentLightsConfig.AllLights.Add(CurrentLight);
        IsNew = false;
        NotificationService.Status.Message = $"Light {CurrentLight.Name} added.";
      }
      else
      {
        // The map the light had before this edit goes once another one is stored in its place.
        var oldMap = (OrigLightBackup as SpotLight)?.SpotImgPath.Path;
        // The earlier map is deleted only when it differs from the current one and is not in use
        // under another key.
        if (!string.IsNullOrEmpty(oldMap) && oldMap != SpotLight?.SpotImgPath.Path
            && !EnvMapHelper.IsFileInUse(oldMap, "spotLightMap_" + CurrentLight.Id.ToString()[..6]))
          _projectCreator.FileDelete(oldMap, ProjectCreator.FoldersToCopy[4]);
        NotificationService.Status.Message = $"Light {CurrentLight.Name} saved.";
      }
      // The reason is set before Close so that the Closing handler sees it.
      _closeReason = CloseReason.Save;
      HostWindow?.Close();
    }

    [RelayCommand]
    private async Task Cancel()
    {
      // With no HostWindow nothing closes and the reason stays set for the next close.
      _closeReason = CloseReason.Cancel;
      HostWindow?.Close();
    }

    partial void OnCurrentLightChanged(ILight? value)
    {
      // The preview is rebuilt on every light change; a light that is not a SpotLight, or that has
      // no existing file, leaves it null.
      SpotMapImg?.Dispose();
      SpotMapImg = null;
      if (value is SpotLight spot)
      {
        var envPath = spot.SpotImgPath.Path;
        if (!string.IsNullOrEmpty(envPath) && File.Exists(envPath))
        {
          var ext = Path.GetExtension(envPath)?.TrimStart('.').ToLowerInvariant() ?? "";
          // HDR, HDRI and EXR files get the same 200x150 generated preview as in LoadSpotMapImg.
          SpotMapImg = ext is "hdri" or "hdr" or "exr"
            ? PreviewImageHelper.CreatePrevImgHdrExr(ext, 200, 150)
            : new Bitmap(envPath);
        }
      }
    }

    partial void OnSelectedLightChanged(string value)
    {
      OnPropertyChanged(nameof(this.ShowPosition));
      OnPropertyChanged(nameof(this.ShowTarget));
    }
  }
}
