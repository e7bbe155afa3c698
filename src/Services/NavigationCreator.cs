/*
 * Generates three.js camera-control and drag-control JavaScript from the current navigation
 * settings and splices it between marker comments in the project's controls.js and MainApp.js.
 * UpdateControlsAsync calls SetAllControls, which clears and refills the shared jsm and
 * moduleImport lists while building the controls block. WriteSceneModuleImports then reads those
 * lists, so it must run after SetAllControls. UseDragControls is a separate path: it writes the
 * drag block into both files and updates the app state's main import map before the main imports
 * are rewritten. Each block built here starts and ends with the markers it replaces, so later
 * edits can find them again.
 */
using AldeZa.Helpers;
using AldeZa.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace AldeZa.Services
{
    public class NavigationCreator : INavigationCreator
    {
        #region Fields

        private readonly AppState _appState;
        private readonly IHtmlCreator _htmlCreator;
        private readonly IProjectCreator _projectCreator;
        /// <summary>
        /// Used for FocusAnimationTime so the number prints with a dot as decimal separator
        /// whatever the machine's culture, as JavaScript requires.
        /// </summary>
        private readonly CultureInfo invariantCulture = CultureInfo.InvariantCulture;
        /// <summary>
        /// Holds the most recent controls block returned by SetAllControls.
        /// </summary>
        private string sceneWrite = string.Empty;
        /// <summary>
        /// Names to import from the core 'three' module; cleared at the start of each
        /// SetAllControls call.
        /// </summary>
        private readonly List<string> moduleImport = [];
        /// <summary>
        /// Addon control class names; each becomes its own import from
        /// three/addons/controls/{name}.js. It is cleared at the start of SetAllControls and filled
        /// by the Set*Controls builders.
        /// </summary>
        private readonly List<string> jsm = [];

        #endregion

        #region Properties

        /// <summary>
        /// Read from AppState on every access, so a newly selected navigation is picked up without
        /// resetting this service.
        /// </summary>
        public Navigation Nav => _appState.CurrentNav;
        /// <summary>
        /// Empty when there is no current navigation or no type chosen, which UpdateControlsAsync
        /// treats as nothing to do.
        /// </summary>
        public string SelectedControlType => _appState.CurrentNav?.SelectedControlType ?? string.Empty;

        #endregion

        #region Constructors

        public NavigationCreator(
            AppState appState,
            IHtmlCreator htmlCreator,
            IProjectCreator projectCreator)
        {
            _appState = appState;
            _htmlCreator = htmlCreator;
            _projectCreator = projectCreator;
        }

        #endregion

        #region Public Methods

        public async Task UpdateControlsAsync()
        {
            // Checked before the project check, so with no selection nothing happens and no dialog
            // is shown.
            if (string.IsNullOrEmpty(SelectedControlType))
                return;

            // The edits below target files inside the project, so without a project path the user
            // is told and nothing is written.
            if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
            {
                await DialogHelper.ShowMessage("Please create project first.", "Project not created");
                return;
            }

            // Must run before WriteSceneModuleImports is called two lines down, because that
            // method reads the jsm list this call fills.
            string controls = await SetAllControls();

            var sceneReplacements = new List<(string Start, string End, string content)>
            {
                // The replacement content itself begins and ends with these markers, so the
                // markers stay in the file.
                new("/*! START_CONTROLS */", "/*! END_CONTROLS */", controls)
            };

            // Add module imports
            sceneReplacements.Add(("/*! IMPORTS_START */", "/*! IMPORTS_END */", WriteSceneModuleImports()));

            var mainReplacements = new List<(string Start, string End, string content)>
            {
                // Empties the camera-target region, leaving only its two markers.
                new("/*! START_CAMERA_TARGET */", "/*! END_CAMERA_TARGET */", RemoveCamTarget()),
                new("/*! START_ALL_MAIN_IMPORTS */", "/*! END_ALL_MAIN_IMPORTS */", _htmlCreator.WriteMainImports())
            };

            // Define the configuration: File Path + Replacement Tuple
            var tasks = new[]
            {
                (new[] { "js", "App", "controls.js" }, sceneReplacements),
                (new[] { "js", "MainApp.js" }, mainReplacements)
            };

            // Execute the pattern
            foreach (var (path, replacements) in tasks)
            {
                // Applies all replacements for one file in a single batch; the path is given as
                // segments.
                await _htmlCreator.EditHTMLBatch(replacements, path);
            }
            // Only MainApp.js is cleaned, after both files have been edited.
            await _htmlCreator.CleanFileWhiteSpace(["js", "MainApp.js"]);

            // For example, the Orbit choice sets the label to "Controls: Orbit Controls".
            _appState.CurrentProjectConfig.SceneStats.LabelSceneControls = "Controls: " + SelectedControlType;
        }

        /// <summary>
        /// Contains no await, so it completes synchronously; the returned block replaces the whole
        /// START_CONTROLS region.
        /// </summary>
        public async Task<string> SetAllControls()
        {
            moduleImport.Clear();
            jsm.Clear();

            // Exact, case-sensitive matches; any other value, such as "Trackball Controls" with a
            // lowercase b, falls through to Orbit controls.
            if (SelectedControlType == "Orbit Controls")
            {
                sceneWrite = SetOrbitControls();
                return sceneWrite;
            }

            if (SelectedControlType == "TrackBall Controls")
            {
                sceneWrite = SetTrackballControls();
                return sceneWrite;
            }

            if (SelectedControlType == "Arcball Controls")
            {
                sceneWrite = SetArcballControls();
                return sceneWrite;
            }

            sceneWrite = SetOrbitControls();
            return sceneWrite;
        }

        /// <summary>
        /// Independent of the selected control type; it only needs an existing project.
        /// </summary>
        public async Task UseDragControls()
        {
            if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
            {
                await DialogHelper.ShowMessage("Please create project first.", "Project not created");
                return;
            }

            string dragControls = SetDragableControls();
            // Built before the list below calls WriteMainImports, because it adds or removes the
            // DragControls entry those imports are written from.
            string mainWrite = SetDragControlsMainImport();

            var controlsReplacements = new List<(string Start, string End, string content)>
            {
                new("/*! START_DRAG_CONTROLS */", "/*! END_DRAG_CONTROLS */", dragControls)
            };
            await _htmlCreator.EditHTMLBatch(controlsReplacements, ["js", "App", "controls.js"]);

            var compactMainReplacements = new List<(string Start, string End, string content)>
            {
                new("/*! START_DRAG_CONTROLS */", "/*! END_DRAG_CONTROLS */", mainWrite),
                new("/*! START_ALL_MAIN_IMPORTS */", "/*! END_ALL_MAIN_IMPORTS */", _htmlCreator.WriteMainImports())
            };

            await _htmlCreator.EditHTMLBatch(compactMainReplacements, ["js", "MainApp.js"]);
        }

        #endregion

        #region Private Methods

        private string SetOrbitControls()
        {
            StringBuilder sb = new();
            sb.AppendLine("/*! START_CONTROLS */");
            sb.AppendLine("const controls = new OrbitControls(camera, renderer.domElement);");
            // Booleans are lowercased to JavaScript's true/false, and numbers go through DtoJs.
            // minZoom and maxZoom reuse the distance settings, and polar angles are stored in
            // degrees and written as radians.
            sb.AppendLine($@"
controls.enableRotate = {Nav.Orbit.EnableRotate.ToString().ToLowerInvariant()};
controls.enableZoom = {Nav.Orbit.EnableZoom.ToString().ToLowerInvariant()};
controls.enablePan = {Nav.Orbit.EnablePan.ToString().ToLowerInvariant()};
controls.dampingFactor = {Nav.Orbit.DampingFactor.DtoJs()};
controls.zoomSpeed = {Nav.Orbit.ZoomSpeed.DtoJs()};
controls.keyPanSpeed = {Nav.Orbit.KeyPanSpeed.DtoJs()};
controls.enableDamping = {Nav.Orbit.EnableDamping.ToString().ToLowerInvariant()};
controls.autoRotateSpeed = {Nav.Orbit.AutoRotateSpeed.DtoJs()};
controls.autoRotate = {Nav.Orbit.AutoRotate.ToString().ToLowerInvariant()};
controls.rotateSpeed = {Nav.Orbit.RotateSpeed.DtoJs()};
controls.minDistance = {Nav.Orbit.MinDistance.DtoJs()};
controls.maxDistance = {Nav.Orbit.MaxDistance.DtoJs()};
controls.zoomToCursor = {Nav.Orbit.ZoomToCursor.ToString().ToLowerInvariant()};
controls.minZoom = {Nav.Orbit.MinDistance.DtoJs()};
controls.maxZoom = {Nav.Orbit.MaxDistance.DtoJs()};
controls.minPolarAngle = {DegToRadians(Nav.Orbit.MinPolarAngle)};
controls.maxPolarAngle = {DegToRadians(Nav.Orbit.MaxPolarAngle)};");

            // Because && binds tighter than ||, the limits are written when either angle is not
            // ±180. For example, Min -180 and Max 180 writes nothing and leaves the library
            // default, while Min -90 and Max 180 writes both lines.
            if (Nav.Orbit.MinAzimuthAngle != 180 && Nav.Orbit.MinAzimuthAngle != -180 ||
                Nav.Orbit.MaxAzimuthAngle != 180 && Nav.Orbit.MaxAzimuthAngle != -180)
            {
                sb.AppendLine($"controls.minAzimuthAngle = {DegToRadians(Nav.Orbit.MinAzimuthAngle)};");
                sb.AppendLine($"controls.maxAzimuthAngle = {DegToRadians(Nav.Orbit.MaxAzimuthAngle)};");
            }
            sb.AppendLine("/*! END_CONTROLS */");

            // Registers the class so WriteSceneModuleImports emits its addon import.
            jsm.Add("OrbitControls");

            return sb.ToString();
        }

        private string SetTrackballControls()
        {
            StringBuilder sb = new();
            sb.AppendLine("/*! START_CONTROLS */");
            sb.AppendLine("const controls = new TrackballControls( camera, renderer.domElement );");
            // noRotate, noZoom and noPan are each written as the negation of the setting of the
            // same name, so NoRotate = true emits false.
            sb.AppendLine($@"
controls.noRotate = {(!Nav.Trackball.NoRotate).ToString().ToLowerInvariant()};
controls.noZoom = {(!Nav.Trackball.NoZoom).ToString().ToLowerInvariant()};
controls.noPan = {(!Nav.Trackball.NoPan).ToString().ToLowerInvariant()};
controls.zoomSpeed = {Nav.Trackball.ZoomSpeed.DtoJs()};
controls.panSpeed = {Nav.Trackball.PanSpeed.DtoJs()};
controls.rotateSpeed = {Nav.Trackball.RotateSpeed.DtoJs()};
controls.minDistance = {Nav.Trackball.MinDistance.DtoJs()};
controls.maxDistance = {Nav.Trackball.MaxDistance.DtoJs()};
controls.dynamicDampingFactor = {Nav.Trackball.DynamicDampingFactor.DtoJs()};
controls.staticMoving = {Nav.Trackball.StaticMoving.ToString().ToLowerInvariant()};
controls.minZoom = {Nav.Trackball.MinDistance.DtoJs()};
controls.maxZoom = {Nav.Trackball.MaxDistance.DtoJs()};");

            // Added before the closing marker is appended; the order within the builder does not
            // affect the import.
            jsm.Add("TrackballControls");

            sb.AppendLine("/*! END_CONTROLS */");

            return sb.ToString();
        }

        private string SetArcballControls()
        {
            StringBuilder sb = new();
            sb.AppendLine("/*! START_CONTROLS */");
            // Unlike the other two, ArcballControls also receives the scene.
            sb.AppendLine("const controls = new ArcballControls( camera, renderer.domElement, scene );");
            sb.AppendLine($@"
controls.enableRotate = {Nav.Arcball.EnableRotate.ToString().ToLowerInvariant()};
controls.enableZoom = {Nav.Arcball.EnableZoom.ToString().ToLowerInvariant()};
controls.enablePan = {Nav.Arcball.EnablePan.ToString().ToLowerInvariant()};
controls.scaleFactor = {Nav.Arcball.ScaleFactor.DtoJs()};
controls.vMax = {Nav.Arcball.VMax.DtoJs()};
controls.rotateSpeed = {Nav.Arcball.RotateSpeed.DtoJs()};
controls.minDistance = {Nav.Arcball.MinDistance.DtoJs()};
controls.maxDistance = {Nav.Arcball.MaxDistance.DtoJs()};
controls.dampingFactor = {Nav.Arcball.DampingFactor.DtoJs()};
controls.enableAnimations = {Nav.Arcball.EnableAnimations.ToString().ToLowerInvariant()};
controls.enableFocus = {Nav.Arcball.EnableFocus.ToString().ToLowerInvariant()};
controls.cursorZoom = {Nav.Arcball.CursorZoom.ToString().ToLowerInvariant()};
controls.focusAnimationTime = {Nav.Arcball.FocusAnimationTime.ToString(invariantCulture)};
controls.enableGrid = {Nav.Arcball.EnableGrid.ToString().ToLowerInvariant()};
controls.radiusFactor = {Nav.Arcball.RadiusFactor.DtoJs()};
controls.minZoom = {Nav.Arcball.MinDistance.DtoJs()};
controls.maxZoom = {Nav.Arcball.MaxDistance.DtoJs()};");

            jsm.Add("ArcballControls");

            // Gizmos are always activated; only their visibility follows the SetGizmosVisible
            // setting.
            sb.AppendLine("controls.activateGizmos( true );");
            sb.AppendLine($"controls.setGizmosVisible( {Nav.Arcball.SetGizmosVisible.ToString().ToLowerInvariant()} );");

            sb.AppendLine("/*! END_CONTROLS */");

            return sb.ToString();
        }


        /// <summary>
        /// Returns just the two markers with a line break between them, clearing whatever
        /// camera-target code was there.
        /// </summary>
        public static string RemoveCamTarget()
        {
            StringBuilder sb = new();
            sb.AppendLine($"/*! START_CAMERA_TARGET */");
            sb.Append($"/*! END_CAMERA_TARGET */");
            return sb.ToString();
        }
        /// <summary>
        /// Whether drag is on or off, a dragControls declaration is emitted, so the region always
        /// holds exactly one definition.
        /// </summary>
        public string SetDragableControls()
        {
            StringBuilder sb = new();
            sb.AppendLine($"/*! START_DRAG_CONTROLS */");
            if (Nav.UseDragControls)
                sb.AppendLine($"const dragControls = new DragControls( objects, camera, renderer.domElement );");
            else
                sb.AppendLine($"const dragControls = null");
            sb.Append($"/*! END_DRAG_CONTROLS */");
            return sb.ToString();
        }

        /// <summary>
        /// Distinct drops repeats. For example, jsm holding "OrbitControls" yields import {
        /// OrbitControls } from 'three/addons/controls/OrbitControls.js';. With both lists empty,
        /// only the markers are returned.
        /// </summary>
        public string WriteSceneModuleImports()
        {
            StringBuilder sb = new();
            sb.AppendLine($"/*! IMPORTS_START */");
            if (moduleImport.Count > 0)
            {
                sb.AppendLine($"import {{ {string.Join(", ", moduleImport.Distinct())} }} from 'three';");
            }
            if (jsm.Count > 0)
            {
                foreach (var item in jsm.Distinct())
                {
                    sb.AppendLine($"import {{ {item} }} from 'three/addons/controls/{item}.js';");
                }
            }
            sb.Append($"/*! IMPORTS_END */");
            return sb.ToString();
        }
        /// <summary>
        /// Besides returning the MainApp.js drag block, it changes shared state: AllMainAppImports
        /// gains or loses the DragControls import.
        /// </summary>
        private string SetDragControlsMainImport()
        {
            StringBuilder sb = new();
            sb.Append($"/*! START_DRAG_CONTROLS */");
            if (Nav.UseDragControls)
            {

                // TryAdd leaves an existing DragControls entry in place, so repeated enabling does
                // not duplicate the import.
                _appState.AllMainAppImports.TryAdd("DragControls", $"import {{ createDragControls}} from './App/controls.js';");

                // The listeners turn camera controls off while an object is dragged and back on
                // afterwards, so the camera does not move during a drag.
                sb.AppendLine()
                    .AppendLine($"this.dragControls = createDragControls(this.objects, this.camera, this.renderer);")
                    .AppendLine($"this.dragControls.addEventListener('dragstart', (event) => {{ this.controls.enabled = false; }});")
                    .AppendLine($"this.dragControls.addEventListener('dragend', (event) => {{ this.controls.enabled = true; }});");
            }
            else
            {
                // Disabling drag drops its import so MainApp.js no longer imports
                // createDragControls.
                _appState.AllMainAppImports.Remove("DragControls");
            }
            sb.Append($"/*! END_DRAG_CONTROLS */");

            return sb.ToString();
        }

        /// <summary>
        /// For example, 90 degrees gives 1.5707963…, which is rounded to four places as 1.5708
        /// before DtoJs formats it.
        /// </summary>
        private static string DegToRadians(double value)
        {
            return Math.Round(value * Math.PI / 180, 4).DtoJs();
        }
        #endregion
    }
}
