// Stand-in for the SharpAssimp package's importer (not served here): only the members AldeZa calls.
// It reads Wavefront OBJ (v, vt, vn, f, o, g, usemtl, mtllib) with its MTL files; every other
// format (FBX, DAE, 3DS, STL, ...) is refused with an AssimpException, as an importer refuses a
// file it cannot read.
using System.Globalization;
using System.Numerics;

namespace SharpAssimp;

public class AssimpContext
{
    /// <summary>Imports a model file. One node per OBJ object/group under a root named after the
    /// file, one mesh per (object, material) pair, faces kept as polygons.</summary>
    public Scene ImportFile(string file)
    {
        string name = Path.GetFileName(file);
        string ext = Path.GetExtension(file).ToLowerInvariant();
        if (ext != ".obj")
            throw new AssimpException($"Error importing '{name}': no importer for the '{ext}' format in this build (only Wavefront .obj is read).");
        if (!File.Exists(file))
            throw new AssimpException($"Error importing '{name}': unable to open file.");
        try
        {
            return new ObjReader(file).Read();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new AssimpException($"Error importing '{name}': {ex.Message}", ex);
        }
    }
}

internal sealed class ObjReader(string path)
{
    private readonly Scene _scene = new();
    private readonly List<Vector3> _positions = [];
    private readonly Dictionary<(Node, int), Mesh> _meshes = [];
    private int _uvCount, _normalCount, _line, _material = -1;
    private Node? _object;

    public Scene Read()
    {
        _scene.RootNode.Name = Path.GetFileName(path);
        string dir = Path.GetDirectoryName(Path.GetFullPath(path)) ?? ".";
        foreach (string raw in File.ReadLines(path))
        {
            _line++;
            if (Tokens(raw) is not { } t)
                continue;
            string rest = Rest(raw, t[0]);
            switch (t[0])
            {
                case "v": _positions.Add(new Vector3(Number(t, 1), Number(t, 2), Number(t, 3))); break;
                case "vt": _uvCount++; break;
                case "vn": _normalCount++; break;
                case "f": Face(t); break;
                case "o" or "g": StartObject(rest); break;
                case "usemtl": _material = MaterialIndex(rest.Length > 0 ? rest : "DefaultMaterial"); break;
                case "mtllib":
                    string[] libs = File.Exists(Path.Combine(dir, rest)) ? [rest] : t[1..];
                    foreach (string lib in libs)
                    {
                        string mtl = Path.Combine(dir, lib);
                        if (File.Exists(mtl))
                            ReadMtl(mtl); // a missing library is skipped, its materials stay untextured
                    }
                    break;
            }
        }
        if (_scene.Meshes.Count == 0)
            throw new AssimpException($"Error importing '{Path.GetFileName(path)}': the file holds no faces.");
        return _scene;
    }

    private static string[]? Tokens(string raw)
    {
        int hash = raw.IndexOf('#');
        string line = (hash >= 0 ? raw[..hash] : raw).Trim();
        return line.Length == 0 ? null : line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
    }

    private static string Rest(string raw, string keyword)
    {
        int hash = raw.IndexOf('#');
        string line = (hash >= 0 ? raw[..hash] : raw).Trim();
        return line[keyword.Length..].Trim();
    }

    private AssimpException Error(string message) =>
        new($"Error importing '{Path.GetFileName(path)}', line {_line}: {message}");

    private float Number(string[] t, int i) =>
        i < t.Length && float.TryParse(t[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float f)
            ? f
            : throw Error($"expected a number, found '{(i < t.Length ? t[i] : "end of line")}'.");

    private void StartObject(string name)
    {
        if (name.Length == 0)
            name = Path.GetFileNameWithoutExtension(path);
        if (_object is { HasMeshes: false })
        {
            _object.Name = name; // nothing drawn yet under the previous name
            return;
        }
        _object = new Node { Name = name, Parent = _scene.RootNode };
        _scene.RootNode.Children.Add(_object);
    }

    private int MaterialIndex(string name)
    {
        int i = _scene.Materials.FindIndex(m => m.Name == name);
        if (i >= 0)
            return i;
        _scene.Materials.Add(new Material { Name = name });
        return _scene.Materials.Count - 1;
    }

    private void Face(string[] t)
    {
        if (t.Length < 4)
            throw Error("a face needs at least three vertices.");
        if (_object is null)
            StartObject(string.Empty);
        if (_material < 0)
            _material = MaterialIndex("DefaultMaterial");
        Node node = _object!;
        if (!_meshes.TryGetValue((node, _material), out Mesh? mesh))
        {
            mesh = new Mesh { Name = node.Name, MaterialIndex = _material };
            _meshes[(node, _material)] = mesh;
            node.MeshIndices.Add(_scene.Meshes.Count);
            _scene.Meshes.Add(mesh);
        }
        for (int i = 1; i < t.Length; i++)
        {
            string[] refs = t[i].Split('/');
            mesh.Vertices.Add(_positions[Index(refs[0], _positions.Count, "vertex")]);
            if (refs.Length > 1 && refs[1].Length > 0)
                Index(refs[1], _uvCount, "texture coordinate");
            if (refs.Length > 2 && refs[2].Length > 0)
                Index(refs[2], _normalCount, "normal");
        }
        mesh.FaceCount++;
    }

    // OBJ indices are 1-based; negative ones count back from the last element read.
    private int Index(string text, int count, string what)
    {
        if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
            throw Error($"cannot read {what} index '{text}'.");
        int index = i > 0 ? i - 1 : count + i;
        return i != 0 && index >= 0 && index < count ? index : throw Error($"{what} index {i} is out of range.");
    }

    private void ReadMtl(string file)
    {
        Material? material = null;
        foreach (string raw in File.ReadLines(file))
        {
            if (Tokens(raw) is not { } t)
                continue;
            if (t[0] == "newmtl")
            {
                material = _scene.Materials[MaterialIndex(Rest(raw, t[0]))];
                continue;
            }
            if (material is not null && TextureStatements.Contains(t[0].ToLowerInvariant()) && TexturePath(t) is { Length: > 0 } texture)
                material.Textures.Add(new TextureSlot(texture));
        }
    }

    private static readonly string[] TextureStatements =
        ["map_kd", "map_ks", "map_ka", "map_ke", "map_bump", "bump", "norm", "map_kn", "map_ns", "map_d", "disp", "refl", "map_pr", "map_pm", "map_ps"];

    // Skips the statement's options (-s 1 1 1, -bm 0.5, -clamp on ...); the rest is the file name.
    private static string TexturePath(string[] t)
    {
        int i = 1;
        while (i < t.Length - 1 && t[i].StartsWith('-'))
        {
            string option = t[i++];
            if (option is "-o" or "-s" or "-t")
            {
                for (int n = 0; n < 3 && i < t.Length - 1 && float.TryParse(t[i], NumberStyles.Float, CultureInfo.InvariantCulture, out _); n++)
                    i++;
            }
            else
            {
                i += option == "-mm" ? 2 : 1;
            }
        }
        return i < t.Length ? string.Join(' ', t[i..]) : string.Empty;
    }
}
