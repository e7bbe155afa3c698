/*
 * Generates three.js JavaScript for the lights held in the app state and splices it between marker
 * comments in the project's lights.js and MainApp.js, with index.html also receiving edits, all
 * through IHtmlCreator. UpdateSceneLightsAsync drives the main pass. CreateLights runs first and,
 * as a side effect, fills the main and jsm import lists that WriteModuleImports reads afterwards,
 * so the order of the block builders matters. Slider HTML for light intensities is stored in the
 * project's "Lights" menu item. AddGizmoControl and ClearEditor add and remove a TransformControls
 * editing block and share the tranformControlInFile flag. AddGizmoControl also reuses the
 * target-button markup that the last CreateLights pass left in addBtnToFront.
 */
namespace AldeZa.Services;

using Avalonia.Media;
using AldeZa.Helpers;
using AldeZa.Models;
using System.Collections.ObjectModel;
using System.Text;

/// <summary>
/// Builds the scene lights code and writes it into the project files
/// </summary>
public class LightsCreator : ILightsCreator
{
    public ProjectConfig CurrentProjectConfig => _appState.CurrentProjectConfig;

    /// <summary>
    /// Falls back to true when no project config is loaded, so helpers are emitted by default.
    /// </summary>
    public bool AddHelper => _appState.CurrentProjectConfig?.AddLightHelper ?? true;
    /// <summary>
    /// Helper size text passed to the helper constructors, or "1" when no project config is loaded.
    /// </summary>
    public string HelperSize => _appState.CurrentProjectConfig?.LightHelperSize.DtoJs() ?? "1";
    /// <summary>
    /// Falls back to true when no project config is loaded.
    /// </summary>
    public bool IncLightSlider => _appState.CurrentProjectConfig?.IncLightSliders ?? true;
    /// <summary>
    /// Reads through CurrentLightsConfig without a null check, so that config must be set before
    /// any member that uses AllLights runs.
    /// </summary>
    public ObservableCollection<ILight> AllLights => _appState.CurrentLightsConfig.AllLights;

    private readonly IProjectCreator _projectCreator;
    private readonly IHtmlCreator _htmlCreator;
    private readonly AppState _appState;
    /// <summary>
    /// Holds the most recent generated block; every Write method and CreateLights overwrite it
    /// before returning it.
    /// </summary>
    private string sceneWrite = string.Empty;

    /// <summary>
    /// Set by AddGizmoControl after the editor block is written; ClearEditor only rewrites the
    /// files while this is true, then resets it.
    /// </summary>
    bool tranformControlInFile = false;
    /// <summary>
    /// Holds the result of the latest CheckIfLightInFile call, which refreshes it for each light
    /// inside CreateLights.
    /// </summary>
    bool lightIsInFile = false;
    /// <summary>
    /// Number of rect area lights written so far in the current CreateLights pass. The uniforms
    /// init call and the addon imports are emitted only while it is still 0.
    /// </summary>
    int rectCount = 0;

    /// <summary>
    /// Class names imported from 'three'; duplicates are allowed here because WriteModuleImports
    /// applies Distinct.
    /// </summary>
    private readonly List<string> main = [];
    /// <summary>
    /// Addon module names (helpers, loaders, rect light support) that WriteModuleImports turns into
    /// per-file addon imports.
    /// </summary>
    private readonly List<string> jsm = [];

    /// <summary>
    /// Name of the light currently being written. SetShadow, SetLightTarget and SetSpotLightMap
    /// read this field, so it must be set before they are called for a light.
    /// </summary>
    private string cleanLightName = string.Empty;
    /// <summary>
    /// Starts as the empty marker pair. CreateLights swaps in the button markup when a directional
    /// or spot light has LookAt, and AddGizmoControl writes whatever is here into index.html.
    /// </summary>
    private string addBtnToFront = $@"<!--START_TRANSFORM_EDIT-->{System.Environment.NewLine}<!--END_TRANSFORM_EDIT-->";

    public LightsCreator(AppState appState, IProjectCreator projectCreator, IHtmlCreator htmlCreator)
    {
        _appState = appState;
        _projectCreator = projectCreator;
        _htmlCreator = htmlCreator;
    }

