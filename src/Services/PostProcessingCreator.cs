/*
 * Builds JavaScript for a three.js post-processing chain from the current Composer settings and
 * writes it between marker comments in generated script files. PostProcessingAddToScene drives the
 * whole run. SetPostProcessing must run before WriteSceneModuleImports, because it fills
 * moduleImport, the list of module names the import writer reads. Each pass builder adds its class
 * names to a list it is given and returns code that adds a pass to `composer` and stores it on
 * `effComposer`. Other builders choose the render call and the composer setup for MainApp.js, and
 * add or remove the Composer entry in AppState.AllMainAppImports before
 * `_htmlCreator.WriteMainImports` is called.
 */
using System.Text;
using AldeZa.Helpers;
using AldeZa.Models;

namespace AldeZa.Services;

public class PostProcessingCreator : IPostProcessingCreator
{
    private readonly AppState _appState;
    private readonly IHtmlCreator _htmlCreator;
    /// <summary>
    /// Module names from the last SetPostProcessing call. That method clears the list at its start
    /// and fills it at its end, and WriteSceneModuleImports then deduplicates and reads it. Until
    /// SetPostProcessing has run, the import block holds only the Vector2 import.
    /// </summary>
    private List<string> moduleImport = [];
    public Composer CurrentPP => _appState.CurrentPPConfig;

    public PostProcessingCreator(AppState appState, IHtmlCreator htmlCreator)
    {
        _appState = appState;
        _htmlCreator = htmlCreator;
    }

    /// <summary>
    /// Returns false only when the camera check rejects the settings. In that case
    /// EnablePostProcessing is turned off in the shared config, but no file is edited, so the
    /// scripts keep their previous content. Otherwise all three scripts are edited and true is
    /// returned.
    /// </summary>
    public async Task<bool> PostProcessingAddToScene(bool isFromBulk = false)
    {
        // Only the interactive path checks the camera type and shows the dialog. With isFromBulk
        // set, the check is skipped and effects are written for any CamType. CamType values above
        // 2 are the Combined and Stereo types named in the message.
        if (!isFromBulk && CurrentPP.EnablePostProcessing && _appState.CurrentCameraConfig.CamType > 2)
        {
            await DialogHelper.ShowMessage(
                "Post processing isn't supported with Combined or Stereo camera types.\nTry switching to a different camera type to enable it or disable post processing.",
                "Post Processing Compatibility Issues");
            CurrentPP.EnablePostProcessing = false;
            return false;
        }

        // The order of these calls matters. SetPostProcessing fills moduleImport, which
        // WriteSceneModuleImports reads next, and SetPostProcessLogic changes AllMainAppImports
        // before WriteMainImports is called while the list below is built.
        var postProcessText = SetPostProcessing();
        var addPostProcessImports = WriteSceneModuleImports();
        var effectComposerLogic = SetPostProcessLogic();
        var whoRenders = SetComposerAsRenderer();

      // Each tuple holds a start marker, an end marker and the text for that span. The texts built
      // in this class begin and end with the same markers.
      List<(string Start, string End, string Content)> replacementsInBloom =
            [
                ("/*! START_POSTPROCESSING */", "/*! END_POSTPROCESSING */", postProcessText),
                ("/*! IMPORTS_START */", "/*! IMPORTS_END */", addPostProcessImports) 
            ];
      List<(string Start, string End, string Content)> replacementsInMainAppjs =
            [
                ("/*! START_WHO_RENDER_SCENE */", "/*! END_WHO_RENDER_SCENE */", whoRenders),
                ("/*! START_ALL_MAIN_IMPORTS */", "/*! END_ALL_MAIN_IMPORTS */", _htmlCreator.WriteMainImports()),
                ("/*! START_COMPOSER */", "/*! END_COMPOSER */", effectComposerLogic)
            ];


        await _htmlCreator.EditHTMLBatch(replacementsInBloom, "js", "App", "inBloom.js");
        await _htmlCreator.EditHTMLBatch(replacementsInMainAppjs, "js", "MainApp.js");

        // The line is found by this prefix. The overlay multiplier is written even when post
        // processing is off.
        var targetLine = "const emissiveIntensity";
        var newLine = "const emissiveIntensity = " + CurrentPP.OverlayColorMultiply.DtoJs() + ";";
        await _htmlCreator.ReplaceLine(targetLine, newLine, "js", "App", "Raycaster.js");

        return true;
    }

