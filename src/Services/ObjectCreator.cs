using System.Net;
using System.Text;
using Avalonia.Media;
using AldeZa.Helpers;
using AldeZa.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AldeZa.Services;

/// <summary>
/// Puts the user's model into the project: copies it with the files it names, writes
/// js/App/model.js for it, and writes the texture and replacement groups of the page's menu.
/// </summary>
public class ObjectCreator : IObjectCreator
{
    private readonly AppState _appState;
    private readonly IProjectCreator _projectCreator;
    private readonly IHtmlCreator _htmlCreator;
    /// <summary>
    /// The USD server's loop. It is restarted when it is missing or has completed.
    /// </summary>
    private Task? _usdServerLoop;

    private ModelConfig Model => _appState.CurrentModelState;
    /// <summary>
    /// Page URLs and copy targets use these folders: [1] models and sidecars, [5] menu images, [4]
    /// environment maps.
    /// </summary>
    private static string ModelFolder => ProjectCreator.FoldersToCopy[1];
    private static string ImagesFolder => ProjectCreator.FoldersToCopy[5];

    public ObjectCreator(AppState appState, IProjectCreator projectCreator, IHtmlCreator htmlCreator)
    {
        _appState = appState;
        _projectCreator = projectCreator;
        _htmlCreator = htmlCreator;
    }

