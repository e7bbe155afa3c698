/*
 * Holds the current project, its configuration objects and asset list as observable properties, so
 * bound views are notified when they change. A loaded AppState is applied through CopyFrom, which
 * assigns each configuration property, rebuilds the import table and asset list as new containers,
 * and raises ProjectLoaded only once everything is set. A busy flag and a table of JavaScript
 * import lines, keyed by module name, are kept here too.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using AldeZa.Helpers;
using AldeZa.Models;


namespace AldeZa.Services
{
    public partial class AppState : ObservableObject        
    {
        /// <summary>
        /// The toolkit generates a public property from each of these fields; assigning the
        /// property rather than the field is what raises PropertyChanged.
        /// </summary>
        [ObservableProperty] private Project _projectInfo;
        [ObservableProperty] private SceneRoot _currentLoadedModel;
        [ObservableProperty] private ModelConfig _currentModelState;
        [ObservableProperty] private ProjectConfig _currentProjectConfig;
        [ObservableProperty] private SceneConfig _currentSceneConfig;
        [ObservableProperty] private CameraConfig _currentCameraConfig;
        [ObservableProperty] private LightConfig _currentLightsConfig;
        [ObservableProperty] private CamPointConfig _currentCamPoiConfig;
        [ObservableProperty] private Navigation _currentNav;
        [ObservableProperty] private MyFtpConfig _currentFtpConfig;
        [ObservableProperty] private HtmlConfig _currentHtml;
        [ObservableProperty] private Composer _currentPPConfig;
        [ObservableProperty] private BulkExportConfig _currentBulkExportConfig;
        [ObservableProperty] private MyWooConfig _currentWooConfig;
        /// <summary>
        /// Starts empty rather than null. CopyFrom swaps in a whole new collection, so listeners on
        /// the old collection's change events must also watch this property.
        /// </summary>
        [ObservableProperty] private ObservableCollection<TrackedAsset> _allAssets = new();
        /// <summary>
        /// Raised only at the end of CopyFrom, so handlers see the complete new state rather than a
        /// partly copied one.
        /// </summary>
        public event System.Action? ProjectLoaded;

        // All imports in one dictionary
        [ObservableProperty]
        private Dictionary<string, string> _allMainAppImports = new()
        {
            { "Camera",          "import { createCamera } from './App/camera.js';" },
            { "Scene",           "import { createScene } from './App/scene.js';" },
            { "Lights",          "import { createLights } from './App/lights.js';" },
            { "Renderer",        "import { createRenderer } from './App/renderer.js';" },
            { "Model",           "import { createModel, createAnimations } from './App/model.js';" },
            { "GridHelper",      "import { GridHelper } from 'three';" },
            { "Controls",        "import { createControls } from './App/controls.js';" },
            { "Vectors",         "import { Vector2, Vector3, Raycaster, Scene, Box3 } from 'three';//Vector3 imported with controls target" },
            { "ArrowHelper",     "import { ArrowHelper } from 'three';" },
            { "AxesHelper",      "import { AxesHelper } from 'three';" },
            { "Raycaster",       "import { Raycast } from './App/Raycaster.js';" },
            { "DataHandler",     "import { IoDataHandler } from './App/IoDataHandler.js';" },
            { "Timer",           "import { Timer } from 'three';" },
            { "Stats",           "import Stats from 'three/addons/libs/stats.module.js';" },
            { "Resizer",         "import { Resize } from './App/Resize.js';" },
            { "UsdzObjExport",   "import { exportObjAsUSD } from './App/usdzExporter.js';" }
        };

        public void CopyFrom(AppState loaded)
        {
            // A null argument leaves every property unchanged and raises no ProjectLoaded.
            if (loaded == null) return; 

            // CommunityToolkit generates public properties for these
            ProjectInfo = loaded.ProjectInfo;
            CurrentLoadedModel = loaded.CurrentLoadedModel;
            CurrentModelState = loaded.CurrentModelState;
            CurrentProjectConfig = loaded.CurrentProjectConfig;
            CurrentSceneConfig = loaded.CurrentSceneConfig;
            CurrentCameraConfig = loaded.CurrentCameraConfig;
            CurrentLightsConfig = loaded.CurrentLightsConfig;
            CurrentCamPoiConfig = loaded.CurrentCamPoiConfig;
            CurrentNav = loaded.CurrentNav;
            CurrentFtpConfig = loaded.CurrentFtpConfig;
            CurrentHtml = loaded.CurrentHtml;
            CurrentPPConfig = loaded.CurrentPPConfig;
            CurrentBulkExportConfig = loaded.CurrentBulkExportConfig;
            CurrentWooConfig = loaded.CurrentWooConfig;
            // A new dictionary means later edits here do not change the loaded state's table, and
            // the property assignment raises a change notification that an in-place edit would
            // not.
            AllMainAppImports = new Dictionary<string, string>(loaded.AllMainAppImports);
            AllAssets = new ObservableCollection<TrackedAsset>(loaded.AllAssets);

            // Fired last so that handlers reading any property get the loaded values.
            ProjectLoaded?.Invoke();
        }
        private bool _isBusy;
        /// <summary>
        /// Written by hand; SetProperty stores the value and raises PropertyChanged only when it
        /// differs from the current one.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        
    }
}
