/*
 * Holds AR/VR gesture, reticle, lighting and button settings as observable properties. The
 * toolkit's source generator turns each annotated private field into a public property that raises
 * change notifications when set, so any bound view updates whenever a value changes.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

/// <summary>
/// WebXR (AR/VR) tuning: gesture sensitivity, reticle, button placement/appearance.
/// </summary>
public partial class ArVrConfig : ObservableObject
{
    [ObservableProperty] private bool enableAR;
    [ObservableProperty] private double arPinchSensitivity = 0.01;
    [ObservableProperty] private double retInnerRadius = 0.04;
    [ObservableProperty] private double retOuterRadius = 0.06;
    [ObservableProperty] private double arEnvMapIntensity = 1.0;
    [ObservableProperty] private double retRotation;
    [ObservableProperty] private double retSweep = 360.0;
    [ObservableProperty] private bool arRemoveLights;
    [ObservableProperty] private int retSides = 32;
    /// <summary>
    /// Each instance gets its default colour by parsing this hex string with Avalonia's Color.Parse
    /// when the object is constructed.
    /// </summary>
    [ObservableProperty] private Color retColor = Color.Parse("#00FF00");
    [ObservableProperty] private bool enableArButtons;
    [ObservableProperty] private int arButtonPosition;
    [ObservableProperty] private double arButtonOpacity = 0.85;
}
