/*
 * Groups shadow settings as observable properties with starting defaults: map size, bias values,
 * the shadow camera's near and far planes and frustum, intensity, radius and focus.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

public partial class ShadowQuality : ObservableObject
{
    /// <summary>
    /// The map size is the only integer setting here; all the others are doubles.
    /// </summary>
    [ObservableProperty] private int shadowMapSize = 128;
    [ObservableProperty] private double shadowBias = 0.0;
    [ObservableProperty] private double shadowNormalBias = 0.0;
    /// <summary>
    /// Near starts at 0.5 and far starts at 500.0.
    /// </summary>
    [ObservableProperty] private double shadowCamNear = 0.5;
    [ObservableProperty] private double shadowCamFar = 500.0;
    [ObservableProperty] private double shadowCamFrustum = 5.0;
    [ObservableProperty] private double shadowIntensity = 1.0;
    [ObservableProperty] private double shadowRadius = 1.0;
    [ObservableProperty] private double shadowFocus = 1.0;
}
