/*
 * Stores form background, font and border colours plus border width and corner radius as
 * observable properties raising change notifications for bound views.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

public partial class Forms : ObservableObject
{
    [ObservableProperty] private Color _formBckgColor = Color.Parse("#FFFFFF");
    [ObservableProperty] private Color _formFontColor = Color.Parse("#FFFFFF");
    [ObservableProperty] private Color _formColorBorder = Color.Parse("#FFFFFF");
    [ObservableProperty] private int _formBorderSize;
    [ObservableProperty] private int _formBorderRadius;
}
