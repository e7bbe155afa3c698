/*
 * Holds ground plane settings; the toolkit's generator turns each annotated field into a public
 * property that raises change notifications when it is set.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

public partial class GroundPlane : ObservableObject
{
    [ObservableProperty]
    private	bool _createGroundPlane;
    [ObservableProperty]
    private	double _width = 10.0;
    [ObservableProperty]
    private	double _height = 10.0;
    [ObservableProperty]
    private	double _posY;
    [ObservableProperty]
    private	double _scale = 1.0;
    [ObservableProperty]
    private	string _Material = "Please Select Material";
    [ObservableProperty]
    private	Color _MaterialColor = Color.Parse("#FFFFFF");
    [ObservableProperty]
    private	double _Opacity = 1.0;
}
