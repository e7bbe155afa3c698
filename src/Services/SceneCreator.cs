using Avalonia.Media;
using AldeZa.Helpers;
using AldeZa.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace AldeZa.Services
{
    public class SceneCreator : ISceneCreator
    {
        private readonly IProjectCreator _projectCreator;
        private readonly IHtmlCreator _htmlCreator;
        private readonly AppState _appState;

        // STATE
        private string sceneWrite = string.Empty;
        private string tempString = string.Empty;
        private readonly List<string> mainScene = [];
        private readonly List<string> mainRender = [];
        private List<string> jsmScene = [];
        private bool isRadiance;
        private string imageType = "RegularImage";

        public ModelConfig ModelConfig => _appState.CurrentModelState;
        public ProjectConfig CurrentProjectConfig => _appState.CurrentProjectConfig;
        public SceneRoot ImportedModel => _appState.CurrentLoadedModel;
        public SceneConfig SceneConfig => _appState.CurrentSceneConfig;

        public SceneCreator(AppState appState,
                            IProjectCreator projectCreator,
                            IHtmlCreator htmlCreator)
        {
            _appState = appState;
            _projectCreator = projectCreator;
            _htmlCreator = htmlCreator;
        }

        #region Update - Create/Update scene
        public async Task UpdateSceneAsync()
        {
            if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
            {
                await DialogHelper.ShowMessage("Please create project first.", "Project not created");
                return;
            }

            List<(string start, string end, string content)> updateScene =
                [("/*! START_SCENE */", "/*! END_SCENE */", CreateScene()),
                 ("/*! START_CUBECAMERA */", "/*! END_CUBECAMERA */", SetCubeCamera()),
                 ("/*! IMPORTS_START */", "/*! IMPORTS_END */", WriteSceneModuleImports())];

            List<(string start, string end, string content)> updateRenderer =
                [("/*! START_RENDERER */", "/*! END_RENDERER */", SetRenderer()),
                 ("/*! IMPORTS_START */", "/*! IMPORTS_END */", WriteRenderModuleImports())];

            List<(string start, string end, string content)> updateMainAppJs =
                [("/*! START_CUBECAMERA */", "/*! END_CUBECAMERA */", SetCubeCameraMainImport()),
                 ("/*! START_AR_LOGIC */", "/*! END_AR_LOGIC */", SetAR()),
                 ("/*! START_ALL_MAIN_IMPORTS */", "/*! END_ALL_MAIN_IMPORTS */", _htmlCreator.WriteMainImports())];

            List<(string start, string end, string content)> arVariables =
                [("/*! START_AR_VARS */", "/*! END_AR_VARS */", SetARvars())];
            
            List<(string start, string end, string content)> arvarAndUsd =
                [("/*! START_AR_VARS */", "/*! END_AR_VARS */", SetUsdzModelandBtnPos())];

            SetToneMappingExposure();

            List<(string start, string end, string content)> buttonsHtml =
                [("<!--START_ARBUTTONS-->", "<!--END_ARBUTTONS-->", SetARbuttons())];

            var editHTMLTasks = new (string[] path, List<(string, string, string)> operations)[]
            {
                (["js", "App", "scene.js"], updateScene),
                (["js", "App", "renderer.js"], updateRenderer),
                (["js", "MainApp.js"], updateMainAppJs),
                (["js", "App", "ARmanager.js"], arVariables),
                (["js", "App", "ARsupport.js"], arvarAndUsd),
                (["index.html"], buttonsHtml)
            };

            foreach (var (path, ops) in editHTMLTasks)
            {
                await _htmlCreator.EditHTMLBatch(ops, path);
            }

            await _htmlCreator.SetMainMenu();

            // MINIFY JS FILE
            await _htmlCreator.CleanFileWhiteSpace("js", "App", "renderer.js");
            await _htmlCreator.CleanFileWhiteSpace("js", "App", "scene.js");
            await _htmlCreator.CleanFileWhiteSpace("js", "MainApp.js");
            await _htmlCreator.CleanFileWhiteSpace("index.html");
        }
        #endregion

        #region scene functions
        public string CreateScene()
        {
            mainScene.Clear();
            mainRender.Clear();
            jsmScene.Clear();
            mainScene.Add("Scene");

            string sceneFunction = string.Empty;
            sceneFunction += $"/*! START_SCENE */{Environment.NewLine}";
            sceneFunction += $"const scene = new Scene();{Environment.NewLine}";
            sceneFunction += $"scene.userData.xrVisible = true;{Environment.NewLine}";
            sceneFunction += $"let sky = null;{Environment.NewLine}";
            sceneFunction += SetBackround();
            if (SceneConfig.Fog.FogMode != "NoFog")
            {
                sceneFunction += SetFog();
            }
            if (SceneConfig.OverrideMaterial.SceneUseOverrideMtl)
            {
                sceneFunction += SetOverrideMat();
            }
            sceneFunction += $"/*! END_SCENE */";
            return sceneFunction;
        }


        private string SetBackround()
        {
            StringBuilder sceneFunction = new StringBuilder();
            string copiedFile = string.Empty;
            // copy background to assets/other folder
            if (!string.IsNullOrEmpty(SceneConfig.EnvMap.SceneImgBckgPath) && SceneConfig.EnvMap.SceneUseBckg != (int)BckgType.None && SceneConfig.EnvMap.SceneUseBckg != (int)BckgType.Transparent && SceneConfig.EnvMap.SceneUseBckg != (int)BckgType.Color)
            {
                // First delete what is already in target folder
                _projectCreator.FileDelete(SceneConfig.EnvMap.SceneImgBckgPath, ProjectCreator.FoldersToCopy[4]);
                copiedFile = _projectCreator.FileCopy(SceneConfig.EnvMap.SceneImgBckgPath, ProjectCreator.FoldersToCopy[4]);
                isRadiance = CheckisRadiance(copiedFile);
                imageType = CheckFileType(copiedFile);
            }

            switch (SceneConfig.EnvMap.SceneUseBckg)
            {
                case (int)BckgType.None:
                    //No Background
                    break;
                case (int)BckgType.Transparent:
                    // Transparent Background
                    break;
                case (int)BckgType.Color:
                    // Solid color background
                    mainScene.Add("Color");
                    sceneFunction.AppendLine($"let backgroundColor = new Color('{ToHex(SceneConfig.EnvMap.SceneLoadBckgColor)}');");
                    sceneFunction.AppendLine($"scene.background = backgroundColor;");
                    break;
                case (int)BckgType.ScreenMap:
                    if (string.IsNullOrEmpty(SceneConfig.EnvMap.SceneImgBckgPath))
                    {
                        DialogHelper.ShowMessage($"Please load image for your background. Background setup will be ignored.", "Image path is empty");
                    }
                    else
                    {
                        if (isRadiance != true)
                        {
                            sceneFunction.AppendLine("let textureLoader = new TextureLoader();");
                            mainScene.Add("TextureLoader");
                        }
                        else
                        {
                            if (imageType == "hdri")
                            {
                                sceneFunction.AppendLine("let textureLoader = new HDRLoader();");
                                jsmScene.Add("HDRLoader");
                            }
                            else if (imageType == "exr")
                            {
                                sceneFunction.AppendLine("let textureLoader = new EXRLoader();");
                                jsmScene.Add("EXRLoader");
                            }
                        }
                        sceneFunction.AppendLine($"let backgroundImage = textureLoader.load('assets/other/{copiedFile}');");
                        sceneFunction.AppendLine($"scene.background = backgroundImage;");

                        sceneFunction.AppendLine($"scene.backgroundBlurriness = {SceneConfig.EnvMap.BckgBlurriness.DtoJs()};");
                        sceneFunction.AppendLine($"scene.backgroundIntensity = {SceneConfig.EnvMap.BckgIntensity.DtoJs()};");

                        sceneFunction.AppendLine($"scene.environment = backgroundImage;");
                        sceneFunction.AppendLine($"scene.environmentIntensity = {SceneConfig.EnvMap.BckgIntensity.DtoJs()};");
                    }

                    break;
                case (int)BckgType.ScreenSphereMap:
                    if (string.IsNullOrEmpty(SceneConfig.EnvMap.SceneImgBckgPath))
                    {
                        DialogHelper.ShowMessage($"Please load image for your background. Background setup will be ignored.", "Image path is empty");
                    }
                    else
                    {
                        if (isRadiance != true)
                        {
                            sceneFunction.AppendLine("let textureLoader = new TextureLoader();");
                            mainScene.Add("TextureLoader");
                        }
                        else
                        {
                            if (imageType == "hdri")
                            {
                                sceneFunction.AppendLine("let textureLoader = new HDRLoader();");
                                jsmScene.Add("HDRLoader");
                            }
                            else if (imageType == "exr")
                            {
                                sceneFunction.AppendLine("let textureLoader = new EXRLoader();");
                                jsmScene.Add("EXRLoader");
                            }
                        }

                        sceneFunction.AppendLine($"textureLoader.load('assets/other/{copiedFile}', function (texture) {{");
                        sceneFunction.AppendLine($"    const textureEquirec = texture;");
                        sceneFunction.AppendLine($"    textureEquirec.mapping = EquirectangularReflectionMapping;");
                        sceneFunction.AppendLine($"    textureEquirec.magFilter = LinearFilter;");
                        sceneFunction.AppendLine($"    textureEquirec.minFilter = LinearMipMapLinearFilter;");

                        sceneFunction.AppendLine($"    scene.backgroundBlurriness = {SceneConfig.EnvMap.BckgBlurriness.DtoJs()};");
                        sceneFunction.AppendLine($"    scene.backgroundIntensity = {SceneConfig.EnvMap.BckgIntensity.DtoJs()};");
                        sceneFunction.AppendLine($"    scene.backgroundRotation.set({DegToRadians(SceneConfig.EnvMap.EnvRotX)}, {DegToRadians(SceneConfig.EnvMap.EnvRotY)}, {DegToRadians(SceneConfig.EnvMap.EnvRotZ)});");

                        sceneFunction.AppendLine($"    scene.background = textureEquirec;");

                        sceneFunction.AppendLine($"    scene.environmentIntensity = {SceneConfig.EnvMap.BckgIntensity.DtoJs()};");
                        sceneFunction.AppendLine($"    scene.environmentRotation.set({DegToRadians(SceneConfig.EnvMap.EnvRotX)}, {DegToRadians(SceneConfig.EnvMap.EnvRotY)}, {DegToRadians(SceneConfig.EnvMap.EnvRotZ)});");

                        sceneFunction.AppendLine($"    scene.environment = textureEquirec;");
                        sceneFunction.AppendLine($"}});");
                        sceneFunction.AppendLine();

                        mainScene.AddRange(["EquirectangularReflectionMapping", "LinearFilter", "LinearMipMapLinearFilter"]);
                    }
                    break;
            }
            // Adding the sky
            if (SceneConfig.SunSky.SceneUseSunSky)
            {
                sceneFunction.AppendLine("sky = new Sky();");
                sceneFunction.AppendLine($"sky.userData.xrVisible = false;");
                sceneFunction.AppendLine("sky.scale.setScalar(450000);");
                sceneFunction.AppendLine("const uniforms = sky.material.uniforms;");
                sceneFunction.AppendLine($"uniforms['turbidity'].value = {SceneConfig.SunSky.Turbidity.DtoJs()};");
                sceneFunction.AppendLine($"uniforms['rayleigh'].value = {SceneConfig.SunSky.Rayleigh.DtoJs()};");
                sceneFunction.AppendLine($"uniforms['mieCoefficient'].value = {SceneConfig.SunSky.MieCoefficient.DtoJs()};");
                sceneFunction.AppendLine($"uniforms['mieDirectionalG'].value = {SceneConfig.SunSky.MieDirectionalG.DtoJs()};");
                sceneFunction.AppendLine("uniforms['up'].value = new Vector3(0, 1, 0);");
                sceneFunction.AppendLine($"const phi = MathUtils.degToRad(90 - {SceneConfig.SunSky.SunPhi.DtoJs()});");
                sceneFunction.AppendLine($"const theta = MathUtils.degToRad({SceneConfig.SunSky.SunTheta.DtoJs()});");
                sceneFunction.AppendLine("const sunPosition = new Vector3();");
                sceneFunction.AppendLine("sunPosition.setFromSphericalCoords(1, phi, theta);");
                sceneFunction.AppendLine("uniforms['sunPosition'].value.copy(sunPosition);");

                // Add Sky and Vector3 object text to be imported
                mainScene.AddRange(["Vector3", "MathUtils"]);
                jsmScene.Add("Sky");
            }
            return sceneFunction.ToString();
        }

        private static string CheckFileType(string CleanFileToCheck)
        {
            string imageType = "RegularImage";
            if (CleanFileToCheck.EndsWith("hdr", StringComparison.OrdinalIgnoreCase) || CleanFileToCheck.EndsWith("hdri", StringComparison.OrdinalIgnoreCase))
            {
                imageType = "hdri";
            }
            else if (CleanFileToCheck.EndsWith("exr", StringComparison.OrdinalIgnoreCase))
            {
                imageType = "exr";
            }

            return imageType;
        }

        private static bool CheckisRadiance(string CleanFileToCheck)
        {
            // Check if the file extension is .hdr or .exr
            if (CleanFileToCheck.EndsWith("hdr", StringComparison.OrdinalIgnoreCase) ||
                CleanFileToCheck.EndsWith("hdri", StringComparison.OrdinalIgnoreCase) ||
                    CleanFileToCheck.EndsWith("exr", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        private string SetFog()
        {
            string sceneFunction = string.Empty;

            if (SceneConfig.Fog.FogMode == "NoFog")
            {
                sceneFunction = "";
            }
            else if (SceneConfig.Fog.FogMode == "Linear")
            {
                sceneFunction = $"let sceneFog = new Fog('{ToHex(SceneConfig.Fog.SceneFogColor)}', {SceneConfig.Fog.SceneMinFog.DtoJs()}, {SceneConfig.Fog.SceneMaxFog.DtoJs()});{Environment.NewLine}";
                sceneFunction += "scene.fog = sceneFog;" + Environment.NewLine;
                mainScene.Add("Fog");
            }
            else if (SceneConfig.Fog.FogMode == "Exp2")
            {
                sceneFunction = $"let sceneFog = new FogExp2('{ToHex(SceneConfig.Fog.SceneFogColor)}', {SceneConfig.Fog.SceneFogExp2Density.DtoJs()});{Environment.NewLine}";
                sceneFunction += "scene.fog = sceneFog;" + Environment.NewLine;
                mainScene.Add("FogExp2");
            }
            return sceneFunction;
        }

        private string SetOverrideMat()
        {
            tempString = string.Empty;
            OverrideMaterialConfig createOverrideMat = SceneConfig.OverrideMaterial;
            if (createOverrideMat.SceneUseOverrideMtl)
            {
                switch (createOverrideMat.SceneUseOverrideMtlType)
                {
                    case (int)OverrideMtlType.Standard:
                        tempString = $"let mtlOverride = new MeshStandardMaterial({{ color: '{ToHex(createOverrideMat.SceneOverrideMtlColor)}', metalness: {createOverrideMat.SceneOverrideMtlMetalness.DtoJs()}, roughness: {createOverrideMat.SceneOverrideMtlRoughness.DtoJs()} }});{Environment.NewLine}";
                        mainScene.Add("MeshStandardMaterial");
                        break;
                    case (int)OverrideMtlType.Physical:
                        tempString = $"let mtlOverride = new MeshPhysicalMaterial({{ color: '{ToHex(createOverrideMat.SceneOverrideMtlColor)}', metalness: {createOverrideMat.SceneOverrideMtlMetalness.DtoJs()}, roughness: {createOverrideMat.SceneOverrideMtlRoughness.DtoJs()} }});{Environment.NewLine}";
                        mainScene.Add("MeshPhysicalMaterial");
                        break;
                    case (int)OverrideMtlType.Phong:
                        tempString = $"let mtlOverride = new MeshPhongMaterial({{ color: '{ToHex(createOverrideMat.SceneOverrideMtlColor)}', shininess: {createOverrideMat.SceneOverrideMtlShininess.DtoJs()}, specular: '{ToHex(createOverrideMat.SceneOverrideMtlSpecular)}' }});{Environment.NewLine}";
                        mainScene.Add("MeshPhongMaterial");
                        break;
                    case (int)OverrideMtlType.Lambert:
                        tempString = $"let mtlOverride = new MeshLambertMaterial({{ color: '" + ToHex(createOverrideMat.SceneOverrideMtlColor) + $"' }});{Environment.NewLine}";
                        mainScene.Add("MeshLambertMaterial");
                        break;
                    case (int)OverrideMtlType.Normal:
                        tempString = $"let mtlOverride = new MeshNormalMaterial();{Environment.NewLine}";
                        mainScene.Add("MeshNormalMaterial");
                        break;
                    case (int)OverrideMtlType.Toon:
                        tempString = $"let mtlOverride = new MeshToonMaterial({{ color: '" + ToHex(createOverrideMat.SceneOverrideMtlColor) + $"' }});{Environment.NewLine}";
                        mainScene.Add("MeshToonMaterial");
                        break;
                    case (int)OverrideMtlType.Depth:
                        tempString = $"let mtlOverride = new MeshDepthMaterial();{Environment.NewLine}";
                        mainScene.Add("MeshDepthMaterial");
                        break;
                    case (int)OverrideMtlType.None:
                        return tempString;
                    default:
                        tempString = $"let mtlOverride = new MeshStandardMaterial({{ color: '{ToHex(createOverrideMat.SceneOverrideMtlColor)}', metalness: {createOverrideMat.SceneOverrideMtlMetalness.DtoJs()}, roughness: {createOverrideMat.SceneOverrideMtlRoughness.DtoJs()} }});{Environment.NewLine}";
                        mainScene.Add("MeshStandardMaterial");
                        break;
                }
                tempString += $"scene.overrideMaterial = mtlOverride;{Environment.NewLine}";
            }
            else
            {
                tempString = "";
            }
            return tempString;
        }
        #endregion

        #region renderer functions

        public string SetRenderer()
        {
            mainRender.Add("WebGLRenderer");
            tempString = string.Empty;
            WebGlConfig webGl = SceneConfig.WebGl;

            StringBuilder sceneBuilderFunction = new StringBuilder();
            sceneBuilderFunction.AppendLine("/*! START_RENDERER */");
            sceneBuilderFunction.AppendLine($"let containerWidth = container.offsetWidth;");
            sceneBuilderFunction.AppendLine($"let containerHeight = container.offsetHeight;");

            if (webGl.WebglAA && SceneConfig.EnvMap.SceneUseBckg == (int)BckgType.Transparent)
            {
                tempString = "{ antialias: true, alpha: true, premultipliedAlpha: false }";
            }
            else if (!webGl.WebglAA && SceneConfig.EnvMap.SceneUseBckg == (int)BckgType.Transparent)
            {
                tempString = "{ alpha: true, premultipliedAlpha: false }";
            }
            else if (webGl.WebglAA)
            {
                tempString = "{ antialias: true }";
            }
            else
            {
                tempString = "{ antialias: false }";
            }

            sceneBuilderFunction.AppendLine($"const renderer = new WebGLRenderer({tempString});");
            sceneBuilderFunction.AppendLine($"renderer.autoClear = false;");
            sceneBuilderFunction.AppendLine($"renderer.setPixelRatio(window.devicePixelRatio);");
            sceneBuilderFunction.AppendLine($"renderer.setSize(containerWidth, containerHeight);");

            if (SceneConfig.ArVr.EnableAR is true)
                sceneBuilderFunction.AppendLine($"renderer.xr.enabled = true;");

            sceneBuilderFunction.AppendLine($"renderer.outputColorSpace = {SetRendererEncodingType(webGl.RendererEncoding)};");
            if (webGl.WebglUseShadows)
            {
                sceneBuilderFunction.AppendLine($"renderer.shadowMap.enabled = true;");
                sceneBuilderFunction.AppendLine($"renderer.shadowMap.type = {SetRendererShadowType(webGl.WebglShadowType)};");
            }
            sceneBuilderFunction.AppendLine($"renderer.toneMapping = {SetToneMappingType(webGl.WebglToneMappingType)};");
            sceneBuilderFunction.AppendLine($"renderer.toneMappingExposure = {webGl.WebglToneMappingExposure.DtoJs()};");

            sceneBuilderFunction.AppendLine($"/*! END_RENDERER */");

            return sceneBuilderFunction.ToString();
        }

        private string SetToneMappingType(int tmType)
        {
            if (tmType < 1)
            {
                tmType = 1;
                SceneConfig.WebGl.WebglToneMappingType = 1;
            }
            string[] toneMappingTypes = { "NoToneMapping", "NoToneMapping", "LinearToneMapping", "ReinhardToneMapping", "CineonToneMapping", "ACESFilmicToneMapping", "AgXToneMapping", "NeutralToneMapping" };
            mainRender.Add(toneMappingTypes[tmType]);
            return toneMappingTypes[tmType];
        }

        private string SetRendererEncodingType(int RendererEncoding)
        {
            string[] rendererEncondingTypes = { "NoColorSpace", "NoColorSpace", "SRGBColorSpace", "LinearSRGBColorSpace" };
            // three's renderer takes no NoColorSpace output (its outputColorSpace setter throws on it),
            // so the placeholder and NoColorSpace both become sRGB.
            if (RendererEncoding < 2)
            {
                RendererEncoding = 2;
                SceneConfig.WebGl.RendererEncoding = 2;
            }
            mainRender.Add(rendererEncondingTypes[RendererEncoding]);
            return rendererEncondingTypes[RendererEncoding];
        }

        private string SetRendererShadowType(int shadowType)
        {
            if (shadowType < 1)
            {
                shadowType = 1;
                SceneConfig.WebGl.WebglShadowType = 1;
            }
            string[] shadowTypes = { "PCFShadowMap", "BasicShadowMap", "PCFShadowMap", "VSMShadowMap" };
            mainRender.Add(shadowTypes[shadowType]);
            return shadowTypes[shadowType];
        }

        public void SetToneMappingExposure()
        {
            StringBuilder tmBuilder = new StringBuilder();
            if (CurrentProjectConfig.IncExposureSlider && SceneConfig.WebGl.WebglToneMappingType > 1)
            {
                double exValue = (Convert.ToInt32(SceneConfig.WebGl.WebglToneMappingExposure) / 100.000) * 100;
                tmBuilder.AppendLine($"<style> #exposure {{ background: linear-gradient(to right, var(--accentColor) 0% {exValue}%, var(--accentFontColor) {exValue}% 100%); }}</style>");
                tmBuilder.AppendLine($"<h4 data-valuetext=\"TM Exposure\">TM Exposure: {SceneConfig.WebGl.WebglToneMappingExposure.DtoJs()}</h4>");
                tmBuilder.AppendLine($"<input type=\"range\" min=\"0\" max=\"100\" step=\"0.1\" class=\"slider\" oninput=\"rangeChange(this)\" onchange=\"setExposure(this, app.renderer)\" id=\"exposure\" value=\"{SceneConfig.WebGl.WebglToneMappingExposure.DtoJs()}\" title=\"TM Exposure\"/>");

                CurrentProjectConfig.MenuItems.AddOrUpdate("TM Exposure", true, "", "", tmBuilder.ToString(), "Default");
            }
            else
            {
                CurrentProjectConfig.MenuItems.Remove("TM Exposure");
            }
        }

        public string SetCubeCamera()
        {
            StringBuilder cubeBuilder = new StringBuilder();
            cubeBuilder.AppendLine("/*! START_CUBECAMERA */");
            if (SceneConfig.SunSky.SceneUseSunSky && SceneConfig.SunSky.SceneCubeCamera)
            {
                cubeBuilder.AppendLine($"const cubeRenderTarget = new WebGLCubeRenderTarget({SceneConfig.SunSky.SceneEnvMapSize});");
                cubeBuilder.AppendLine($"//cubeRenderTarget.texture.type = HalfFloatType;");
                cubeBuilder.AppendLine($"const cubeCamera = new CubeCamera(1, {_appState.CurrentCameraConfig.CamFar.DtoJs()}, cubeRenderTarget);");
                mainScene.AddRange(["CubeCamera", "HalfFloatType", "WebGLCubeRenderTarget"]);
            }
            cubeBuilder.Append("/*! END_CUBECAMERA */");
            return cubeBuilder.ToString();
        }

        public string SetCubeCameraMainImport()
        {
            StringBuilder cubeImportBuilder = new StringBuilder();
            cubeImportBuilder.AppendLine("/*! START_CUBECAMERA */");
            if (SceneConfig.SunSky.SceneUseSunSky && SceneConfig.SunSky.SceneCubeCamera)
            {
                _appState.AllMainAppImports.TryAdd("CubeCamera", "import { createCubeCamera} from './App/scene.js';");
                cubeImportBuilder.AppendLine("const [cubeCamera, cubeRenderTarget] = await createCubeCamera();");
                cubeImportBuilder.AppendLine("this.cubeCamera = cubeCamera;");
                cubeImportBuilder.AppendLine("this.cubeRenderTarget = cubeRenderTarget;");
            }
            else
            {
                _appState.AllMainAppImports.Remove("CubeCamera");
            }

            cubeImportBuilder.Append("/*! END_CUBECAMERA */");
            return cubeImportBuilder.ToString();
        }

        public string WriteSceneModuleImports()
        {
            StringBuilder sceneImportBuilder = new StringBuilder();
            sceneImportBuilder.AppendLine("/*! IMPORTS_START */");
            if (mainScene.Count > 0)
            {
                sceneImportBuilder.AppendLine($"import {{ {String.Join(", ", mainScene.Distinct())} }} from 'three';");
            }

            // Import other scene main js modules if needed
            if (jsmScene.Count > 0)
            {
                jsmScene = jsmScene.Distinct().ToList();
                foreach (var module in jsmScene)
                {
                    if (module.Contains("Sky"))
                        sceneImportBuilder.AppendLine($"import {{ {module} }} from 'three/addons/objects/{module}.js';");
                    else
                        sceneImportBuilder.AppendLine($"import {{ {module} }} from 'three/addons/loaders/{module}.js';");
                }
            }

            sceneImportBuilder.Append("/*! IMPORTS_END */");
            sceneWrite = sceneImportBuilder.ToString();
            return sceneWrite;
        }

        public string WriteRenderModuleImports()
        {
            // Create imports string for renderer JS module
            StringBuilder renderImportBuilder = new StringBuilder();
            renderImportBuilder.AppendLine("/*! IMPORTS_START */");
            if (mainRender.Count > 0)
            {
                renderImportBuilder.AppendLine($"import {{ {String.Join(", ", mainRender.Distinct())} }} from 'three';");
            }
            renderImportBuilder.Append("/*! IMPORTS_END */");
            sceneWrite = renderImportBuilder.ToString();
            return sceneWrite;
        }
        #endregion

        #region AR
        public string SetAR()
        {
            tempString = $"/*! START_AR_LOGIC */";

            if (SceneConfig.ArVr.EnableAR is true)
            {
                _appState.AllMainAppImports.TryAdd("XRELight", "import { XREstimatedLight } from 'three/addons/webxr/XREstimatedLight.js';");
                _appState.AllMainAppImports.TryAdd("ARButtons", "import { injectArEntry } from './App/ARsupport.js';");
                _appState.AllMainAppImports.TryAdd("ARmanager", "import { ARmanager } from './App/ARmanager.js';");
            }
            else
            {
                _appState.AllMainAppImports.Remove("XRELight");
                _appState.AllMainAppImports.Remove("ARButtons");
                _appState.AllMainAppImports.Remove("ARmanager");
            }

            if (SceneConfig.ArVr.EnableAR is true)
            {
                tempString += "\r\n" +
                    "        this.renderer.xr.addEventListener('sessionstart', async () => {\r\n" +
                    "            this.sceneEnv = this.scene.environment?.clone();\r\n" +
                    "            const groundPlane = this.scene.getObjectByName('groundPlane');\r\n" +
                    "            \r\n" +
                    "            const session = this.renderer.xr.getSession();\r\n" +
                    "            this.manager = new ARmanager(this.renderer, this.scene, this.camera, this.object, groundPlane);\r\n" +
                    "            await this.manager.init(session);\r\n" +
                    "            // Add AR Buttons\r\n" +
                    "            const aruiButtons = document.getElementById('arui');\r\n" +
                    "            if (aruiButtons) {\r\n" +
                    "                aruiButtons.style.display = 'flex';\r\n" +
                    "            }\r\n" +
                    "        });\r\n" +
                    "\r\n" +
                    "        injectArEntry(this.renderer);\r\n" +
                    "\r\n" +
                    "        this.xrLight = new XREstimatedLight(this.renderer, true);\r\n" +
                    "        this.xrLight.userData.xrVisible = true;\r\n" +
                    "        this.scene.add(this.xrLight);\r\n" +
                    "        \r\n" +
                    "        this.xrLight.addEventListener('estimationstart', () => {\r\n" +
                    "            if (this.xrLight.environment && this.manager) {\r\n" +
                    "              this.manager._handleEstimationStart(this.xrLight);\r\n" +
                    "            }\r\n" +
                    "        });\r\n" +
                    "        this.xrLight.addEventListener('estimationend', () => {\r\n" +
                    "            if (this.xrLight.environment) {\r\n" +
                    "               this.manager._handleEstimationEnd(this.xrLight, this.sceneEnv);\r\n" +
                    "            }\r\n" +
                    "        });\r\n" +
                    "        this.container.addEventListener('click', (e) => {\r\n" +
                    "            if (this.manager) {\r\n" +
                    "                this.manager.onPointerClick(e);\r\n" +
                    "            }\r\n" +
                    "        });        \r\n";

                if (SceneConfig.ArVr.EnableArButtons)
                {
                    tempString += "\r\n" +
                        "        document.getElementById('rotateBtn').onclick = () => {\r\n" +
                        "            if (this.object.visible) this.object.rotation.y += Math.PI / 18;\r\n" +
                        "        };\r\n" +
                        "        document.getElementById('scaleUpBtn').onclick = () => {\r\n" +
                        "            if (this.object.visible) this.object.scale.multiplyScalar(1.1);\r\n" +
                        "        };\r\n" +
                        "        document.getElementById('scaleDownBtn').onclick = () => {\r\n" +
                        "            if (this.object.visible) this.object.scale.multiplyScalar(0.9);\r\n" +
                        "        };\r\n";
                }
            }

            tempString += $"/*! END_AR_LOGIC */";
            return tempString;
        }

        public string SetARvars()
        {
            StringBuilder arBuilder = new StringBuilder();
            arBuilder.AppendLine("/*! START_AR_VARS */");

            if (SceneConfig.ArVr.EnableAR)
            {
                arBuilder.AppendLine($"const pinchSensitivity = {SceneConfig.ArVr.ArPinchSensitivity.DtoJs()};");
                arBuilder.AppendLine($"const arEnvMapIntensity = {SceneConfig.ArVr.ArEnvMapIntensity.DtoJs()};");

                arBuilder.AppendLine($"const innerRadius = {SceneConfig.ArVr.RetInnerRadius.DtoJs()};");
                arBuilder.AppendLine($"const outerRadius = {SceneConfig.ArVr.RetOuterRadius.DtoJs()};");
                arBuilder.AppendLine($"const thetaSegments = {SceneConfig.ArVr.RetSides};");
                arBuilder.AppendLine($"const phiSegments = 1;");
                arBuilder.AppendLine($"const thetaStart = {DegToRadians(SceneConfig.ArVr.RetRotation)};");
                arBuilder.AppendLine($"const thetaLength = {DegToRadians(SceneConfig.ArVr.RetSweep)};");
                arBuilder.AppendLine($"const reticleColor = '{ToHex(SceneConfig.ArVr.RetColor)}';");
                if (SceneConfig.ArVr.ArRemoveLights)
                {
                    arBuilder.AppendLine($"const removeLights = true;");
                }
                else
                {
                    arBuilder.AppendLine($"const removeLights = false;");
                }
            }

            arBuilder.Append("/*! END_AR_VARS */");
            tempString = arBuilder.ToString();
            return tempString;
        }

        public string SetARbuttons()
        {
            StringBuilder arButtonsBuilder = new StringBuilder();
            arButtonsBuilder.AppendLine("<!--START_ARBUTTONS-->");

            if (SceneConfig.ArVr.EnableAR && SceneConfig.ArVr.EnableArButtons)
            {
                arButtonsBuilder.AppendLine($"<div id=\"arui\" class=\"arButtons {ArButtonPos()}\" style=\"display: none;\">");
                arButtonsBuilder.AppendLine($"<button id=\"rotateBtn\" class=\"arbutton\" title=\"Rotate\">Rotate</button>");
                arButtonsBuilder.AppendLine($"<button id=\"scaleUpBtn\" class=\"arbutton\" title=\"Scale Up\">Scale +</button>");
                arButtonsBuilder.AppendLine($"<button id=\"scaleDownBtn\" class=\"arbutton\" title=\"Scale Down\">Scale -</button>");
                arButtonsBuilder.AppendLine($"</div>");
            }
            arButtonsBuilder.Append("<!--END_ARBUTTONS-->");
            tempString = arButtonsBuilder.ToString();
            return tempString;
        }

        public string SetUsdzModelandBtnPos()
        {
            string usdFileName = _projectCreator.CleanInvalidPathChars(Path.GetFileNameWithoutExtension(ModelConfig?.Path ?? "default_model"));
            StringBuilder arPositioning = new StringBuilder();
            arPositioning.AppendLine("/*! START_AR_VARS */");
            if (SceneConfig.ArVr.EnableAR)
            {
                arPositioning.AppendLine($"const usdzUrl = 'assets/model/{usdFileName}.usdz';");
                arPositioning.AppendLine($"const btnPosClass = '{ArButtonPos()}';");
                arPositioning.AppendLine($"const btnOpacity = '{SceneConfig.ArVr.ArButtonOpacity.DtoJs()}';");
            }

            arPositioning.Append("/*! END_AR_VARS */");
            tempString = arPositioning.ToString();
            return tempString;
        }

        private string ArButtonPos()
        {
            string buttonPos = SceneConfig.ArVr.ArButtonPosition switch
            {
                0 => $"middlePos",
                1 => $"leftPos",
                2 => $"rightPos",
                3 => $"middlePos",
                _ => $"middlePos",
            };

            return buttonPos;
        }
        #endregion

        #region Helpers
        private static string RadToDegrees(double value)
        {
            var result = Convert.ToString(value * 180 / Math.PI);
            return result;
        }

        private static string DegToRadians(double value)
        {
            var result = Math.Round((value * Math.PI / 180), 4);
            return result.DtoJs();
        }

        private static string ToHex(Color color, bool includeAlpha = false)
        {
            if (includeAlpha)
                return $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
            else
                return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        #endregion
    }
}
