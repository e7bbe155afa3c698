/*
 * Stores button colours for normal and hover states plus border width and corner radius as
 * observable properties, so bindings refresh on change.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

public partial class Buttons : ObservableObject
{
    /// <summary>
    /// Every colour starts as white parsed from hex.
    /// </summary>
    [ObservableProperty] private Color _btnNormalBckgColor = Color.Parse("#FFFFFF");
    [ObservableProperty] private Color _btnNormalFontColor = Color.Parse("#FFFFFF");
    [ObservableProperty] private Color _btnHoverBckgColor = Color.Parse("#FFFFFF");
    [ObservableProperty] private Color _btnHoverFontColor = Color.Parse("#FFFFFF");
    [ObservableProperty] private Color _btnBorderColor = Color.Parse("#FFFFFF");
    [ObservableProperty] private Color _btnBorderHoverColor = Color.Parse("#FFFFFF");
    /// <summary>
    /// Integer sizes start at zero.
    /// </summary>
    [ObservableProperty] private int _btnBorderSize;
    [ObservableProperty] private int _btnBorderRadius;
}
