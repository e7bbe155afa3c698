/*
 * Groups sun, sky shader and environment map settings as observable properties. Each is generated
 * from its private field and raises change notifications when set; nothing here validates the
 * values or links them to each other.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

/// <summary>
/// Three.js Sun + Sky shader tuning plus environment map settings.
/// </summary>
public partial class SunSkyConfig : ObservableObject
{
    [ObservableProperty] private bool sceneUseSunSky;
    [ObservableProperty] private bool sceneCubeCamera;
    /// <summary>
    /// Defaults to 256, but any integer is accepted.
    /// </summary>
    [ObservableProperty] private int sceneEnvMapSize = 256;
    [ObservableProperty] private double turbidity = 2.0;
    [ObservableProperty] private double rayleigh = 1.0;
    [ObservableProperty] private double mieCoefficient = 0.005;
    [ObservableProperty] private double mieDirectionalG = 0.8;
    [ObservableProperty] private double sunPhi;
    [ObservableProperty] private double sunTheta = 180.0;
}
