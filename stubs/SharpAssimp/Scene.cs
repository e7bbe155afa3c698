// Stand-in for the SharpAssimp package's scene types (not served here): only the members AldeZa reads.
using System.Numerics;

namespace SharpAssimp;

public class Scene
{
    public Node RootNode { get; set; } = new();
    public List<Mesh> Meshes { get; } = [];
    public List<Material> Materials { get; } = [];
    public List<Animation> Animations { get; } = [];
    public List<Camera> Cameras { get; } = [];

    public int MeshCount => Meshes.Count;
    public int MaterialCount => Materials.Count;
    public bool HasMeshes => Meshes.Count > 0;
    public bool HasMaterials => Materials.Count > 0;
    public bool HasAnimations => Animations.Count > 0;
    public bool HasCameras => Cameras.Count > 0;
    /// <summary>Embedded textures; the formats read here (OBJ/MTL) only reference external files.</summary>
    public bool HasTextures => false;
}

public class Node
{
    public string Name { get; set; } = string.Empty;
    public Node? Parent { get; set; }
    public List<Node> Children { get; } = [];
    public List<int> MeshIndices { get; } = [];
    public bool HasMeshes => MeshIndices.Count > 0;
}

public class Mesh
{
    public string Name { get; set; } = string.Empty;
    public int MaterialIndex { get; set; }
    /// <summary>One entry per face corner, in face order.</summary>
    public List<Vector3> Vertices { get; } = [];
    /// <summary>Polygons as read (no triangulation).</summary>
    public int FaceCount { get; set; }
}

public class Material
{
    public string Name { get; set; } = string.Empty;
    internal List<TextureSlot> Textures { get; } = [];
    public TextureSlot[] GetAllMaterialTextures() => [.. Textures];
}

public readonly record struct TextureSlot(string FilePath);

public class Animation
{
    public string Name { get; set; } = string.Empty;
}

public class Camera
{
    public string Name { get; set; } = string.Empty;
}

/// <summary>Thrown when a file cannot be imported.</summary>
public class AssimpException(string message, Exception? inner = null) : Exception(message, inner);
