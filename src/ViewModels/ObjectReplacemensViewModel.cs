/*
 * Backs a dialog for attaching replacement 3D model files to a named scene object. It works in one
 * of two modes. The names constructor starts empty, and saving finds or creates an entry in the
 * shared parent collection. The SwapObject constructor edits that object's replacements and label
 * styling. Picked files become SwapItem entries in SwapObjects, each listing its primitive and
 * material names. SaveReplacements then writes the list back to the target and closes HostWindow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;

namespace AldeZa.ViewModels;

public partial class ObjectReplacemensViewModel : ObservableObject
{
    public string Title { get; }
    /// <summary>
    /// Non-null only when built from an existing SwapObject; SaveReplacements uses it to choose
    /// edit mode over find-or-create mode.
    /// </summary>
    private readonly SwapObject? editingTarget;
    /// <summary>
    /// Collection owned by the caller; saving in find-or-create mode may add a new SwapObject to
    /// it.
    /// </summary>
    private readonly ObservableCollection<SwapObject> parentCollection;
    /// <summary>
    /// Replacement files must share this path's extension, compared case-insensitively without the
    /// dot.
    /// </summary>
    private string SourceModelPath { get; }

    public static bool AreTooltipsEnabled => SettingsManager.CurrentSettings.UserSettings.AreTooltipsEnabled;
    public Window HostWindow { get; set; }
    [ObservableProperty] private SceneRoot sceneModel = new();
    public ObservableCollection<string> ObjectParts { get; set; } = new();
    [ObservableProperty] private ObservableCollection<SwapObject> allObjectSwaps = new();
    [ObservableProperty] private ObservableCollection<SwapItem> swapObjects = new();
    [ObservableProperty] private SwapItem selectedReplacement = new();
    [ObservableProperty] private Color labelBackground = Color.Parse("#FFFFFF");
    [ObservableProperty] private Color labelForeground = Color.Parse("#0080FF");
    [ObservableProperty] private double labelFontSize = 32;

    /// <summary>
    /// Find-or-create mode: the title embeds the normalized name, which SaveReplacements later
    /// strips back out to find or name the target.
    /// </summary>
    public ObjectReplacemensViewModel(IEnumerable<string> names, ObservableCollection<SwapObject> parentCollection, string sourceModelPath)
    {
        this.parentCollection = parentCollection;
        this.SourceModelPath = sourceModelPath;
        var normalizedName = GetNormalizedNames(names);
        Title = $"Load Replacements For: {normalizedName}";
    }

    /// <summary>
    /// Edit mode: seeds the label styling and the working list from the target, so the dialog opens
    /// showing its current replacements.
    /// </summary>
    public ObjectReplacemensViewModel(SwapObject target, ObservableCollection<SwapObject> parentCollection, string sourceModelPath)
    {
         this.parentCollection = parentCollection;
        this.SourceModelPath = sourceModelPath;
        HostWindow = null;
        editingTarget = target;
        // A NiceName takes priority over the generated title; edit mode does not read the title
        // back, so this is only for display.
        Title = target.Options.NiceName ?? $"Load Replacements For: {target.Name}";
        LabelBackground = editingTarget.Options.LabelBackground;
        LabelForeground = editingTarget.Options.LabelForeground;
        LabelFontSize = editingTarget.Options.LabelFontSize;
        foreach (SwapItem replacement in target.Replacements)
            SwapObjects.Add(replacement);
    }

    /// <summary>
    /// The toolkit generates LoadObjectsCommand from this method, dropping the Async suffix.
    /// </summary>
    [RelayCommand]
    private async Task LoadObjectsAsync()
    {
        var topLevel = App.TopLevel;

        if (topLevel?.StorageProvider is not { } provider)
            return;

        var options = new FilePickerOpenOptions
        {
            Title = "Load replacements for your object",
            AllowMultiple = true,
            FileTypeFilter = new[] { new FilePickerFileType("3D Models") 
            { 
                Patterns = new List<string> { "*.gltf", "*.glb", "*.3ds", "*.fbx", "*.dae", "*.obj" } } }
        };

        var files = await provider.OpenFilePickerAsync(options);
        if (files == null || files.Count == 0)
            return;

        var loader = new ObjectLoader();
        // For example "Scene.GLB" gives "glb", and an extensionless path gives an empty string.
        var mainExt = Path.GetExtension(SourceModelPath)?.TrimStart('.').ToLowerInvariant() ?? "";

        foreach (var file in files)
        {
            var path = file.TryGetLocalPath();

            // Entries without a local file-system path are skipped silently.
            if(string.IsNullOrEmpty(path))
                continue;

            var ext = Path.GetExtension(path)?.TrimStart('.').ToLowerInvariant() ?? "";
            if(ext != mainExt) 
            { 
               await DialogHelper.ShowMessage(
                    $"Replacement '{file.Name}' must be of type '{mainExt}', but is '{ext}'.",
                    "Invalid Replacement");
                continue;
            }

            // Duplicates are detected by full path, ignoring case, against items already in the
            // list, including ones added earlier in this same loop.
            if (SwapObjects.Any(t => t.Path.Equals(path, StringComparison.OrdinalIgnoreCase)))
            {
                await DialogHelper.ShowMessage(
                    $"Object '{file.Name}' is already loaded from '{path}'.",
                    "Duplicate Object");
                continue;
            }

            var swapItem = new SwapItem(path);
            // This local shadows the sceneModel field, so the SceneModel property is left
            // unchanged; the final argument is passed as true.
            var sceneModel = await loader.LoadAsync(ext, path, true);

                if (sceneModel == null)
            {
                await DialogHelper.ShowMessage("Failed to load model.", "Error Loading");
                // Returns rather than continues, so a failed load also drops any files still
                // unprocessed in this selection; items added before it remain.
                return;
            }

            // Each name has the form "primitive | material", one per material on each primitive.
            var loadedNames = ResolveNames(sceneModel);

            foreach (var name in loadedNames)
                swapItem.AllObjectAndMaterialParts.Add(name);

            SwapObjects.Add(swapItem);
        }
    }

    [RelayCommand]
    private void RemoveSelected()
    {
        if (SelectedReplacement == null)
            return;

        // The asset is released from the tracker before the item leaves the list.
        AssetTracker.RemoveByPath(SelectedReplacement.Path);
        SwapObjects.Remove(SelectedReplacement);
        SelectedReplacement = null;
    }

    [RelayCommand]
    private void RemoveAll()
    {
        foreach (var swap in SwapObjects)
        {
            AssetTracker.RemoveByPath(swap.Path);
        }
        SwapObjects.Clear();
        SelectedReplacement = null;
    }

    [RelayCommand]
    private async Task SaveReplacements()
    {
        string cleanName = string.Empty;

        // Determine target SwapObject and Name
        if (editingTarget != null)
        {
            // Single-object mode — clear existing replacements
            editingTarget.Replacements.Clear();

            foreach (var replacement in SwapObjects)
                editingTarget.Replacements.Add(replacement);

            // The null-conditional assignments leave the label settings untouched when the target
            // has no Options.
            editingTarget.Options?.LabelBackground = LabelBackground;
            editingTarget.Options?.LabelForeground = LabelForeground;
            editingTarget.Options?.LabelFontSize = LabelFontSize;
            cleanName = editingTarget.Name;
        }
        else
        {
            // Multi-object mode — find existing or create new
            if (SwapObjects == null || SwapObjects.Count == 0)
                return;

            // Recovers the name from the title built by the names constructor. For names
            // ["Wall","Door","Frame"] the title ends in "Door*Frame", which becomes cleanName.
            cleanName = Title?.Replace("Load Replacements For:", "").Trim();
            // Name matching ignores case, so an existing "door*frame" entry is reused and its
            // replacements are replaced.
            var targetObj = parentCollection.FirstOrDefault(t =>
                t.Name.Equals(cleanName, StringComparison.OrdinalIgnoreCase));

            if (targetObj != null)
            {
                // Reuse existing SwapObject
                targetObj.Replacements.Clear();
            }
            else
            {
                // Create and add new SwapObject
                targetObj = new SwapObject
                {
                    Name = cleanName,
                    Options = new SwapOptions
                    {
                        NiceName = $"Replacement objects for {cleanName}",
                        LabelBackground = LabelBackground,
                        LabelForeground = LabelForeground,
                        LabelFontSize = LabelFontSize,
                    }
                };
                parentCollection.Add(targetObj);
            }

            // Add SwapItem replacements to the target SwapObject
            foreach (var replacement in SwapObjects)
                targetObj.Replacements.Add(replacement);
        }

        // Caps the status text at 10 characters; "Door*Frame" is exactly 10 and stays whole.
        var shortName = cleanName.Substring(0, Math.Min(10, cleanName.Length));
        NotificationService.Status.Message = $" Replacements saved for {shortName}...";

        // HostWindow is assigned from outside; when it is null, the data is still saved but
        // nothing closes.
        HostWindow?.Close();
    }


    //AsyncRelayCommand
    [RelayCommand]
    private static async Task LoadSwapItemThumbnailAsync(SwapItem? parent)
    {
        var topLevel = App.TopLevel;

        if (topLevel?.StorageProvider is not { } provider)
            return;

        var options = new FilePickerOpenOptions
        {
            Title = "Load thumbnail for your object",
            AllowMultiple = false, 
            FileTypeFilter = [new FilePickerFileType("Image Types")
                    {
                        Patterns = new List<string> { "*.jpg", "*.jpeg", "*.png", "*.gif", "*.bmp" }
                    }, FilePickerFileTypes.All]
        };

        var files = await provider.OpenFilePickerAsync(options);
        if (files == null || files.Count == 0)
            return;

        var path = files[0].TryGetLocalPath();
       
        if (string.IsNullOrEmpty(path))
            return;

        // Checked after the picker, so a null item still shows the dialog but changes nothing.
        if (parent == null)
            return;

        parent.Thumbnail.Path = path;
    }

    //RelayCommand
    [RelayCommand]
    private static void RemoveSwapItemThumbnail(SwapItem? parent)
    {      

        if (parent == null)
            return;

        // Clearing the path removes the thumbnail while keeping the Thumbnail object itself.
        parent.Thumbnail.Path = null;
    }
    /// <summary>
    /// Null or empty input gives "". One name is returned unchanged. Otherwise only the last two
    /// are kept, joined by '*', so ["A","B","C"] gives "B*C".
    /// </summary>
    public static string GetNormalizedNames(IEnumerable<string> names)
    {
        if (names == null)
            return string.Empty;

        // Reuses an existing list and only copies other sequences, so the input is enumerated
        // once.
        var list = names as IList<string> ?? new List<string>(names);

        if (list.Count == 0)
            return string.Empty;

        if (list.Count == 1)
            return list[0];
       
        return $"{list[^2]}*{list[^1]}";
    }

    /// <summary>
    /// Walks objects, then primitives, then materials, emitting one label per primitive-material
    /// pair; a primitive with no materials adds nothing.
    /// </summary>
    private static List<string> ResolveNames(SceneRoot? node)
    {
        var names = new List<string>();

        foreach (var obj in node.Objects)
        {
            foreach (var primitive in obj.Primitives)
            {
                foreach (var material in primitive.Materials)
                {
                    names.Add($"{primitive.Name} | {material.Name}");
                }
            }
        }
        return names;
    }
}