    /// <summary>
    /// Regenerates all light-related blocks, edits lights.js and MainApp.js, tidies whitespace,
    /// rebuilds the main menu and updates the light-count label.
    /// </summary>
    public async Task UpdateSceneLightsAsync()
    {
        // Nothing can be written without a project folder, because every edit and
        // CheckIfLightInFile resolve paths under FullPath.
        if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
        {
            await DialogHelper.ShowMessage("Please create project first.", "Project not created");
            return;
        }

        // With no lights the method continues after the message. Every block then comes out as a
        // bare marker pair, SetLightSliders removes the Lights menu item, and WriteMainImport
        // drops the "Lights" import.
        if (AllLights.Count <= 0)
        {
            await DialogHelper.ShowMessage("Please add lights to scene.", "Light list is Empty");
        }

        // Each tuple holds a start marker, an end marker and the replacement text, which carries
        // the markers itself. The elements are evaluated in order, so CreateLights fills main and
        // jsm before WriteModuleImports reads them; moving the imports entry above the lights
        // entry would leave stale imports.
        List<(string, string, string)> jsTuple = [
            ("/*! START_LIGHTS */", "/*! END_LIGHTS */", await CreateLights()),
            ("/*! START_LIGHT_VARS */", "/*! END_LIGHT_VARS */", WriteLightVars()),
            ("/*! START_SHADOWS */", "/*! END_SHADOWS */", WriteShadowsJsLogic()),
            ("/*! IMPORTS_START */", "/*! IMPORTS_END */", WriteModuleImports())
        ];

        // Updates CurrentProjectConfig.MenuItems, which must happen before SetMainMenu is called
        // near the end of this method.
        SetLightSliders();

        // WriteMainImport runs first and adds or removes the "Lights" entry in AllMainAppImports,
        // ahead of the _htmlCreator.WriteMainImports call in the same list.
        List<(string, string, string)> mainAppJs = [
            ("/*! START_LIGHTS */", "/*! END_LIGHTS */", WriteMainImport()),
            ("/*! START_ALL_MAIN_IMPORTS */", "/*! END_ALL_MAIN_IMPORTS */", _htmlCreator.WriteMainImports())
        ];


        // Target files are given as path segments; lights.js sits under js/App, the same location
        // CheckIfLightInFile reads.
        var tupleOfFilesToEdit = new[]
        {
            (new[] { "js", "App", "lights.js"}, jsTuple),
            (new[] { "js", "MainApp.js"}, mainAppJs)
        };

        // One batch call per file applies all of that file's marker replacements.
        foreach (var (path, replacements) in tupleOfFilesToEdit)
        {
            await _htmlCreator.EditHTMLBatch(replacements, path);
        }

        await _htmlCreator.CleanFileWhiteSpace(["js", "App", "lights.js"]);
        await _htmlCreator.CleanFileWhiteSpace(["index.html"]);

        await _htmlCreator.SetMainMenu();

        // For example, three lights give the label "Lights: 3".
        _appState.CurrentProjectConfig.SceneStats.LabelSceneLights = $"Lights: " + AllLights.Count;
    }

