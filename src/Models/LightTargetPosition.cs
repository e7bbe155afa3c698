/*
 * Holds a target point that starts at the origin, plus a flag that starts true, all as observable
 * properties.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;


public partial class LightTargetPosition : ObservableObject
{
    [ObservableProperty] private double x = 0;
    [ObservableProperty] private double y = 0;
    [ObservableProperty] private double z = 0;
    [ObservableProperty] private bool lookAt = true;
}
