namespace AldeZa.Models;

/// <summary>EnvMap.SceneUseBckg values.</summary>
public enum BckgType
{
    /// <summary>
    /// Explicit numbers keep stored values fixed if members are reordered.
    /// </summary>
    None = 0,
    Transparent = 1,
    Color = 2,
    ScreenMap = 3,
    ScreenSphereMap = 4
}

/// <summary>OverrideMaterial.SceneUseOverrideMtlType values, in SceneCreator's order.</summary>
public enum OverrideMtlType
{
    /// <summary>
    /// A new type must keep SceneCreator's numbering as well as the stored numbers.
    /// </summary>
    None = 0,
    Standard = 1,
    Physical = 2,
    Phong = 3,
    Lambert = 4,
    Normal = 5,
    Toon = 6,
    Depth = 7
}

public interface ILight
{
    Guid Id { get; set; }
    string Name { get; set; }
    string Type { get; }
    string CleanLightName { get; }
}

public interface IHasPosition
{
    LightPosition Position { get; set; }
}

public interface IHasTarget
{
    LightTargetPosition Target { get; set; }
}

public interface ISceneNode
{
    string Name { get; }
}