    /// <summary>
    /// Builds the lights block for lights.js, including its markers. Each light becomes a const
    /// declaration with its name set and a push onto allLights; optional shadow, map, target and
    /// helper lines follow. The method also resets and refills main, jsm, rectCount and
    /// addBtnToFront, so it must run before WriteModuleImports and before AddGizmoControl.
    /// </summary>
    public async Task<string> CreateLights()
    {
        // Per-pass state is reset so that imports, the rect counter and the button markup reflect
        // only the current light list.
        main.Clear();
        jsm.Clear();
        rectCount = 0;
        addBtnToFront = $@"<!--START_TRANSFORM_EDIT-->{System.Environment.NewLine}<!--END_TRANSFORM_EDIT-->";

        StringBuilder sb = new();
        // The returned text includes both markers because EditHTMLBatch is given it as the full
        // replacement for the marked span.
        sb.AppendLine("/*! START_LIGHTS */");

        if (AllLights != null && AllLights.Count > 0)
        {
            foreach (var tmpLight in AllLights)
            {
                // Every helper called below for this light reads the field set here.
                cleanLightName = tmpLight.CleanLightName;
                lightIsInFile = CheckIfLightInFile(cleanLightName);

                // Dispatch uses the Type label first and the runtime class second. A Type that
                // matches a case but a class that does not still adds the import name, while
                // writing no code.
                switch (tmpLight.Type)
                {
                    case "Ambient Light":

                        if (tmpLight is AmbientLight tmpAmb)
                        {
                            // Produces a JS hex literal such as 0xFF8800 for RGB 255, 136, 0;
                            // alpha is not written.
                            var ambColor = ToHexBytes(tmpAmb.AmbientColor, false);
                            var ambIntens = tmpAmb.AmbientIntensity.DtoJs();

                            sb.AppendLine($"    const {cleanLightName} = new AmbientLight( {ambColor}, {ambIntens} );");
                            sb.AppendLine($"    {cleanLightName}.name = '{cleanLightName}';");
                            sb.AppendLine($"    {cleanLightName}.userData.xrVisible = true;");
                            sb.AppendLine($"    allLights.push( {cleanLightName} );");
                            sb.AppendLine();
                        }
                        main.Add("AmbientLight");
                        break;

                    case "Hemisphere Light":

                        if (tmpLight is HemisphereLight tmpHem)
                        {
                            var skyColor = ToHexBytes(tmpHem.HemiSkyColor, false);
                            var groundColor = ToHexBytes(tmpHem.HemiGroundColor, false);
                            var hemIntens = tmpHem.HemiIntensity.DtoJs();

                            sb.AppendLine($"    const {cleanLightName} = new HemisphereLight( {skyColor}, {groundColor}, {hemIntens} );");
                            sb.AppendLine($"    {cleanLightName}.name = '{cleanLightName}';");
                            sb.AppendLine($"    {cleanLightName}.userData.xrVisible = true;");
                            sb.AppendLine($"    allLights.push( {cleanLightName} );");
                            sb.AppendLine();
                            // Ambient lights get no helper; hemisphere lights get a helper but no
                            // position or target.
                            sb.AppendLine(SetLightHelper(tmpLight.Type, cleanLightName));
                            sb.AppendLine();
                        }

                        main.Add("HemisphereLight");
                        break;

                    case "Directional Light":

                        if (tmpLight is DirectionalLight tmpDir)
                        {
                            var dirColor = ToHexBytes(tmpDir.DirectColor, false);
                            var dirIntens = tmpDir.DirectIntensity.DtoJs();
                            // The ?? "0" keeps the generated call valid if DtoJs yields null.
                            var dirX = tmpDir.Position.X.DtoJs() ?? "0";
                            var dirY = tmpDir.Position.Y.DtoJs() ?? "0";
                            var dirZ = tmpDir.Position.Z.DtoJs() ?? "0";

                            sb.AppendLine($"    const {cleanLightName} = new DirectionalLight( {dirColor}, {dirIntens} );");
                            sb.AppendLine($"    {cleanLightName}.position.set( {dirX}, {dirY}, {dirZ} );");
                            sb.AppendLine($"    {cleanLightName}.userData.xrVisible = true;");
                            sb.AppendLine($"    {cleanLightName}.name = '{cleanLightName}';");
                            // Uses Append because SetShadow already ends its line, or returns an
                            // empty string when shadows are off.
                            sb.Append(SetShadow(tmpDir.DirectCastShadow));
                            sb.AppendLine($"    allLights.push( {cleanLightName} );");
                            sb.AppendLine();
                            // Empty unless the target has LookAt set. Otherwise it pushes the
                            // target object so that it is added to the scene with the lights.
                            sb.AppendLine(SetLightTarget(tmpLight.Type, tmpDir.Target));
                            sb.AppendLine(SetLightHelper(tmpLight.Type, cleanLightName));
                            sb.AppendLine();
                            // When a directional or spot light has LookAt set, the target button
                            // markup is kept in this field for AddGizmoControl; each CreateLights
                            // pass starts again from the empty marker pair.
                            if (tmpDir.Target.LookAt) { addBtnToFront = @"<!--START_TRANSFORM_EDIT--><div><button class=""button"" id=""useLightTarget"">Manipulate This Light Target</button></div><!--END_TRANSFORM_EDIT-->"; }
                        }

                        main.Add("DirectionalLight");
                        break;

                    case "Spot Light":

                        if (tmpLight is SpotLight tmpSpot)
                        {
                            var spotColor = ToHexBytes(tmpSpot.SpotColor, false);
                            var spotIntens = tmpSpot.SpotIntensity.DtoJs();
                            var spotDist = tmpSpot.SpotDistance.DtoJs();
                            var spotAngle = tmpSpot.SpotAngle.DtoJs();
                            var spotPen = tmpSpot.SpotPenumbra.DtoJs();
                            var spotDecay = tmpSpot.SpotDecay.DtoJs();
                            var spotX = tmpSpot.Position.X.DtoJs() ?? "0";
                            var spotY = tmpSpot.Position.Y.DtoJs() ?? "0";
                            var spotZ = tmpSpot.Position.Z.DtoJs() ?? "0";

                            sb.AppendLine($"    const {cleanLightName} = new SpotLight( {spotColor}, {spotIntens}, {spotDist}, {spotAngle}, {spotPen}, {spotDecay} );");
                            sb.AppendLine($"    {cleanLightName}.position.set( {spotX}, {spotY}, {spotZ} );");
                            sb.AppendLine($"    {cleanLightName}.userData.xrVisible = true;");
                            sb.AppendLine($"    {cleanLightName}.name = '{cleanLightName}';");
                            sb.Append(SetShadow(tmpSpot.SpotCastShadow));
                            // Adds nothing unless the image path names an existing file. When it
                            // does, the emitted lines await a loader, so the generated
                            // createLights must be async; WriteMainImport awaits it.
                            sb.Append(SetSpotLightMap(tmpSpot.SpotImgPath.Path));
                            sb.AppendLine($"    allLights.push( {cleanLightName} );");
                            sb.AppendLine();
                            sb.AppendLine(SetLightTarget(tmpLight.Type, tmpSpot.Target));
                            sb.AppendLine(SetLightHelper(tmpLight.Type, cleanLightName));
                            sb.AppendLine();

                            // The last spot or directional light with LookAt in the list sets the
                            // button. Once set, it stays for the rest of the pass even if later
                            // lights have no LookAt.
                            if (tmpSpot.Target.LookAt) { addBtnToFront = @"<!--START_TRANSFORM_EDIT--><div><button class=""button"" id=""useLightTarget"">Manipulate This Light Target</button></div><!--END_TRANSFORM_EDIT-->"; }
                        }

                        main.Add("SpotLight");
                        break;

                    case "Point Light":

                        if (tmpLight is PointLight tmpPoint)
                        {
                            var pointColor = ToHexBytes(tmpPoint.PointColor, false);
                            var pointIntens = tmpPoint.PointIntensity.DtoJs();
                            var pointDist = tmpPoint.PointDistance.DtoJs();
                            var pointDecay = tmpPoint.PointDecay.DtoJs();
                            var pointX = tmpPoint.Position.X.DtoJs() ?? "0";
                            var pointY = tmpPoint.Position.Y.DtoJs() ?? "0";
                            var pointZ = tmpPoint.Position.Z.DtoJs() ?? "0";

                            sb.AppendLine($"    const {cleanLightName} = new PointLight( {pointColor}, {pointIntens}, {pointDist}, {pointDecay} );");
                            sb.AppendLine($"    {cleanLightName}.position.set( {pointX}, {pointY}, {pointZ} );");
                            sb.AppendLine($"    {cleanLightName}.userData.xrVisible = true;");
                            sb.AppendLine($"    {cleanLightName}.name = '{cleanLightName}';");
                            sb.Append(SetShadow(tmpPoint.PointCastShadow));
                            sb.AppendLine($"    allLights.push( {cleanLightName} );");
                            sb.AppendLine();
                            // Point lights emit no target code, since SetLightTarget is not called
                            // for them.
                            sb.AppendLine(SetLightHelper(tmpLight.Type, cleanLightName));
                        }

                        main.Add("PointLight");
                        break;

                    case "Rectangular Light":
                        if (tmpLight is RectangularLight tmpRect)
                        {
                            // RectAreaLight needs its uniforms initialised once per page, so only
                            // the first rect light in the pass emits the init call and its import.
                            if (rectCount < 1)
                            {
                                sb.AppendLine($"    RectAreaLightUniformsLib.init();");
                                jsm.Add("RectAreaLightUniformsLib");
                            }

                            var rectColor = ToHexBytes(tmpRect.RectColor, false);
                            var rectIntens = tmpRect.RectIntensity.DtoJs();
                            var rectWidth = tmpRect.RectWidth.DtoJs();
                            var rectHeight = tmpRect.RectHeight.DtoJs();
                            var rectX = tmpRect.Position.X.DtoJs() ?? "0";
                            var rectY = tmpRect.Position.Y.DtoJs() ?? "0";
                            var rectZ = tmpRect.Position.Z.DtoJs() ?? "0";

                            // Arguments are colour, intensity, width and height.
                            sb.AppendLine($"    const {cleanLightName} = new RectAreaLight( {rectColor}, {rectIntens}, {rectWidth}, {rectHeight} );");
                            sb.AppendLine($"    {cleanLightName}.position.set( {rectX}, {rectY}, {rectZ} );");
                            sb.AppendLine($"    {cleanLightName}.name = '{cleanLightName}';");
                            sb.AppendLine($"    allLights.push( {cleanLightName} );");
                            sb.AppendLine();

                            // Rect lights have no target object, so for them SetLightTarget emits
                            // a lookAt call instead.
                            sb.AppendLine(SetLightTarget(tmpLight.Type, tmpRect.Target));
                            // Runs before rectCount++ below, so the helper's rectCount < 1 check
                            // is true only for the first rect light and its import is added once.
                            sb.AppendLine(SetLightHelper(tmpLight.Type, cleanLightName));
                            sb.AppendLine();
                        }
                        main.Add("RectAreaLight");
                        // Counts the light even when the pattern match failed and no code was
                        // written.
                        rectCount++;
                        break;
                }
            }
        }
        sb.Append("/*! END_LIGHTS */");
        // Kept in sceneWrite as well as returned.
        sceneWrite = sb.ToString();
        return sceneWrite;
    }



