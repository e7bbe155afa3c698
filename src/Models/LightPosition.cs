/*
 * Holds a light's x, y and z coordinates as observable properties that raise change notifications.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;
public partial class LightPosition : ObservableObject
{
    [ObservableProperty] private double x;
    [ObservableProperty] private double y;
    [ObservableProperty] private double z;
}