    /// <summary>
    /// With post processing off, the result is just the two markers and moduleImport ends up empty.
    /// Otherwise the render pass comes first, then the enabled effects in CurrentPP.Order, then
    /// OutputPass last. Entries in Order that match no case, or whose effect is switched off, add
    /// nothing.
    /// </summary>
    public string SetPostProcessing()
    {
        // Clearing first keeps imports from effects that were disabled since the previous call out
        // of the next import block.
        moduleImport.Clear();
        var effImports = new List<string>();
        var sb = new StringBuilder();
        sb.AppendLine("/*! START_POSTPROCESSING */");

        if (CurrentPP.EnablePostProcessing)
        {
            sb.Append(SetMainPass(effImports));
            foreach (var effect in CurrentPP.Order)
            {
                switch (effect)
                {
                    case "bloomGroup" when CurrentPP.Bloom.UseBloomEffect:
                        sb.Append(SetBloomPass(effImports));
                        break;
                    case "outlineGroup" when CurrentPP.Outline.UseOutlineEffect:
                        sb.Append(SetOutlinePass(effImports));
                        break;
                    case "ambOccGroup" when CurrentPP.AO.UseAO:
                        sb.Append(SetAOPass(effImports));
                        break;
                    case "antiAliasingGroup" when CurrentPP.AA.UseAA:
                        sb.Append(SetAAPass(effImports));
                        break;
                }
            }

            sb.Append(SetOutputPass());
        }

        sb.AppendLine("/*! END_POSTPROCESSING */");
        // Names are copied only at the end. They can repeat if Order lists an effect more than
        // once, and WriteSceneModuleImports removes repeats.
        moduleImport.AddRange(effImports);
        return sb.ToString();
    }

    public string SetMainPass(List<string> effImports)
    {
        // ShaderPass is imported with every enabled chain because the FXAA case wraps its shader
        // in it. OutputPass is used by SetOutputPass.
        effImports.AddRange(["EffectComposer", "RenderPass", "ShaderPass", "OutputPass"]);
        var mainPassSb = new StringBuilder();
        mainPassSb.AppendLine("    const composer = new EffectComposer( renderer );");
        mainPassSb.AppendLine("    const renderPass = new RenderPass( scene, camera );");
        mainPassSb.AppendLine("    composer.addPass( renderPass );");
        // The property names set on effComposer (composer, outlinePass) match the ones the
        // MainApp.js snippet reads from postProc.
        mainPassSb.AppendLine("    effComposer.composer = composer;");
        return mainPassSb.ToString();
    }

    /// <summary>
    /// Appended after all effects, so it is always the final pass in the chain.
    /// </summary>
    public static string SetOutputPass()
    {
        var outputPassSb = new StringBuilder();
        outputPassSb.AppendLine("    const outputPass = new OutputPass();");
        outputPassSb.AppendLine("    composer.addPass( outputPass );");
        return outputPassSb.ToString();
    }

    private string SetBloomPass(List<string> effImports)
    {
        effImports.Add("UnrealBloomPass");
        var bloomSb = new StringBuilder();
        bloomSb.AppendLine("    const bloomPass = new UnrealBloomPass(new Vector2(window.innerWidth, window.innerHeight));");
        bloomSb.AppendLine($"    bloomPass.strength = {CurrentPP.Bloom.BloomStrenght.DtoJs()};");
        bloomSb.AppendLine($"    bloomPass.radius = {CurrentPP.Bloom.BloomRadius.DtoJs()};");
        bloomSb.AppendLine($"    bloomPass.threshold = {CurrentPP.Bloom.BloomThreshold.DtoJs()};");
        bloomSb.AppendLine("    composer.addPass(bloomPass);");
        bloomSb.AppendLine("    effComposer.bloomPass = bloomPass;");
        return bloomSb.ToString();
    }