    /// <summary>
    /// Write shadows in if light has shadows on.
    /// </summary>
    /// <param name="castShadows">bool</param>
    /// <returns>string: light.castShadow = true; or string.Empty</returns>
    private string SetShadow(bool castShadows)
    {
        // Ends with a newline because callers use Append, not AppendLine.
        if (!castShadows) { return string.Empty; }
        return $"    {cleanLightName}.castShadow = true;" + Environment.NewLine;
    }

    /// <summary>
    /// Set lights helpers
    /// </summary>
    private string SetLightHelper(string lightType, string cleanLightName)
    {
        // When helpers are off this returns an empty string, but callers still AppendLine it,
        // which leaves a blank line.
        if (!AddHelper) { return string.Empty; }

        // For a light named sun the helper variable is helpersun. Helpers are pushed onto
        // allLights too, but marked xrVisible false.
        var helperName = "helper" + cleanLightName;

        StringBuilder sb = new();

        switch (lightType)
        {
            case "Hemisphere Light":
                sb.AppendLine($"    const {helperName} = new HemisphereLightHelper( {cleanLightName}, {HelperSize} );");
                sb.AppendLine($"    {helperName}.userData.xrVisible = false;");
                sb.AppendLine($"    allLights.push( {helperName} );");
                main.Add("HemisphereLightHelper");
                break;
            case "Directional Light":
                sb.AppendLine($"    const {helperName} = new DirectionalLightHelper( {cleanLightName}, {HelperSize} );");
                sb.AppendLine($"    {helperName}.userData.xrVisible = false;");
                sb.AppendLine($"    allLights.push( {helperName} );");
                main.Add("DirectionalLightHelper");
                break;
            case "Spot Light":
                // SpotLightHelper takes no size argument, unlike the other helpers here.
                sb.AppendLine($"    const {helperName} = new SpotLightHelper( {cleanLightName} );");
                sb.AppendLine($"    {helperName}.userData.xrVisible = false;");
                sb.AppendLine($"    allLights.push( {helperName} );");
                main.Add("SpotLightHelper");
                break;
            case "Point Light":
                sb.AppendLine($"    const {helperName} = new PointLightHelper( {cleanLightName}, {HelperSize} );");
                sb.AppendLine($"    {helperName}.userData.xrVisible = false;");
                sb.AppendLine($"    allLights.push( {helperName} );");
                main.Add("PointLightHelper");
                break;
            case "Rectangular Light":
                // RectAreaLightHelper comes from the addons folder, so it goes to jsm rather than
                // main. Ambient lights have no case and produce an empty string.
                if (rectCount < 1) { jsm.Add("RectAreaLightHelper"); }
                sb.AppendLine($"    const {helperName} = new RectAreaLightHelper( {cleanLightName} );");
                sb.AppendLine($"    {helperName}.userData.xrVisible = false;");
                sb.AppendLine($"    allLights.push( {helperName} );");
                break;
        }

        return sb.ToString();
    }

