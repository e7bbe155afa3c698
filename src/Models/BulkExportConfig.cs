/*
 * Holds bulk-export settings as observable state: an output folder, a list of model paths and
 * flags for which setup sections to include; the toolkit generates public change-notifying
 * properties from these fields.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;

namespace AldeZa.Models;

public partial class BulkExportConfig : ObservableObject
{
    /// <summary>
    /// Defaults to an "AldeZa" subfolder of the current user's profile directory.
    /// </summary>
    [ObservableProperty] private string _bulkExportFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AldeZa");
    /// <summary>
    /// Editing this collection raises CollectionChanged, while assigning a new collection raises
    /// PropertyChanged.
    /// </summary>
    [ObservableProperty] private ObservableCollection<string> _modelPaths = new();
    /// <summary>
    /// All include flags start true.
    /// </summary>
    [ObservableProperty] private bool _includeProjSettings = true;
    [ObservableProperty] private bool _includeCameraSetup = true;
    [ObservableProperty] private bool _includeSceneSetup = true;
    [ObservableProperty] private bool _includeLightSetup = true;
    [ObservableProperty] private bool _includeOrbitControls = true;
    [ObservableProperty] private bool _includeCameraViews = true;
    [ObservableProperty] private bool _includeHtmlSetup = true;
    [ObservableProperty] private bool _includePostProcessing = true;
}