    private string SetOutlinePass(List<string> effImports)
    {
        effImports.Add("OutlinePass");
        var outlineSb = new StringBuilder();
        outlineSb.AppendLine("    const outlinePass = new OutlinePass(new Vector2(window.innerWidth, window.innerHeight), scene, camera);");
        outlineSb.AppendLine($"    outlinePass.edgeStrength = {CurrentPP.Outline.OutlineStrength.DtoJs()};");
        outlineSb.AppendLine($"    outlinePass.edgeGlow = {CurrentPP.Outline.OutlineGlow.DtoJs()};");
        // Thickness is interpolated with default formatting instead of going through DtoJs like
        // the other values.
        outlineSb.AppendLine($"    outlinePass.edgeThickness = {CurrentPP.Outline.OutlineTickness};");
        outlineSb.AppendLine($"    outlinePass.pulsePeriod = {CurrentPP.Outline.OutlinePulsing.DtoJs()};");
        // ToHex drops alpha. For example, R=255, G=128, B=0 becomes '#FF8000'.
        outlineSb.AppendLine($"    outlinePass.visibleEdgeColor.set('{ToHex(CurrentPP.Outline.OutlineVisibleCol)}');");
        outlineSb.AppendLine($"    outlinePass.hiddenEdgeColor.set('{ToHex(CurrentPP.Outline.OutlineHiddenCol)}');");
        outlineSb.AppendLine("    composer.addPass(outlinePass);");
        outlineSb.AppendLine("    effComposer.outlinePass = outlinePass;");
        return outlineSb.ToString();
    }

    /// <summary>
    /// AoCombo 1 gives SSAO, 2 gives SAO and 3 gives GTAO. Any other value returns an empty string
    /// and adds no import, even though the AO group is enabled.
    /// </summary>
    private string SetAOPass(List<string> effImports)
    {
        var ambSb = new StringBuilder();
        switch (CurrentPP.AO.AoCombo)
        {
            case 1:
                effImports.Add("SSAOPass");
                ambSb.AppendLine("    const ssaoPass = new SSAOPass( scene, camera, window.innerWidth, window.innerHeight );");
                ambSb.AppendLine($"    ssaoPass.kernelRadius = {CurrentPP.AO.SSAO.SsaoRadius.DtoJs()};");
                ambSb.AppendLine($"    ssaoPass.minDistance = {CurrentPP.AO.SSAO.SsaoMinDist.DtoJs()};");
                ambSb.AppendLine($"    ssaoPass.maxDistance = {CurrentPP.AO.SSAO.SsaoMaxDist.DtoJs()};");
                ambSb.AppendLine("    composer.addPass( ssaoPass );");
                ambSb.AppendLine("    effComposer.ssaoPass = ssaoPass;");
                break;
            case 2:
                effImports.Add("SAOPass");
                ambSb.AppendLine("    const saoPass = new SAOPass( scene, camera);");
                ambSb.AppendLine($"    saoPass.params.saoBias = {CurrentPP.AO.SAO.SaoBias.DtoJs()};");
                ambSb.AppendLine($"    saoPass.params.saoIntensity = {CurrentPP.AO.SAO.SaoIntensity.DtoJs()};");
                ambSb.AppendLine($"    saoPass.params.saoScale = {CurrentPP.AO.SAO.SaoScale.DtoJs()};");
                ambSb.AppendLine($"    saoPass.params.saoKernelRadius = {CurrentPP.AO.SAO.SaoKerRadius.DtoJs()};");
                ambSb.AppendLine($"    saoPass.params.saoMinResolution = {CurrentPP.AO.SAO.SaoMinRes.DtoJs()};");
                // Blur is written as true whatever the settings hold.
                ambSb.AppendLine("    saoPass.params.saoBlur = true;");
                ambSb.AppendLine("    composer.addPass( saoPass );");
                ambSb.AppendLine("    effComposer.saoPass = saoPass;");
                break;
            case 3:
                effImports.Add("GTAOPass");
                ambSb.AppendLine("    const gtaoPass = new GTAOPass( scene, camera, window.innerWidth, window.innerHeight );");
                ambSb.AppendLine("    gtaoPass.updateGtaoMaterial( {");
                ambSb.AppendLine($"        radius: {CurrentPP.AO.GTAO.GtaoRadius.DtoJs()},");
                ambSb.AppendLine($"        distanceExponent: {CurrentPP.AO.GTAO.GtaoExponent.DtoJs()},");
                ambSb.AppendLine($"        thickness: {CurrentPP.AO.GTAO.GtaoTickeness.DtoJs()},");
                ambSb.AppendLine($"        distanceFallOff: {CurrentPP.AO.GTAO.GtaoFallOff.DtoJs()},");
                ambSb.AppendLine($"        scale: {CurrentPP.AO.GTAO.GtaoScale.DtoJs()},");
                // Samples is the last property in the object literal, so it has no trailing comma.
                // It is also not passed through DtoJs.
                ambSb.AppendLine($"        samples: {CurrentPP.AO.GTAO.GtaoSamples}");
                ambSb.AppendLine("    } );");
                ambSb.AppendLine("    composer.addPass( gtaoPass );");
                ambSb.AppendLine("    effComposer.gtaoPass = gtaoPass;");
                break;
        }
        return ambSb.ToString();
    }