    /// <summary>
    /// Set the light target position, or point the light at it
    /// </summary>
    private string SetLightTarget(string lightType, LightTargetPosition targetPosition)
    {
        // Coordinates are formatted before the LookAt check, with "0" as the fallback for a null
        // format result.
        var targetX = targetPosition.X.DtoJs() ?? "0";
        var targetY = targetPosition.Y.DtoJs() ?? "0";
        var targetZ = targetPosition.Z.DtoJs() ?? "0";

        // Without LookAt nothing is emitted and the light keeps its default target.
        if (!targetPosition.LookAt) { return string.Empty; }

        StringBuilder sb = new();

        switch (lightType)
        {
            case "Directional Light":
            case "Spot Light":
                // Pushing the target makes WriteMainImport's generated loop add it to the scene
                // alongside the light.
                sb.AppendLine($"    allLights.push({cleanLightName}.target);");
                sb.AppendLine($"    {cleanLightName}.target.position.set( {targetX}, {targetY}, {targetZ} );");
                break;
            case "Rectangular Light":
                // Rect area lights are aimed by rotating the light itself toward the point.
                sb.AppendLine($"    {cleanLightName}.lookAt( {targetX}, {targetY}, {targetZ} );");
                break;
        }

        return sb.ToString();
    }

    /// <summary>
    /// Create Light sliders for HTML
    /// </summary>
    /// <returns>Writes the sliders to the Lights menu item</returns>
    public void SetLightSliders()
    {

        // Builds one style rule, one heading and one range input per light, then stores them as
        // the content of the "Lights" menu item.
        StringBuilder slidersSb = new();

        var allLights = _appState.CurrentLightsConfig.AllLights;

        // If allLights is null, the lifted comparison null <= 0 is false, so this branch is
        // skipped and the menu item is later written with empty content.
        if (!CurrentProjectConfig.IncLightSliders || allLights?.Count <= 0)
        {
            CurrentProjectConfig.MenuItems.Remove("Lights");
            return;
        }

        if (allLights?.Count > 0)
        {
            // Declared outside the loop, so a light that matches no case below reuses the previous
            // light's intensity, or 0 for the first light.
            double intens = 0;

            foreach (var light in allLights)
            {
                var lightName = light.Name;
                // Sliders run from 0 to 100, except spot lights, which get 1000.
                var maxValue = 100;
                var cleanLightName = light.CleanLightName;

                switch (light)
                {
                    case AmbientLight tmpAmb:
                        intens = tmpAmb.AmbientIntensity;
                        break;
                    case HemisphereLight tmpHem:
                        intens = tmpHem.HemiIntensity;
                        break;
                    case DirectionalLight tmpDir:
                        intens = tmpDir.DirectIntensity;
                        break;
                    case SpotLight tmpSpot:
                        intens = tmpSpot.SpotIntensity;
                        maxValue = 1000;
                        break;
                    case PointLight tmpPoint:
                        intens = tmpPoint.PointIntensity;
                        break;
                    case RectangularLight tmpRect:
                        intens = tmpRect.RectIntensity;
                        break;
                }

                // For example, a spot light at 250 gives 250 / 1000 * 100 = 25, and a directional
                // light at 3 gives 3.
                var percChange = (intens / maxValue) * 100;

                // Doubled braces produce literal CSS braces. The selector and the input both use
                // cleanLightName as the id, and the gradient fills the track up to percChange.
                slidersSb.AppendLine($"<style> #{cleanLightName} {{ background: linear-gradient(to right, var(--accentColor) 0% {percChange.DtoJs()}%, var(--accentFontColor) {percChange.DtoJs()}% 100%); }}</style>");
                slidersSb.AppendLine($"<h4 data-valuetext=\"{lightName}\">{lightName}: {intens.DtoJs()}</h4>");
                slidersSb.AppendLine($"<input type=\"range\" min=\"0\" max=\"{maxValue}\" step=\"0.1\" class=\"slider\" oninput=\"rangeChange(this)\" onchange=\"setLight(this, app.scene)\" id=\"{cleanLightName}\" value=\"{intens.DtoJs()}\" title=\"{lightName}\"/>");
            }
        }
        CurrentProjectConfig.MenuItems.AddOrUpdate("Lights", true, "", "", slidersSb.ToString(), "Default");
    }

    /// <summary>
    /// Set spot light light map img
    /// </summary>
    private string SetSpotLightMap(string spotImage)
    {
        StringBuilder sb = new();

        // No path or no file means no map and no loader import.
        if (string.IsNullOrEmpty(spotImage) || !File.Exists(spotImage)) { return string.Empty; }

        // The file is copied into the project, and the returned name is what the emitted asset
        // path under assets/other/ uses.
        var nameOfMap = _projectCreator.FileCopy(spotImage, ProjectCreator.FoldersToCopy[4]);
        var checkRadiance = CheckisRadiance(nameOfMap);
        var fileType = CheckFileType(nameOfMap);
        // For a light named sun this gives loader lsun and texture mapsun, so several spot lights
        // do not collide.
        var loaderVar = "l" + cleanLightName;
        var textureVar = "map" + cleanLightName;

        // CheckisRadiance is true exactly when CheckFileType returns "hdri" or "exr", so exactly
        // one of these three loader lines is emitted.
        if (!checkRadiance)
        {
            sb.AppendLine($"    let {loaderVar} = new TextureLoader();");
            main.Add("TextureLoader");
        }
        if (fileType == "hdri")
        {
            sb.AppendLine($"    let {loaderVar} = new HDRLoader();");
            jsm.Add("HDRLoader");
        }
        if (fileType == "exr")
        {
            sb.AppendLine($"    let {loaderVar} = new EXRLoader();");
            jsm.Add("EXRLoader");
        }

        // Emits an await, so the generated function containing this line must be async.
        sb.AppendLine($"    const {textureVar} = await {loaderVar}.loadAsync( 'assets/other/{nameOfMap}' );");
        sb.AppendLine($"    {cleanLightName}.map = {textureVar};");

        return sb.ToString();
    }

