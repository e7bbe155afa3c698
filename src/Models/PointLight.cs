/*
 * Describes a point light as observable settings for color, intensity, shadow casting, distance
 * and decay, plus a nested position object.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace AldeZa.Models;

public partial class PointLight : ObservableObject, ILight, IHasPosition
{
    public string Type => "Point Light";
    /// <summary>
    /// Each new instance gets its own random Guid, which CleanLightName builds on.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Takes the first six hex digits of the Guid's default text, giving "light_" plus six
    /// characters; distinct Ids can share this prefix.
    /// </summary>
    public string CleanLightName => "light_" + Id.ToString().Substring(0, 6);

    [ObservableProperty] private Color pointColor = Color.Parse("#FFFFFF");
    [ObservableProperty] private double pointIntensity = 1.0;
    [ObservableProperty] private bool pointCastShadow = false;
    [ObservableProperty] private double pointDistance = 0.0;
    [ObservableProperty] private double pointDecay = 2.0;
    /// <summary>
    /// Replacing the whole LightPosition notifies here; edits to its coordinates notify through
    /// that object instead.
    /// </summary>
    [ObservableProperty] private LightPosition position = new LightPosition();
}