    private string SetAAPass(List<string> effImports)
    {
        var aaSb = new StringBuilder();
        // Alpha is 0 when the background setting is at or below the Transparent enum value,
        // otherwise 1. Only the TAA and SSAA cases use it.
        var alphaValue = _appState.CurrentSceneConfig.EnvMap.SceneUseBckg <= (int)BckgType.Transparent ? "0" : "1";
        // Black is used only when the color's string form is blank. Otherwise the color becomes
        // #RRGGBB through ToHex.
        var clearAlphaColor = string.IsNullOrWhiteSpace(CurrentPP.AA.ClearColor.ToString()) ? "#000000" : ToHex(CurrentPP.AA.ClearColor);
        // AaCombo 1 gives FXAA, 2 SMAA, 3 TAA and 4 SSAA. Other values emit nothing.
        switch (CurrentPP.AA.AaCombo)
        {
            case 1:
                // FXAAShader is a shader, not a pass. That is why it is wrapped in ShaderPass and
                // why WriteSceneModuleImports loads it from the shaders folder.
                effImports.Add("FXAAShader");
                aaSb.AppendLine("    const fxaaPass = new ShaderPass(FXAAShader);");
                // The uniform takes the reciprocal of the window size. A 1920×1080 window gives
                // 1/1920 and 1/1080, computed once when this code runs.
                aaSb.AppendLine("    fxaaPass.material.uniforms[ 'resolution' ].value.set(1/window.innerWidth, 1/window.innerHeight);");
                aaSb.AppendLine("    composer.addPass( fxaaPass );");
                aaSb.AppendLine("    effComposer.fxaaPass = fxaaPass;");
                break;
            case 2:
                effImports.Add("SMAAPass");
                aaSb.AppendLine("    const smaaPass = new SMAAPass( window.innerWidth, window.innerHeight );");
                aaSb.AppendLine("    composer.addPass( smaaPass );");
                aaSb.AppendLine("    effComposer.smaaPass = smaaPass;");
                break;
            case 3:
                effImports.Add("TAARenderPass");
                aaSb.AppendLine("    const taaRenderPass = new TAARenderPass( scene, camera );");
                aaSb.AppendLine($"    taaRenderPass.clearColor = '{clearAlphaColor}';");
                aaSb.AppendLine($"    taaRenderPass.clearAlpha = {alphaValue};");
                aaSb.AppendLine("    taaRenderPass.unbiased = true;");

                // Both 0 and 1 produce sampleLevel 0, and any higher index n produces n−1; for
                // example 3 gives 2. Nothing here clamps the value to the 0–5 range named in the
                // emitted comment.
                if (CurrentPP.AA.AaSSCombo == 0)
                {
                    aaSb.AppendLine("    taaRenderPass.sampleLevel = 0; //0 to 5");
                }
                else
                {
                    aaSb.AppendLine($"    taaRenderPass.sampleLevel = {(CurrentPP.AA.AaSSCombo - 1).ToString(System.Globalization.CultureInfo.InvariantCulture)}; //0 to 5");
                }

                aaSb.AppendLine("    composer.addPass( taaRenderPass );");
                aaSb.AppendLine("    effComposer.taaRenderPass = taaRenderPass;");
                break;
            case 4:
                effImports.Add("SSAARenderPass");
                aaSb.AppendLine("    const ssaaRenderPass = new SSAARenderPass( scene, camera );");
                aaSb.AppendLine($"    ssaaRenderPass.clearColor = '{clearAlphaColor}';");
                aaSb.AppendLine($"    ssaaRenderPass.clearAlpha = {alphaValue};");
                // Same index mapping as the TAA case: 0 and 1 give 0, and n gives n−1.
                if (CurrentPP.AA.AaSSCombo == 0)
                {
                    aaSb.AppendLine("    ssaaRenderPass.sampleLevel = 0; //0 to 5");
                }
                else
                {
                    aaSb.AppendLine($"    ssaaRenderPass.sampleLevel = {(CurrentPP.AA.AaSSCombo - 1).ToString(System.Globalization.CultureInfo.InvariantCulture)}; //0 to 5");
                }

                aaSb.AppendLine("    ssaaRenderPass.unbiased = true;");
                aaSb.AppendLine("    composer.addPass( ssaaRenderPass );");
                aaSb.AppendLine("    effComposer.ssaaRenderPass = ssaaRenderPass;");
                break;
        }
        return aaSb.ToString();
    }