    /// <summary>
    /// Write module imports to lights.js
    /// </summary>
    public string WriteModuleImports()
    {
        StringBuilder sb = new();
        sb.AppendLine("/*! IMPORTS_START */");

        // Color is always imported alongside the collected names, and Distinct collapses repeats
        // such as two PointLight entries.
        if (main?.Count > 0)
        {
            sb.AppendLine($"import {{ Color, {string.Join(", ", main.Distinct())} }} from 'three';");
        }

        if (jsm?.Count > 0)
        {
            foreach (var jsmi in jsm.Distinct())
            {
                // Routes by substring, with "Helper" checked before "Loader". Any other name, such
                // as RectAreaLightUniformsLib, goes to the lights addon folder.
                if (jsmi.Contains("Helper"))
                {
                    sb.AppendLine($"import {{ {jsmi} }} from 'three/addons/helpers/{jsmi}.js';");
                }
                else if (jsmi.Contains("Loader"))
                {
                    sb.AppendLine($"import {{ {jsmi} }} from 'three/addons/loaders/{jsmi}.js';");
                }
                else
                {
                    sb.AppendLine($"import {{ {jsmi} }} from 'three/addons/lights/{jsmi}.js';");
                }
            }
        }
        sb.Append("/*! IMPORTS_END */");
        sceneWrite = sb.ToString();
        return sceneWrite;

    }

    /// <summary>
    /// Write lights import and setup to MainApp.js
    /// </summary>
    public string WriteMainImport()
    {
        StringBuilder sb = new();
        sb.AppendLine("/*! START_LIGHTS */");

        if (AllLights?.Count > 0)
        {
            // The generated code awaits createLights and adds every returned object (lights,
            // helpers and targets) to the scene.
            _appState.AllMainAppImports.TryAdd("Lights", "import { createLights } from './App/lights.js';");
            sb.AppendLine();
            sb.AppendLine($"        let allLights = await createLights();");
            sb.AppendLine($"        allLights.forEach((x) => this.scene.add(x));");
        }
        else
        {
            // With no lights, the import entry is dropped so MainApp.js no longer imports
            // lights.js.
            _appState.AllMainAppImports.Remove("Lights");
        }

        sb.Append("/*! END_LIGHTS */");
        sceneWrite = sb.ToString();
        return sceneWrite;

    }

