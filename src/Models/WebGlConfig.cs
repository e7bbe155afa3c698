/*
 * Keeps renderer, antialiasing, tone mapping and shadow settings as observable properties
 * generated from private fields. The integer selectors default to zero and have no range check,
 * and shadows start switched off.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

/// <summary>
/// WebGL renderer choice and tone mapping.
/// </summary>
public partial class WebGlConfig : ObservableObject
{
    [ObservableProperty] private int rendererEncoding;
    [ObservableProperty] private bool webglAA = true;
    [ObservableProperty] private int webglToneMappingType;
    [ObservableProperty] private double webglToneMappingExposure = 1.0;
    [ObservableProperty] private int webglShadowType;
    [ObservableProperty] private bool webglUseShadows;
}
