using System.Collections.ObjectModel;
using Avalonia.Media;

namespace AldeZa.Models;

/// <summary>
/// Replacement objects offered for one object of the model (Name), with the label the page shows.
/// </summary>
public class SwapObject
{
    public string Name { get; set; } = string.Empty;
    public SwapOptions Options { get; set; } = new();
    public ObservableCollection<SwapItem> Replacements { get; set; } = new();
}

public class SwapOptions
{
    public string NiceName { get; set; } = string.Empty;
    public Color LabelBackground { get; set; } = Color.Parse("#FFFFFF");
    public Color LabelForeground { get; set; } = Color.Parse("#0080FF");
    public double LabelFontSize { get; set; } = 32;
}

/// <summary>One replacement model file, the parts it holds and its thumbnail.</summary>
public class SwapItem
{
    public SwapItem() { }

    public SwapItem(string path) => Path = path;

    public string Path { get; set; } = string.Empty;
    public ObservableCollection<string> AllObjectAndMaterialParts { get; set; } = new();
    public ItemThumb Thumbnail { get; set; } = new();
}