    /// <summary>
    /// Get light shadow settings to insert in lights.js
    /// </summary>
    public string WriteLightVars()
    {
        // The shadow values below are read only when lights exist; this block declares the
        // constants that the shadows block uses.
        var shadowSettings = _appState.CurrentLightsConfig?.ShadowQuality;

        StringBuilder sb = new();
        sb.AppendLine("/*! START_LIGHT_VARS */");

        if (AllLights?.Count > 0)
        {
            // The frustum is symmetric: a ShadowCamFrustum of 10 gives left -10, right 10, top 10
            // and bottom -10.
            sb.AppendLine($@"
    const shadowMapSize = {shadowSettings.ShadowMapSize};           // Power-of-two square texture
    const shadowBias = {shadowSettings.ShadowBias.DtoJs()};                 // Depth offset to reduce acne
    const shadowNormalBias = {shadowSettings.ShadowNormalBias.DtoJs()};     // Offset along surface normals
    const shadowRadius = {shadowSettings.ShadowRadius.DtoJs()};             // Softness of shadow edges

    const shadowCameraNear = {shadowSettings.ShadowCamNear.DtoJs()};        // Minimum render distance
    const shadowCameraFar = {shadowSettings.ShadowCamFar.DtoJs()};          // Maximum render distance
    const shadowCameraFocus = {shadowSettings.ShadowFocus.DtoJs()};      // Focus distance for spot lights
    const shadowCameraLeft = -{shadowSettings.ShadowCamFrustum.DtoJs()};
    const shadowCameraRight = {shadowSettings.ShadowCamFrustum.DtoJs()};
    const shadowCameraTop = {shadowSettings.ShadowCamFrustum.DtoJs()};
    const shadowCameraBottom = -{shadowSettings.ShadowCamFrustum.DtoJs()};
    ");
        }

        // Unlike the other blocks, the end marker here is followed by a newline.
        sb.AppendLine("/*! END_LIGHT_VARS */");
        sceneWrite = sb.ToString();
        return sceneWrite;
    }

    /// <summary>
    /// Get shadows JS Logic
    /// </summary>
    public string WriteShadowsJsLogic()
    {
        StringBuilder sb = new();
        sb.AppendLine("/*! START_SHADOWS */");

        if (AllLights?.Count > 0)
        {
            // Uses the constants from the light-vars block, and both blocks are emitted under the
            // same AllLights condition. Every light with castShadow true gets the shared map size,
            // bias, radius and near/far values; spot lights also get focus, and directional lights
            // get the orthographic frustum.
            sb.AppendLine(@"
allLights.forEach((light) => {
    if (light.castShadow !== undefined && light.castShadow === true) {
        light.shadow.mapSize.width = shadowMapSize;
        light.shadow.mapSize.height = shadowMapSize;
        light.shadow.bias = shadowBias;
        light.shadow.normalBias = shadowNormalBias;
        light.shadow.radius = shadowRadius;
        light.shadow.camera.near = shadowCameraNear;
        light.shadow.camera.far = shadowCameraFar;
        if (light.isSpotLight) {
            light.shadow.focus = shadowCameraFocus;
        }
        if (light.isDirectionalLight) {
            light.shadow.camera.left = shadowCameraLeft;
            light.shadow.camera.right = shadowCameraRight;
            light.shadow.camera.top = shadowCameraTop;
            light.shadow.camera.bottom = shadowCameraBottom;
        }
        // Uncomment to see the shadow camera frustum
        // const helper = new CameraHelper( light.shadow.camera );
        // scene.add( helper );
    }
});
");
        }

        sb.AppendLine("/*! END_SHADOWS */");
        sceneWrite = sb.ToString();
        return sceneWrite;
    }

    #region Private Helpers

    /// <summary>
    /// Matches bare suffixes without a dot: .hdr and .hdri give "hdri", .exr gives "exr", and
    /// anything else is "RegularImage".
    /// </summary>
    private static string CheckFileType(string CleanFileToCheck)
    {
        //hdr,hdri = Radiance .HDR or .HDRi  Loader = HDRLoader
        //exr = OpenEXR    Loader = EXRLoader

        string extType = "RegularImage";

        if (CleanFileToCheck.EndsWith("hdr", StringComparison.OrdinalIgnoreCase) ||
            CleanFileToCheck.EndsWith("hdri", StringComparison.OrdinalIgnoreCase))
        { extType = "hdri"; }

        if (CleanFileToCheck.EndsWith("exr", StringComparison.OrdinalIgnoreCase))
        { extType = "exr"; }

        return extType;
    }

    /// <summary>
    /// True for the same three suffixes that CheckFileType maps to a non-regular type.
    /// </summary>
    private static bool CheckisRadiance(string CleanFileToCheck)
    {
        //hdr,hdri,exr = Radiance .HDR or .HDRi  Loader = HDRLoader or EXRLoader

        if (CleanFileToCheck.EndsWith("hdr", StringComparison.OrdinalIgnoreCase) ||
            CleanFileToCheck.EndsWith("hdri", StringComparison.OrdinalIgnoreCase) ||
            CleanFileToCheck.EndsWith("exr", StringComparison.OrdinalIgnoreCase))
        { return true; }

        return false;
    }

    /// <summary>
    /// Gives a CSS-style string, for example #FF0000 for RGB 255, 0, 0, or #FFFF0000 with alpha
    /// first when includeAlpha is set.
    /// </summary>
    private static string ToHex(Color color, bool includeAlpha = false)
    {
        return includeAlpha
            ? $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}"
            : $"#{color.R:X2}{color.G:X2}{color.B:X2}";
    }

    /// <summary>
    /// Same as ToHex but as a JS numeric literal, for example 0xFF0000; every call in CreateLights
    /// passes false.
    /// </summary>
    private static string ToHexBytes(Color color, bool includeAlpha = false)
    {
        return includeAlpha
         ? $"0x{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}"  // 0xAARRGGBB
         : $"0x{color.R:X2}{color.G:X2}{color.B:X2}";            // 0xRRGGBB
    }

    #endregion

    /// <summary>
    /// selectedLightName must match a light's name property in the scene, because getObjectByName looks
    /// the light up by that name.
    /// </summary>
    public async Task AddGizmoControl(string selectedLightName)
    {
        // Only null is rejected; any other string is written into getObjectByName as it stands.
        if (selectedLightName == null) { return; }


        // The imports are registered before WriteMainImports regenerates the MainApp import block
        // further down.
        _appState.AllMainAppImports.TryAdd("MathUtils", "import { MathUtils } from 'three';");
        _appState.AllMainAppImports.TryAdd("TransformControls", "import { TransformControls } from 'three/addons/controls/TransformControls.js';");

        StringBuilder sb = new();
        sb.AppendLine("/*! START_ALL_IODATA_HANDLER */");
        // The generated code attaches TransformControls to the named object and keeps its target.
        // It disables orbit controls while dragging, writes the object's matrix to AllIOData on
        // mouse-up and maps keys to mode, space, snap and size changes. For objects without a
        // target property, trObjTarget is undefined.
        sb.AppendLine($@"
let control = new TransformControls( this.camera, this.renderer.domElement );
var trObj = this.scene.getObjectByName('{selectedLightName}');
var trObjTarget = trObj.target;
control.attach( trObj );

control.addEventListener( 'change', this.render );
control.addEventListener( 'dragging-changed', ( event ) => {{
	this.controls.enabled = ! event.value;					
}});
const gizmo = control.getHelper();
this.scene.add( gizmo );

    if (control) {{
        control.addEventListener('mouseUp', (e) =>
        {{
            let ioData = document.getElementById('AllIOData');
            this.aData = new IoDataHandler(control.object, control, ioData);
            ioData.innerText = this.aData.getObjectMatrix(trObj, trObjTarget);
        }});
    }}

	window.addEventListener( 'keydown', ( event ) => {{
		switch ( event.key ) {{
			case 'q':
				control.setSpace( control.space === 'local' ? 'world' : 'local' );
				break;
			case 'Shift':
				control.setTranslationSnap( 1 );
				control.setRotationSnap( MathUtils.degToRad( 5 ) );
				control.setScaleSnap( 0.25 );
				break;
			case 'w':
				control.setMode( 'translate' );
				break;
			case 'e':
				control.setMode( 'rotate' );
				break;
			case 'r':
				control.setMode( 'scale' );
				break;
			case 'c':
				const position = this.camera.position.clone();
				this.camera = this.camera.isPerspectiveCamera ? this.cameraOrtho : this.cameraPerspective;
				this.camera.position.copy( position );
				this.controls.object = this.camera;
				control.camera = this.camera;
				this.camera.lookAt( this.controls.target.x, this.controls.target.y, this.controls.target.z );
				//onWindowResize();
				break;
			case 'v':
				const randomFoV = Math.random() + 0.1;
				const randomZoom = Math.random() + 0.1;
				this.cameraPerspective.fov = randomFoV * 160;
				this.cameraOrtho.bottom = - randomFoV * 500;
				this.cameraOrtho.top = randomFoV * 500;
				this.cameraPerspective.zoom = randomZoom * 5;
				this.cameraOrtho.zoom = randomZoom * 5;
				this.cameraPerspective.updateProjectionMatrix();
                this.cameraOrtho.updateProjectionMatrix();
				break;
			case '+':
			case '=':
				control.setSize( control.size + 0.1 );
				break;
			case '-':
			case '_':
				control.setSize( Math.max( control.size - 0.1, 0.1 ) );
				break;
			case 'x':
				control.showX = ! control.showX;
				break;
			case 'y':
				control.showY = ! control.showY;
				break;
			case 'z':
				control.showZ = ! control.showZ;
				break;
			case ' ':
				control.enabled = ! control.enabled;
				break;
			case 'Escape':
				control.reset();
				break;
		}}
	}});                                                

	let btnTarg = document.getElementById('useLightTarget');
	if(btnTarg){{
		btnTarg.addEventListener('click', function(e){{
		console.log(control.object);
			if(control.object === trObj ){{
				control.detach( trObj );
				control.attach( trObjTarget );
				this.innerText = 'Manipulate This Light Position';
			}}else{{
				control.detach( trObjTarget );
				control.attach( trObj );
				this.innerText = 'Manipulate This Light Target Position';
			}}
		}});
	}}
");
        sb.AppendLine("/*! END_ALL_IODATA_HANDLER */");

        // Order: the editor block, then the index.html button span, then the import block that now
        // includes MathUtils and TransformControls.
        await _htmlCreator.EditHTML("/*! START_ALL_IODATA_HANDLER */", "/*! END_ALL_IODATA_HANDLER */", sb.ToString(), ["js", "MainApp.js"]);
        // Uses the button markup from the last CreateLights pass, so the button appears only if a
        // directional or spot light with LookAt was written then.
        await _htmlCreator.EditHTML("<!--START_TRANSFORM_EDIT-->", "<!--END_TRANSFORM_EDIT-->", addBtnToFront, ["index.html"]);
        await _htmlCreator.EditHTML("/*! START_ALL_MAIN_IMPORTS */", "/*! END_ALL_MAIN_IMPORTS */", _htmlCreator.WriteMainImports(), ["js", "MainApp.js"]);
        tranformControlInFile = true;
    }

    /// <summary>
    /// Removes the editor block, the button markup and the editor imports that AddGizmoControl
    /// added.
    /// </summary>
    public async Task ClearEditor()
    {
        // Checks the project Name, whereas the other entry points check FullPath.
        if (string.IsNullOrEmpty(_projectCreator.CurrentProject.Name)) { return; }

        if (tranformControlInFile)
        {
            // The entries are removed before WriteMainImports rebuilds the import block below, so
            // the imports disappear from MainApp.js.
            _appState.AllMainAppImports.Remove("MathUtils");
            _appState.AllMainAppImports.Remove("TransformControls");

            StringBuilder sb = new();
            sb.AppendLine("/*! START_ALL_IODATA_HANDLER */");
            sb.AppendLine("/*! END_ALL_IODATA_HANDLER */");

            StringBuilder transformEditSb = new();
            transformEditSb.AppendLine("<!--START_TRANSFORM_EDIT-->");
            transformEditSb.AppendLine("<!--END_TRANSFORM_EDIT-->");

            await _htmlCreator.EditHTML("/*! START_ALL_IODATA_HANDLER */", "/*! END_ALL_IODATA_HANDLER */", sb.ToString(), ["js", "MainApp.js"]);
            await _htmlCreator.EditHTML("<!--START_TRANSFORM_EDIT-->", "<!--END_TRANSFORM_EDIT-->", transformEditSb.ToString(), ["index.html"]);
            await _htmlCreator.EditHTML("/*! START_ALL_MAIN_IMPORTS */", "/*! END_ALL_MAIN_IMPORTS */", _htmlCreator.WriteMainImports(), ["js", "MainApp.js"]);
            tranformControlInFile = false;
        }
    }

    /// <summary>
    /// Also stores its result in lightIsInFile. It is a plain substring test on lights.js, so a
    /// search of sun also matches sunset.
    /// </summary>
    private bool CheckIfLightInFile(string search = "")
    {
        // Empty input and a missing project folder both count as not found.
        if (string.IsNullOrEmpty(search)) { lightIsInFile = false; return lightIsInFile; }
        if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath)) { lightIsInFile = false; return lightIsInFile; }

        var path = Path.Combine(_projectCreator.CurrentProject.FullPath, "js", "App", "lights.js");

        if (File.Exists(path))
        {
            try
            {
                string content = File.ReadAllText(path);
                lightIsInFile = !string.IsNullOrEmpty(content) && content.Contains(search);
            }
            catch
            {
                // Any read failure is treated as not found rather than passed on.
                lightIsInFile = false;
            }
        }
        else
        {
            lightIsInFile = false;
        }

        return lightIsInFile;
    }

}
