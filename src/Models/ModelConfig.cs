/*
 * Holds one model's settings as observable properties generated by the toolkit: file path and
 * extension, texture and object-swap lists, transform, shadows, material and UV options, culling,
 * animation, an environment map and a ground plane. The constructor subscribes to change events on
 * the EnvMap and GroundPlane objects present at construction. Their changes are re-raised on this
 * object under dotted names, so listeners on the model also see edits made inside those child
 * objects.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace AldeZa.Models;

public partial class ModelConfig : ObservableObject
{
    /// <summary>
    /// Plain property with no change notification, unlike the generated ones below.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    [ObservableProperty]
    private string path;

    [ObservableProperty]
    private string ext = string.Empty;


    [ObservableProperty]
    private ObservableCollection<AssignedTexture> allTextures = new();

    [ObservableProperty]
    private ObservableCollection<SwapObject> allObjectSwaps = new();


    // трансформ
    [ObservableProperty]
    private double posX;

    [ObservableProperty]
    private double posY;

    [ObservableProperty]
    private double posZ;

    [ObservableProperty]
    private double rotX;

    [ObservableProperty]
    private double rotY;

    [ObservableProperty]
    private double rotZ;

    /// <summary>
    /// Scale starts at 1.0, while position and rotation start at zero.
    /// </summary>
    [ObservableProperty]
    private double scale = 1.0;

    [ObservableProperty]
    private string upDirection = "Y";

    [ObservableProperty]
    private bool removeGlobalToo = false;


    // raycast
    [ObservableProperty]
    private bool raycastLimited = true;

    [ObservableProperty]
    private bool castShadows = true;

    [ObservableProperty]
    private bool receiveShadows = true;


    // material / uv
    [ObservableProperty]
    private string materialSide = "Front";

    [ObservableProperty]
    private bool addMissingUv = true;

    [ObservableProperty]
    private int selectedUvType = 0;

    [ObservableProperty]
    private string uvMapAxis = "Z";


    // culling
    [ObservableProperty]
    private bool useCulling = true;


    // animation
    [ObservableProperty]
    private string animationLoop = "LoopRepeat";

    [ObservableProperty]
    private double crossfade = 0.8;


    // environment map
    [ObservableProperty]
    private ModelEnvMap envMap = new();


    // ground plane
    [ObservableProperty]
    private GroundPlane groundPlane = new();



    public ModelConfig()
    {
        // The handlers are attached to these initial instances only.
        EnvMap.PropertyChanging += ChildChanging;
        EnvMap.PropertyChanged += ChildChanged;

        GroundPlane.PropertyChanging += ChildChanging;
        GroundPlane.PropertyChanged += ChildChanged;
    }

    /// <summary>
    /// Reflection reads every public property and keeps the first whose value is the sender,
    /// compared by reference. A change to X on the ground plane is re-raised as "GroundPlane.X". If
    /// no property holds the sender, nothing is raised.
    /// </summary>
    private void ChildChanging(object? sender, PropertyChangingEventArgs e)
    {
        var property = GetType()
            .GetProperties()
            .FirstOrDefault(p => p.GetValue(this) == sender);

        if (property != null)
        {
            var propertyName = $"{property.Name}.{e.PropertyName}";
            OnPropertyChanging(new PropertyChangingEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Uses the same lookup as ChildChanging, but for the after-change event.
    /// </summary>
    private void ChildChanged(object? sender, PropertyChangedEventArgs e)
    {
        var property = GetType()
            .GetProperties()
            .FirstOrDefault(p => p.GetValue(this) == sender);

        if (property != null)
        {
            var propertyName = $"{property.Name}.{e.PropertyName}";
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
