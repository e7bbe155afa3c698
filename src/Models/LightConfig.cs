/*
 * Models the lighting of a scene: a shared shadow setting plus a collection of lights of four
 * kinds, each exposing its values as observable properties for binding. Each light gets a fresh
 * Guid on creation and builds a name from it. Spot and directional lights also carry a position
 * and a target.
 */
namespace AldeZa.Models;

using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Security.Cryptography;

using Avalonia.Media;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

public partial class LightConfig : ObservableObject
{
    /// <summary>
    /// Applies to the whole configuration, not to a single light.
    /// </summary>
    [ObservableProperty]
    private ShadowQuality _shadowQuality = new();

    /// <summary>
    /// Can hold any mix of light kinds. The collection raises notice when lights are added or
    /// removed, and each light raises its own property changes.
    /// </summary>
    public ObservableCollection<ILight> AllLights { get; set; } = [];
}

public partial class AmbientLight(): ObservableObject, ILight
{
    [ObservableProperty]
    private Color _ambientColor = Color.Parse("#FFFFFF");

    [ObservableProperty]
    private double _ambientIntensity = 1.0;

    public Guid Id { get; set; } = Guid.NewGuid();
    public string Type => "Ambient Light";
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Computed on every read from the first six characters of the Guid's hyphenated text, which
    /// are hex digits; an Id starting 3f2a9c41 gives "light_3f2a9c". Assigning a new Id changes
    /// this name.
    /// </summary>
    public string CleanLightName => "light_" + Id.ToString().Substring(0, 6);
}

public partial class HemisphereLight(): ObservableObject, ILight
{
    [ObservableProperty]
    private Color _hemiSkyColor = Color.Parse("#FFFFFF");
    
    [ObservableProperty]
    private Color _hemiGroundColor = Color.Parse("#FFFFFF");
           
    [ObservableProperty]
    private double _hemiIntensity = 1.0;

    public Guid Id { get; set; } = Guid.NewGuid();
    public string Type => "Hemisphere Light";
    public string Name { get; set; } = string.Empty;
    public string CleanLightName => "light_" + Id.ToString().Substring(0, 6);
}

public partial class SpotLight: ObservableObject, ILight, IHasPosition, IHasTarget
{
    [ObservableProperty]
    private Color _spotColor = Color.Parse("#FFFFFF");

    [ObservableProperty]
    private double _spotIntensity = 1.0;

    [ObservableProperty]
    private bool _spotCastShadow;

    [ObservableProperty]
    private double _spotDistance;

    [ObservableProperty]
    private double _spotAngle = 1.05;

    [ObservableProperty]
    private double _spotPenumbra;

    [ObservableProperty]
    private double _spotDecay = 2.0;

    [ObservableProperty]
    private SpotLightMap _spotImgPath = new();

    /// <summary>
    /// Replacing the whole object raises a change; changing a member of the existing object does
    /// not raise one for Position itself.
    /// </summary>
    [ObservableProperty]
    private LightPosition _position = new();
    
    [ObservableProperty]
    private LightTargetPosition _target = new();

    public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>
    /// Fixed label for this kind of light; it cannot be set.
    /// </summary>
    public string Type => "Spot Light";
    public string Name { get; set; } = string.Empty;
    public string CleanLightName => "light_" + Id.ToString().Substring(0, 6);
}

public partial class DirectionalLight(): ObservableObject, ILight, IHasPosition, IHasTarget
{
    [ObservableProperty]
    private Color _directColor = Color.Parse("#FFFFFF");

    [ObservableProperty]
    private double _directIntensity = 1.0;

    [ObservableProperty]
    private bool _directCastShadow;

    [ObservableProperty]
    private LightPosition _position = new();

    [ObservableProperty]
    private LightTargetPosition _target = new();

    public Guid Id { get; set; } = Guid.NewGuid();
    public string Type => "Directional Light";
    public string Name { get; set; } = string.Empty;
    public string CleanLightName => "light_" + Id.ToString().Substring(0, 6);
}
