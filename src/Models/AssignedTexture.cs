using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

/// <summary>
/// A group of textures the page offers for one object or material; Name is the object's name
/// ("Global" holds the textures offered for every object).
/// </summary>
public class AssignedTexture
{
    private Guid _id = Guid.NewGuid();
    private string _name = string.Empty;

    /// <summary>Raised when Id or Name changes.</summary>
    public event Action? Changed;

    public Guid Id { get => _id; set { _id = value; Changed?.Invoke(); } }
    public string Name { get => _name; set { _name = value; Changed?.Invoke(); } }
    public TextureFeatures Features { get; set; } = new();
    public ObservableCollection<TextureItem> Textures { get; set; } = new();
}

public class TextureFeatures : ObservableObject
{
    private string _niceName = string.Empty;

    /// <summary>Raised when NiceName changes (as is PropertyChanged, which the Model tab's list binds).</summary>
    public event Action? Changed;

    /// <summary>The label the page shows, "Textures assigned for X" unless the user renames it.</summary>
    public string NiceName { get => _niceName; set { _niceName = value; Changed?.Invoke(); OnPropertyChanged(); } }
}

public class TextureItem
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Path { get; set; } = string.Empty;
    public string JustImageName { get; set; } = string.Empty;
}