    /// <summary>
    /// Vector2 is always imported because the bloom and outline constructors use it.
    /// </summary>
    public string WriteSceneModuleImports()
    {
        var importSb = new StringBuilder();
        importSb.AppendLine("/*! IMPORTS_START */");
        importSb.AppendLine("import { Vector2 } from 'three';");
        if (moduleImport.Count > 0)
        {
            // Distinct keeps the first occurrence of each name, so the import order follows the
            // order the passes were added.
            moduleImport = moduleImport.Distinct().ToList();
            foreach (var imp in moduleImport)
            {
                // FXAAShader is the only name loaded from the shaders folder. Every other name
                // loads from a postprocessing file named after the class, for example
                // 'three/addons/postprocessing/SMAAPass.js'.
                if (imp != "FXAAShader")
                {
                    importSb.AppendLine($"import {{ {imp} }} from 'three/addons/postprocessing/{imp}.js';");
                }
                else
                {
                    importSb.AppendLine($"import {{ {imp} }} from 'three/addons/shaders/{imp}.js';");
                }
            }
        }

        // Append rather than AppendLine, so no newline follows the end marker.
        importSb.Append("/*! IMPORTS_END */");
        return importSb.ToString();
    }

    /// <summary>
    /// With post processing on, the composer renders unless an XR session is presenting, in which
    /// case the renderer draws directly. this.composer is set by the SetPostProcessLogic snippet,
    /// and both methods read the same flag within one run, so they agree.
    /// </summary>
    public string SetComposerAsRenderer()
    {
        var rendererSb = new StringBuilder();
        // The raw string literal starts with an empty line, which puts the code on the line after
        // the marker.
        rendererSb.Append("/*! START_WHO_RENDER_SCENE */");
        if (CurrentPP.EnablePostProcessing)
        {
            rendererSb.AppendLine(
                """

                        if (!this.renderer.xr.isPresenting) {
                            //this.renderer.autoClear = false;
                            this.composer.render(this.scene, this.camera);
                           // this.renderer.clearDepth();
                        } else {
                            this.renderer.render(this.scene, this.camera);
                        }
                """);
        }
        else
        {
            rendererSb.AppendLine(
                """

                        this.renderer.render(this.scene, this.camera);
                """);
        }
        rendererSb.AppendLine("/*! END_WHO_RENDER_SCENE */");
        return rendererSb.ToString();
    }

    public string SetPostProcessLogic()
    {
        var logicSb = new StringBuilder();
        logicSb.AppendLine("/*! START_COMPOSER */");
        if (CurrentPP.EnablePostProcessing)
        {
            // TryAdd leaves an existing Composer entry unchanged. The import brings in the
            // addEffects export under the name Composer, which the snippet below constructs.
            _appState.AllMainAppImports.TryAdd("Composer", $"import {{ addEffects as Composer }} from './App/inBloom.js';");
            logicSb.AppendLine(
                """

                        const postProc = new Composer(this.renderer, this.scene, this.camera);
                        this.composer = postProc.composer;
                        this.outlineEff = postProc.outlinePass ?? undefined;
                """);
        }
        else
        {
            // Removing the entry stops the main import list from importing inBloom.js once post
            // processing is off.
            _appState.AllMainAppImports.Remove("Composer");
            logicSb.AppendLine(
                """

                        const postProc = undefined;
                """);
        }
        logicSb.Append("/*! END_COMPOSER */");
        return logicSb.ToString();
    }

    /// <summary>
    /// Formats each channel as two uppercase hex digits and ignores alpha.
    /// </summary>
    private static string ToHex(Avalonia.Media.Color color) => $"#{color.R:X2}{color.G:X2}{color.B:X2}";
}
