// Stand-in for the glTFLoader package (not served here): only the members AldeZa calls.
// Reads the JSON of a .gltf file, or the JSON chunk of a binary .glb container; buffers are not read.
using System.Buffers.Binary;
using System.Text;
using System.Text.Json;
using glTFLoader.Schema;

namespace glTFLoader;

public static class Interface
{
    private const uint GlbMagic = 0x46546C67;     // "glTF"
    private const uint JsonChunkType = 0x4E4F534A; // "JSON"

    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNameCaseInsensitive = true,
        AllowTrailingCommas = false,
    };

    /// <summary>Reads a glTF 2.0 document (.gltf or .glb) from disk.</summary>
    /// <exception cref="InvalidDataException">The file is not a glTF 2.0 document.</exception>
    public static Gltf LoadModel(string filePath)
    {
        byte[] bytes = File.ReadAllBytes(filePath);
        ReadOnlySpan<byte> json = bytes.Length >= 4 && BinaryPrimitives.ReadUInt32LittleEndian(bytes) == GlbMagic
            ? JsonChunk(bytes)
            : bytes;
        if (json.StartsWith("\uFEFF"u8))
            json = json[3..];

        Gltf? gltf;
        try
        {
            gltf = JsonSerializer.Deserialize<Gltf>(json, Options);
        }
        catch (JsonException ex)
        {
            throw new InvalidDataException($"'{Path.GetFileName(filePath)}' is not a valid glTF file: {ex.Message}", ex);
        }

        string? version = gltf?.Asset?.Version;
        if (gltf is null || string.IsNullOrEmpty(version))
            throw new InvalidDataException($"'{Path.GetFileName(filePath)}' is not a glTF file: it has no asset version.");
        if (!version.StartsWith("2."))
            throw new NotSupportedException($"glTF version {version} is not supported; only 2.x files can be read.");
        return gltf;
    }

    private static ReadOnlySpan<byte> JsonChunk(byte[] bytes)
    {
        // 12-byte header: magic, version, total length; then chunks of length, type, data.
        if (bytes.Length < 20)
            throw new InvalidDataException("Binary glTF file is truncated.");
        uint version = BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(4));
        if (version != 2)
            throw new NotSupportedException($"Binary glTF version {version} is not supported.");
        uint chunkLength = BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(12));
        uint chunkType = BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(16));
        if (chunkType != JsonChunkType)
            throw new InvalidDataException($"First chunk of the binary glTF file is '{Encoding.ASCII.GetString(bytes, 16, 4)}', not 'JSON'.");
        if (chunkLength > bytes.Length - 20)
            throw new InvalidDataException("Binary glTF JSON chunk runs past the end of the file.");
        return bytes.AsSpan(20, (int)chunkLength);
    }
}
