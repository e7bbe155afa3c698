using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;

namespace AldeZa.ViewModels;

/// <summary>
/// The texture group window: picks images for one object (or "Global"), edits the group's label
/// and on Save adds the group to the parent collection or updates the edited one in place.
/// </summary>
public partial class TexturesViewModel : ViewModelBase
{
    private readonly AssignedTexture? editingTarget;
    private readonly ObservableCollection<AssignedTexture> parentCollection;
    private readonly string groupName;

    public string Title { get; }
    public Window? HostWindow { get; set; }
    public static bool AreTooltipsEnabled => SettingsManager.CurrentSettings.UserSettings.AreTooltipsEnabled;

    /// <summary>The working list; the group itself changes only on Save.</summary>
    public ObservableCollection<TextureItem> Textures { get; } = new();
    [ObservableProperty] private TextureItem? selectedTexture;
    [ObservableProperty] private string niceName;

    public TexturesViewModel(IEnumerable<string> names, ObservableCollection<AssignedTexture> parentCollection)
    {
        this.parentCollection = parentCollection;
        groupName = ModelMaterialsViewModel.GetNormalizedNames(names);
        NiceName = $"Textures assigned for {groupName}";
        Title = $"Load Textures For: {groupName}";
    }

    public TexturesViewModel(AssignedTexture target, ObservableCollection<AssignedTexture> parentCollection)
    {
        this.parentCollection = parentCollection;
        editingTarget = target;
        groupName = target.Name;
        NiceName = target.Features.NiceName;
        Title = $"Edit Textures For: {groupName}";
        // The items are shared, so ids stay the same and the shop attributes keep their terms.
        foreach (var item in target.Textures)
            Textures.Add(item);
    }

    [RelayCommand]
    private async Task LoadTextures()
    {
        if (App.TopLevel?.StorageProvider is not { } provider)
            return;

        var files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Load textures for your object",
            AllowMultiple = true,
            FileTypeFilter = [new FilePickerFileType("Images") { Patterns = ["*.png", "*.jpg", "*.jpeg", "*.webp"] }]
        });

        await AddTextures(files.Select(f => f.TryGetLocalPath()).OfType<string>());
    }

    /// <summary>Adds picked image files to the working list; a file already listed is refused.</summary>
    public async Task AddTextures(IEnumerable<string> paths)
    {
        foreach (var path in paths)
        {
            if (Textures.Any(t => t.Path.Equals(path, StringComparison.OrdinalIgnoreCase)))
            {
                await DialogHelper.ShowMessage($"Texture '{Path.GetFileName(path)}' is already loaded.", "Duplicate Texture");
                continue;
            }

            Textures.Add(new TextureItem { Path = path, JustImageName = Path.GetFileName(path) });
        }
    }

    [RelayCommand]
    private void RemoveTexture(TextureItem? item)
    {
        item ??= SelectedTexture;
        if (item == null)
            return;

        Textures.Remove(item);
        SelectedTexture = null;
    }

    [RelayCommand]
    private async Task SaveTextures()
    {
        if (Textures.Count == 0)
        {
            await DialogHelper.ShowMessage("Please load at least one texture.", "No Textures");
            return;
        }

        var target = editingTarget
            ?? parentCollection.FirstOrDefault(t => t.Name.Equals(groupName, StringComparison.OrdinalIgnoreCase));
        if (target == null)
        {
            target = new AssignedTexture { Name = groupName };
            parentCollection.Add(target);
        }

        target.Features.NiceName = string.IsNullOrWhiteSpace(NiceName) ? $"Textures assigned for {groupName}" : NiceName.Trim();

        foreach (var old in target.Textures.Except(Textures).ToList())
        {
            target.Textures.Remove(old);
            // A file still used by another group stays tracked.
            if (!parentCollection.Any(g => g.Textures.Any(t => t.Path == old.Path)))
                AssetTracker.RemoveByPath(old.Path);
        }
        foreach (var item in Textures.Except(target.Textures).ToList())
            target.Textures.Add(item);

        NotificationService.Status.Message = $" Textures saved for {groupName}";
        HostWindow?.Close();
    }

    [RelayCommand]
    private void Cancel() => HostWindow?.Close();
}