    /// <summary>
    /// Starts the USD upload server (once from here) and makes sure MainApp.js imports the
    /// exporter the main window calls through app.exportObjAsUSD.
    /// </summary>
    public async Task EnsureUsdExporterPresence()
    {
        // Without a project, nothing is started or written.
        if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath)) return;

        // True when there is no task or it has finished, so a stopped server is started again.
        // Uploads go to "Exports".
        if (_usdServerLoop is not { IsCompleted: false })
        {
            var server = UsdExportServer.Instance(_appState, _projectCreator, "Exports", msg => NotificationService.Status.Message = msg, () => { });
            _usdServerLoop = server.StartAsync();
        }

        const string import = "import { exportObjAsUSD } from './App/usdzExporter.js';";
        // TryAdd keeps any value already stored under the key.
        _appState.AllMainAppImports.TryAdd("UsdzObjExport", import);
        var mainApp = Path.Combine(_projectCreator.CurrentProject.FullPath, "js", "MainApp.js");
        // The whole import block is rewritten only when MainApp.js exists and lacks this exact
        // line.
        if (File.Exists(mainApp) && !(await File.ReadAllTextAsync(mainApp)).Contains(import))
            await _htmlCreator.EditHTML("/*! START_ALL_MAIN_IMPORTS */", "/*! END_ALL_MAIN_IMPORTS */", _htmlCreator.WriteMainImports(), "js", "MainApp.js");
    }

    /// <summary>
    /// The USDZ file is not made here in either case: after the page reloads, the main window asks
    /// it for one (ModelMaterialsViewModel.WriteUsdFile).
    /// </summary>
    public async Task LoadObjToScene(bool doNotGenerateUsdzFile)
    {
        // Without a project or an existing model file, nothing is written.
        if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath) || !File.Exists(Model.Path)) return;

        var (modelFile, mtlFile) = CopyModelFiles(Model.Path);
        // A missing environment file gives null, and model.js is then written without an
        // environment map.
        var envFile = File.Exists(Model.EnvMap.Path) ? _projectCreator.FileCopy(Model.EnvMap.Path, ProjectCreator.FoldersToCopy[4]) : null;
        // model.js is replaced whole on every call.
        await File.WriteAllTextAsync(Path.Combine(_projectCreator.CurrentProject.FullPath, "js", "App", "model.js"), ModelJs(modelFile, mtlFile, envFile));

        _htmlCreator.SetAnimations();
        _htmlCreator.SetCameras();
        _htmlCreator.SetMappingControls();
        _htmlCreator.SetMaterialControls();
        // The logic builders change the import list, so the imports are built after them.
        var mainApp = new List<(string StartMarker, string EndMarker, string Replacement)>
        {
            ("/*! START_ANIM_LOGIC */", "/*! END_ANIM_LOGIC */", _htmlCreator.SetAnimJsLogic()),
            ("/*! START_CAMERA_LOGIC */", "/*! END_CAMERA_LOGIC */", _htmlCreator.SetCameraJsLogic()),
        };
        mainApp.Add(("/*! START_ALL_MAIN_IMPORTS */", "/*! END_ALL_MAIN_IMPORTS */", _htmlCreator.WriteMainImports()));
        await _htmlCreator.EditHTMLBatch(mainApp, "js", "MainApp.js");

        // Menu groups are rebuilt after the model is in place.
        await SetTexturesForObject();
    }

    /// <summary>
    /// Rewrites the menu's texture groups (one per AssignedTexture) and replacement groups (one per
    /// SwapObject), copying their images and models into the project, then the menu in index.html.
    /// </summary>
    public async Task SetTexturesForObject()
    {
        if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath)) return;

        var menu = _appState.CurrentProjectConfig.MenuItems;
        // Both categories are emptied first, so groups removed from the model do not linger.
        menu.ClearCategory("TextureGroups");
        menu.ClearCategory("SwapGroups");
        int groups = 0, images = 0, swaps = 0;

        foreach (var group in Model.AllTextures)
        {
            var sb = new StringBuilder();
            // Images whose file is missing are skipped without notice.
            foreach (var texture in group.Textures.Where(t => File.Exists(t.Path)))
            {
                var url = Url(ImagesFolder, _projectCreator.FileCopy(texture.Path, ImagesFolder));
                var title = WebUtility.HtmlEncode(string.IsNullOrEmpty(texture.JustImageName) ? Path.GetFileName(texture.Path) : texture.JustImageName);
                // The URL needs no Js escaping: EscapeDataString leaves no quote or backslash in
                // the file part. Only the group name is escaped.
                sb.AppendLine($"""<img class="texThumb" src="{url}" alt="{title}" title="{title}" style="width:64px;height:64px;object-fit:cover;cursor:pointer;margin:2px" onclick="setObjTexture('{Js(group.Name)}', '{url}')">""");
                images++;
            }
            // A group with no existing image gets no menu entry and is not counted.
            if (sb.Length == 0) continue;
            var label = string.IsNullOrEmpty(group.Features.NiceName) ? $"Textures assigned for {group.Name}" : group.Features.NiceName;
            // ObjectName ties the panel to the object the raycaster picks.
            menu.AddOrUpdate(label, true, group.Name, ObjectName(group.Name), sb.ToString(), "TextureGroups");
            groups++;
        }

        foreach (var swap in Model.AllObjectSwaps)
        {
            var sb = new StringBuilder();
            var o = swap.Options;
            // Each existing replacement is copied with its sidecar files, just like the main
            // model.
            foreach (var item in swap.Replacements.Where(r => File.Exists(r.Path)))
            {
                var (file, mtl) = CopyModelFiles(item.Path);
                // The third argument appears only for an .obj whose .mtl was found.
                var args = $"'{Js(swap.Name)}', '{Url(ModelFolder, file)}'" + (mtl == null ? "" : $", '{Url(ModelFolder, mtl)}'");
                var title = WebUtility.HtmlEncode(Path.GetFileNameWithoutExtension(item.Path));
                // Shows the thumbnail when its file exists, otherwise the model's name as text.
                var face = File.Exists(item.Thumbnail.Path)
                    ? $"""<img src="{Url(ImagesFolder, _projectCreator.FileCopy(item.Thumbnail.Path, ImagesFolder))}" alt="{title}" style="width:64px;height:64px;object-fit:cover">"""
                    : title;
                sb.AppendLine($"""<button class="button swapItem" title="{title}" style="background:{Hex(o.LabelBackground)};color:{Hex(o.LabelForeground)};font-size:{o.LabelFontSize.DtoJs()}px" onclick="swapObject({args})">{face}</button>""");
            }
            if (sb.Length == 0) continue;
            var label = string.IsNullOrEmpty(o.NiceName) ? $"Replacement objects for {swap.Name}" : o.NiceName;
            menu.AddOrUpdate(label, true, swap.Name, ObjectName(swap.Name), sb.ToString(), "SwapGroups");
            // Groups are counted, not buttons. Images counts texture images only: two groups of
            // three give "Mat. Groups: 2" and "Images: 6".
            swaps++;
        }

        var stats = _appState.CurrentProjectConfig.SceneStats;
        stats.LabelSceneImgGroups = $"Mat. Groups: {groups}";
        stats.LabelSceneSwapGroups = $"Rep. Groups: {swaps}";
        stats.LabelSceneImg = $"Images: {images}";

        // Written after both categories are complete.
        await _htmlCreator.SetMainMenu();
    }

    /// <summary>
    /// Copies a model into assets/model with the files it names (.gltf: buffers and images; .obj:
    /// its .mtl and the maps the .mtl names). The copies point at the copied (cleaned) names.
    /// Returns the project file names of the model and of its .mtl.
    /// </summary>
    private (string Model, string? Mtl) CopyModelFiles(string path)
    {
        var modelFile = _projectCreator.FileCopy(path, ModelFolder);
        // For .gltf, the plain copy at this path is later overwritten with the rewritten JSON.
        var target = Path.Combine(_projectCreator.CurrentProject.FullPath, ModelFolder, modelFile);
        // Relative references in the model resolve from the source file's folder.
        var dir = Path.GetDirectoryName(Path.GetFullPath(path))!;
        // Lowercased, so ".GLTF" and ".OBJ" match too.
        var ext = Path.GetExtension(path).ToLowerInvariant();

        // Formats other than .gltf and .obj, .glb included, are copied as they are, with no
        // sidecars.
        if (ext == ".gltf")
        {
            var json = JObject.Parse(File.ReadAllText(path));
            // Only buffer and image URIs are followed. Tokens that are not plain values are
            // skipped.
            foreach (var uri in json.SelectTokens("$.buffers[*].uri").Concat(json.SelectTokens("$.images[*].uri")).OfType<JValue>())
            {
                var reference = (string?)uri.Value ?? "";
                // Embedded data URIs stay in the JSON.
                if (reference.StartsWith("data:", StringComparison.OrdinalIgnoreCase)) continue;
                // A reference that cannot be resolved is left unchanged.
                var copied = CopySidecar(dir, Uri.UnescapeDataString(reference));
                // The copied name is escaped again for the URI: "my tex.png" is written as
                // "my%20tex.png".
                if (copied != null) uri.Value = Uri.EscapeDataString(copied);
            }
            // The JSON is rewritten in indented form.
            File.WriteAllText(target, json.ToString());
            return (modelFile, null);
        }

        if (ext != ".obj") return (modelFile, null);

        // Only the first mtllib line is used. [7..] drops "mtllib ", so "mtllib chair.mtl" gives
        // "chair.mtl". Without one, the model's base name plus ".mtl" is tried.
        var mtlName = File.ReadLines(path).Select(l => l.Trim())
            .FirstOrDefault(l => l.StartsWith("mtllib ", StringComparison.Ordinal))?[7..].Trim()
            ?? Path.GetFileNameWithoutExtension(path) + ".mtl";
        var mtlPath = Resolve(dir, mtlName);
        // Without its .mtl, the model is copied alone and loads with OBJLoader's default
        // materials.
        if (mtlPath == null) return (modelFile, null);

        var mtlFile = _projectCreator.FileCopy(mtlPath, ModelFolder);
        var mtlDir = Path.GetDirectoryName(mtlPath)!;
        var lines = File.ReadAllLines(mtlPath).Select(line =>
        {
            // Map lines: "map_Kd [options] file"; the file is the last word.
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A map line needs its keyword and at least one more word. All other lines keep their
            // text.
            if (words.Length < 2 || !IsMapKeyword(words[0])) return line;
            var copied = CopySidecar(mtlDir, words[^1]);
            // Options stay and the file name becomes the copied name. The line is rejoined with
            // single spaces, so indentation and spacing are lost.
            return copied == null ? line : string.Join(' ', words[..^1].Append(copied));
        }).ToList();
        // Overwrites the plain copy FileCopy made.
        File.WriteAllLines(Path.Combine(_projectCreator.CurrentProject.FullPath, ModelFolder, mtlFile), lines);
        return (modelFile, mtlFile);
    }

    /// <summary>
    /// Any "map_" keyword in any case, plus the listed words.
    /// </summary>
    private static bool IsMapKeyword(string word) =>
        word.StartsWith("map_", StringComparison.OrdinalIgnoreCase) ||
        new[] { "bump", "disp", "decal", "refl", "norm" }.Contains(word, StringComparer.OrdinalIgnoreCase);

    private string? CopySidecar(string dir, string reference)
    {
        var path = Resolve(dir, reference);
        // Sidecar images go to the model folder, not the images folder.
        return path == null ? null : _projectCreator.FileCopy(path, ModelFolder);
    }

    /// <summary>A file named relative to dir, or by its bare name beside it; null when neither exists.</summary>
    private static string? Resolve(string dir, string reference)
    {
        // Backslashes become slashes, so Windows-style references resolve on other platforms.
        // "tex\wood.jpg" tries dir/tex/wood.jpg, then dir/wood.jpg.
        reference = reference.Replace('\\', '/');
        return new[] { Path.Combine(dir, reference), Path.Combine(dir, Path.GetFileName(reference)) }.FirstOrDefault(File.Exists);
    }

    /// <summary>
    /// js/App/model.js for the model's extension: createModel(scene, onProgress) resolves to the
    /// loaded root (MainApp adds it to the scene), createAnimations(object) gives the mixer and one
    /// action per clip. It also defines the page helpers the menu groups call.
    /// </summary>
    private string ModelJs(string modelFile, string? mtlFile, string? envFile)
    {
        var ext = Path.GetExtension(modelFile).TrimStart('.').ToLowerInvariant();
        var isGltf = ext is "gltf" or "glb";
        // Names are deduplicated when the import line is written, so adding one twice is harmless.
        var three = new List<string> { "AnimationMixer", "BoxHelper", "TextureLoader", "SRGBColorSpace", "RepeatWrapping", "Float32BufferAttribute" };
        var addons = new StringBuilder();
        string createLoader;

        if (isGltf)
        {
            addons.AppendLine("import { GLTFLoader } from 'three/addons/loaders/GLTFLoader.js';");
            addons.AppendLine("import { DRACOLoader } from 'three/addons/loaders/DRACOLoader.js';");
            // HtmlCreator.SetDracoLoaderOnNpmChange swaps this whole line when CDN/NPM changes.
            var decoderLine = _appState.CurrentProjectConfig.UseCdnOrNpm == "rbFromNpm"
                ? "   dracoLoader.setDecoderPath( './node_modules/three/examples/jsm/libs/draco/' );"
                : "    dracoLoader.setDecoderPath( 'https://www.gstatic.com/draco/versioned/decoders/1.5.7/' );";
            createLoader = $$"""
                async function createLoader() {
                    const dracoLoader = new DRACOLoader();
                {{decoderLine}}
                    return new GLTFLoader().setDRACOLoader(dracoLoader);
                }
                """;
        }
        else if (ext == "obj")
        {
            addons.AppendLine("import { OBJLoader } from 'three/addons/loaders/OBJLoader.js';");
            addons.AppendLine("import { MTLLoader } from 'three/addons/loaders/MTLLoader.js';");
            // swapObject passes its own .mtl URL. When it passes none, this default, the main
            // model's .mtl, applies. An empty URL skips materials.
            createLoader = $$"""
                async function createLoader(mtlUrl = '{{(mtlFile == null ? "" : Url(ModelFolder, mtlFile))}}') {
                    const loader = new OBJLoader();
                    if (mtlUrl) {
                        const materials = await new MTLLoader().loadAsync(mtlUrl);
                        materials.preload();
                        loader.setMaterials(materials);
                    }
                    return loader;
                }
                """;
        }
        else
        {
            // Any other extension gets ColladaLoader.
            var loader = ext switch { "fbx" => "FBXLoader", "3ds" => "TDSLoader", _ => "ColladaLoader" };
            addons.AppendLine($"import {{ {loader} }} from 'three/addons/loaders/{loader}.js';");
            createLoader = $"async function createLoader() {{ return new {loader}(); }}";
        }

        // "Back" is checked before "Front". Anything else gives DoubleSide.
        var side = Model.MaterialSide.Contains("Back") ? "BackSide" : Model.MaterialSide.Contains("Front") ? "FrontSide" : "DoubleSide";
        three.Add(side);

        var env = new StringBuilder();
        var envUse = "";
        if (envFile != null)
        {
            var envExt = Path.GetExtension(envFile).ToLowerInvariant();
            // .hdr and .hdri use HDRLoader and .exr uses EXRLoader. Other images use
            // TextureLoader, which the three import already holds.
            var envLoader = envExt is ".hdr" or ".hdri" ? "HDRLoader" : envExt == ".exr" ? "EXRLoader" : "TextureLoader";
            if (envLoader != "TextureLoader") addons.AppendLine($"import {{ {envLoader} }} from 'three/addons/loaders/{envLoader}.js';");
            three.Add("EquirectangularReflectionMapping");
            var e = Model.EnvMap;
            // Only plain images are marked sRGB. HDR and EXR textures keep the loader's colour
            // space.
            var colorSpace = envLoader == "TextureLoader" ? "texture.colorSpace = SRGBColorSpace;" : "";
            // Loaded once and shared by every material. A failed load resolves to null, so
            // materials skip the map instead of rejecting.
            env.AppendLine($$"""
                const envMap = new Promise((resolve) => new {{envLoader}}().load('{{Url(ProjectCreator.FoldersToCopy[4], envFile)}}', (texture) => {
                    texture.mapping = EquirectangularReflectionMapping;
                    {{colorSpace}}
                    resolve(texture);
                }, undefined, () => resolve(null)));
                """);
            // Inserted in setupMeshes' material loop, so replacements get the map too. Rotations
            // are written in radians.
            envUse = $$"""
                            envMap.then((texture) => {
                                if (!texture) return;
                                m.envMap = texture;
                                m.envMapIntensity = {{e.MapIntensity.DtoJs()}};
                                m.envMapRotation?.set({{Rad(e.RotX)}}, {{Rad(e.RotY)}}, {{Rad(e.RotZ)}});
                                m.needsUpdate = true;
                            });
                """;
        }

        var plane = "";
        var g = Model.GroundPlane;
        if (g.CreateGroundPlane)
        {
            // Any unlisted name gives MeshStandardMaterial.
            var material = g.Material switch
            {
                "Physical Material" => "MeshPhysicalMaterial",
                "Phong Material" => "MeshPhongMaterial",
                "Lambert Material" => "MeshLambertMaterial",
                "Normal Material" => "MeshNormalMaterial",
                "Toon Material" => "MeshToonMaterial",
                "Shadow Material" => "ShadowMaterial",
                _ => "MeshStandardMaterial"
            };
            three.AddRange(["Mesh", "PlaneGeometry", material]);
            // MeshNormalMaterial takes no colour, so the option is left out.
            var color = material == "MeshNormalMaterial" ? "" : $"color: '{Hex(g.MaterialColor)}', ";
            // Transparent only below opacity 1. The -π/2 turn on x lays the plane flat on the XZ
            // floor.
            plane = $$"""
                            const plane = new Mesh(new PlaneGeometry({{g.Width.DtoJs()}}, {{g.Height.DtoJs()}}), new {{material}}({ {{color}}opacity: {{g.Opacity.DtoJs()}}, transparent: {{(g.Opacity < 1 ? "true" : "false")}} }));
                            plane.name = 'groundPlane';
                            plane.rotation.x = -Math.PI / 2;
                            plane.position.y = {{g.PosY.DtoJs()}};
                            plane.scale.setScalar({{g.Scale.DtoJs()}});
                            plane.receiveShadow = true;
                            scene.add(plane);
                """;
        }

        // JS needs lowercase literals; C# bool.ToString gives "True".
        var b = (bool v) => v ? "true" : "false";
        // A $$ raw string: single braces are literal JS, and {{ }} marks interpolation.
        return $$"""
            import { {{string.Join(", ", three.Distinct())}} } from 'three';
            {{addons}}
            // Written by AldeZa for the uploaded model; rewritten on every upload.
            const modelUrl = '{{Url(ModelFolder, modelFile)}}';

            // Object setup: the model file's up axis (turned to the page's Y), UVs for meshes that have
            // none (uvType 0 box, 1 planar, 2 cylindrical, 3 spherical, along/around uvAxis), and picks
            // limited to the meshes the menu groups name.
            const upAxis = '{{Model.UpDirection}}';
            const addMissingUv = {{b(Model.AddMissingUv)}};
            const uvType = {{Model.SelectedUvType}};
            const uvAxis = '{{Model.UvMapAxis}}';
            const raycastLimited = {{b(Model.RaycastLimited)}};
            const groupKeys = {{JsonConvert.SerializeObject(Model.AllTextures.Select(t => t.Name).Concat(Model.AllObjectSwaps.Select(s => s.Name)))}};

            {{createLoader}}

            {{env}}
            // 'All' projects each vertex along the axis its normal points along most.
            function addUv(geometry) {
                if (!geometry.attributes.normal) geometry.computeVertexNormals();
                geometry.computeBoundingBox();
                const { min, max } = geometry.boundingBox;
                const size = max.clone().sub(min).toArray().map((s) => s || 1);
                const side = Math.max(...size);
                const { position, normal } = geometry.attributes;
                const uv = [];
                for (let i = 0; i < position.count; i++) {
                    const q = [position.getX(i) - min.x, position.getY(i) - min.y, position.getZ(i) - min.z];
                    const n = [normal.getX(i), normal.getY(i), normal.getZ(i)].map(Math.abs);
                    const a = uvAxis === 'All' ? n.indexOf(Math.max(...n)) : 'XYZ'.indexOf(uvAxis);
                    const [b, c] = [(a + 1) % 3, (a + 2) % 3];
                    const d = q.map((v, k) => v / size[k] - 0.5);
                    const around = Math.atan2(d[c], d[b]) / (2 * Math.PI) + 0.5;
                    uv.push(...[
                        [q[b] / side, q[c] / side],
                        [d[b] + 0.5, d[c] + 0.5],
                        [around, d[a] + 0.5],
                        [around, 1 - Math.acos(d[a] / (Math.hypot(...d) || 1)) / Math.PI],
                    ][uvType]);
                }
                geometry.setAttribute('uv', new Float32BufferAttribute(uv, 2));
            }

            function setupMeshes(object) {
                object.traverse((o) => {
                    if (!o.isMesh) return;
                    if (addMissingUv && !o.geometry.attributes.uv) addUv(o.geometry);
                    o.castShadow = {{b(Model.CastShadows)}};
                    o.receiveShadow = {{b(Model.ReceiveShadows)}};
                    o.frustumCulled = {{b(Model.UseCulling)}};
                    [o.material].flat().forEach((m) => {
                        if (!m) return;
                        m.side = {{side}};
            {{envUse}}
                    });
                });
            }

            // Resolves to the loaded root object (not yet added to the scene), or rejects.
            export async function createModel(scene, onProgress = () => {}) {
                const loader = await createLoader();
                return new Promise((resolve, reject) => {
                    loader.load(modelUrl, (result) => {
                        const object = result.scene ?? result;
                        object.animations = result.animations?.length ? result.animations : (object.animations ?? []);
                        object.userData.cameras = result.cameras ?? [];
                        object.position.set({{Model.PosX.DtoJs()}}, {{Model.PosY.DtoJs()}}, {{Model.PosZ.DtoJs()}});
                        object.rotation.set({{Rad(Model.RotX)}}, {{Rad(Model.RotY)}}, {{Rad(Model.RotZ)}});
                        object.scale.setScalar({{Model.Scale.DtoJs()}});
                        if (upAxis === 'X') object.rotateZ(Math.PI / 2);
                        if (upAxis === 'Z') object.rotateX(-Math.PI / 2);
                        setupMeshes(object);
                        if (raycastLimited) {
                            const picks = groupKeys.flatMap((key) => targetsOf(key, object));
                            object.traverse((o) => o.isMesh && !picks.includes(o) && (o.userData.noPick = true));
                        }
            {{plane}}
            {{_htmlCreator.AddObjHelper()}}
                        resolve(object);
                    }, (e) => e.total && onProgress(Math.round((e.loaded / e.total) * 100)), reject);
                });
            }

            // One action per clip, none started; MainApp keeps them as animActions.
            export function createAnimations(object) {
                const mixer = new AnimationMixer(object);
                const actions = object.animations.map((clip) => mixer.clipAction(clip));
                return { mixer, actions };
            }

            // The meshes a menu group names: "Global" (the selected object, else the whole model) or
            // the tree's "P: mesh*M: material" (by mesh name, else by material name).
            function targetsOf(key, root = window.app.object) {
                const app = window.app;
                const found = [];
                if (key === 'Global') {
                    (app.selected ?? root)?.traverse((o) => o.isMesh && found.push(o));
                    return found;
                }
                const [mesh, mat] = key.replace(/(^|\*)[OPM]: /g, '$1').split('*');
                root?.traverse((o) => {
                    if (o.isMesh && (o.name === mesh || o.parent?.name === mesh || [o.material].flat().some((m) => m?.name === (mat ?? mesh)))) found.push(o);
                });
                return found;
            }

            // Texture group images call this: the image becomes the map of the group's meshes.
            window.setObjTexture = (key, url) => new TextureLoader().load(url, (texture) => {
                texture.colorSpace = SRGBColorSpace;
                texture.flipY = {{b(!isGltf)}};
                texture.wrapS = texture.wrapT = RepeatWrapping;
                targetsOf(key).forEach((o) => [o.material].flat().forEach((m) => {
                    if (!m) return;
                    m.map = texture;
                    m.needsUpdate = true;
                }));
            });

            // Replacement group buttons call this: the replacement model takes the place (and the
            // transform) of the group's object, which is hidden.
            const swaps = {};
            window.swapObject = async (key, url, mtlUrl) => {
                swaps[key]?.removeFromParent();
                const targets = targetsOf(key);
                if (!targets.length) return;
                const result = await (await createLoader(mtlUrl)).loadAsync(url);
                const replacement = result.scene ?? result;
                setupMeshes(replacement);
                replacement.position.copy(targets[0].position);
                replacement.quaternion.copy(targets[0].quaternion);
                replacement.scale.copy(targets[0].scale);
                targets[0].parent.add(replacement);
                targets.forEach((o) => (o.visible = false));
                swaps[key] = replacement;
            };

            """;
    }

    /// <summary>The object name the page's raycaster matches a menu panel by (data-valueText).</summary>
    private static string ObjectName(string groupName) =>
        groupName.Split('*')[0].Replace("O: ", "").Replace("P: ", "").Replace("M: ", "");

    /// <summary>
    /// Only the file part is escaped: ("assets/model", "my chair.obj") gives
    /// "assets/model/my%20chair.obj".
    /// </summary>
    private static string Url(string folder, string file) => folder + "/" + Uri.EscapeDataString(file);

    /// <summary>Text for a single-quoted JS string inside a double-quoted HTML attribute.</summary>
    private static string Js(string s) => s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "&quot;");

    /// <summary>
    /// Alpha is dropped: R 0, G 128, B 255 gives "#0080FF".
    /// </summary>
    private static string Hex(Color c) => $"#{c.R:X2}{c.G:X2}{c.B:X2}";

    /// <summary>
    /// Degrees to radians: 90 gives π/2, about 1.5708.
    /// </summary>
    private static string Rad(double degrees) => (degrees * Math.PI / 180).DtoJs();
}
