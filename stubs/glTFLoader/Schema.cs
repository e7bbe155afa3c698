// Stand-in for the glTFLoader package's schema types (not served here): only the members AldeZa reads.
namespace glTFLoader.Schema;

/// <summary>
/// Unlike the library's Gltf, this has no buffers, scenes, textures or skins.
/// </summary>
public class Gltf
{
    public Asset? Asset { get; set; }
    public Accessor[]? Accessors { get; set; }
    public Animation[]? Animations { get; set; }
    public Camera[]? Cameras { get; set; }
    public Image[]? Images { get; set; }
    public Material[]? Materials { get; set; }
    public Mesh[]? Meshes { get; set; }
    public Node[]? Nodes { get; set; }
}

public class Asset
{
    public string? Version { get; set; }
}

public class Accessor
{
    public int Count { get; set; }
}

public class Animation
{
    public string? Name { get; set; }
}

public class Camera
{
    public string? Name { get; set; }
}

public class Image
{
    public string? Uri { get; set; }
}

public class Material
{
    public string? Name { get; set; }
}

public class Mesh
{
    public string? Name { get; set; }
    public MeshPrimitive[] Primitives { get; set; } = [];
}

public class MeshPrimitive
{
    public Dictionary<string, int> Attributes { get; set; } = [];
    public int? Indices { get; set; }
    public int? Material { get; set; }
}

public class Node
{
    public string? Name { get; set; }
    public int[]? Children { get; set; }
    public int? Mesh { get; set; }
}
