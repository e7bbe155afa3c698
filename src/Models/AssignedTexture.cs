using System;
using System.Collections.ObjectModel;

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

public class TextureFeatures
{
    private string _niceName = string.Empty;

    /// <summary>Raised when NiceName changes.</summary>
    public event Action? Changed;

    /// <summary>The label the page shows, "Textures assigned for X" unless the user renames it.</summary>
    public string NiceName { get => _niceName; set { _niceName = value; Changed?.Invoke(); } }
}

public class TextureItem
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Path { get; set; } = string.Empty;
    public string JustImageName { get; set; } = string.Empty;
}
