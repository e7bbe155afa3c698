/*
 * Stores the SAO pass parameters as five observable doubles with defaults; each generated property
 * raises a change notification when its value changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

/// <summary>
/// User-facing SAO pass settings.
/// </summary>
public partial class SAOSettings : ObservableObject
{
    [ObservableProperty]
    private double _saoBias = 0.5;

    [ObservableProperty]
    private double _saoIntensity = 0.2;

    [ObservableProperty]
    private double _saoScale = 1.0;

    [ObservableProperty]
    private double _saoKerRadius = 100;

    [ObservableProperty]
    private double _saoMinRes = 0;
}
