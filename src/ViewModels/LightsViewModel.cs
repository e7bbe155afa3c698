/*
 * Runs the lights panel. It keeps one LightConfig shared with AppState, opens a LightsControl
 * window to create or edit a single light, and removes, duplicates or resets lights in that
 * config. Creating and editing both resolve a LightsControlViewModel from App.Services, fill it,
 * show a non-modal window, and keep AreButtonsEnabled false until that window closes. Changes are
 * written back to AppState, and loading a project pulls AppState's config back in. Updating the
 * scene is handed to ILightsCreator, and RequestReload is raised afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using AldeZa.Views;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace AldeZa.ViewModels
{
    /// <summary>
    /// ViewModel for lights configuration.
    /// </summary>
    public partial class LightsViewModel : ViewModelBase
    {
        /// <summary>
        /// Used by UpdateSceneLights to push the configured lights into the scene.
        /// </summary>
        private readonly ILightsCreator _lightsCreator;
        private readonly IProjectCreator _projectCreator;
        private readonly AppState _appState;

        public AppState AppState => _appState;

        /// <summary>
        /// Action that is triggered when a reload is required.
        /// </summary>
        public event Action RequestReload;

        /// <summary>
        /// Gets or sets the selected light type.
        /// </summary>
        [ObservablePropertyAttribute]
        public partial string SelectedLightType { get; set; } = "Please Select Light";

        /// <summary>
        /// Gets or sets the current light.
        /// </summary>
        [ObservablePropertyAttribute]
        public partial ILight CurrentLight { get; set; }

        /// <summary>
        /// Gets or sets the current lights configuration.
        /// </summary>
        [ObservablePropertyAttribute]
        public partial LightConfig CurrentLightsConfig { get; set; } = new LightConfig();

        /// <summary>
        /// Gets the available light types.
        /// </summary>
        public ObservableCollection<string> AvailableLights { get; } = new ObservableCollection<string>
        {
            "Please Select Light", "Ambient Light", "Hemisphere Light", "Directional Light",
            "Spot Light", "Point Light", "Rectangular Light"
        };

        /// <summary>
        /// Gets or sets the flag indicating if buttons are enabled.
        /// </summary>
        [ObservablePropertyAttribute]
        public partial bool AreButtonsEnabled { get; set; } = true;

        /// <summary>
        /// Gets a value indicating whether to show the position fields.
        /// </summary>
        public bool ShowPosition => SelectedLightType switch
        {
            "Spot Light" or "Point Light" or "Directional Light" or "Rectangular Light" => true,
            _ => false
        };

        /// <summary>
        /// Gets a value indicating whether to show the target fields.
        /// </summary>
        public bool ShowTarget => SelectedLightType switch
        {
            "Spot Light" or "Directional Light" or "Rectangular Light" => true,
            _ => false
        };

        /// <summary>
        /// Gets the command to add a light.
        /// </summary>
        public IRelayCommand AddLightCommand { get; }

        public LightsViewModel(AppState appState, ILightsCreator lightsCreator, IProjectCreator projectCreator)
        {
            _appState = appState;
            // Publishes the initial empty config so the view model and AppState start out
            // referring to the same instance.
            _appState.CurrentLightsConfig = CurrentLightsConfig;
            // After a project loads, the config AppState holds replaces the local one.
            _appState.ProjectLoaded += SyncFromAppState;

            // CanOpenLightsWindow decides whether the command is enabled.
            // OnSelectedLightTypeChanged re-evaluates it.
            AddLightCommand = new RelayCommand(OpenLightsWindow, CanOpenLightsWindow);

            _lightsCreator = lightsCreator;
            _projectCreator = projectCreator;
        }

        /// <summary>
        /// Adopts AppState's config if it has one. Otherwise it creates an empty config and
        /// publishes it. Assigning CurrentLightsConfig also runs OnCurrentLightsConfigChanged,
        /// which writes the value to AppState again.
        /// </summary>
        private void SyncFromAppState()
        {
            if (_appState.CurrentLightsConfig != null)
            {
                CurrentLightsConfig = _appState.CurrentLightsConfig;
            }
            else
            {
                CurrentLightsConfig = new LightConfig();
                _appState.CurrentLightsConfig = CurrentLightsConfig;
            }
            AttachLightHandlers(CurrentLightsConfig);
        }

        private void AttachLightHandlers(LightConfig config)
        {
            // Unsubscribing first means repeated syncs onto the same instance leave a single
            // subscription, so each change is handled once.
            config.PropertyChanged -= CurrentLightsConfig_PropertyChanged;
            config.PropertyChanged += CurrentLightsConfig_PropertyChanged;
        }
        
        /// <summary>
        /// Relays config changes to bindings. A ShadowQuality change is raised as a change of
        /// CurrentLightsConfig itself, and an AllLights change is raised under the name "AllLights"
        /// on this view model. Either way, the config is stored in AppState again.
        /// </summary>
        private void CurrentLightsConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LightConfig.ShadowQuality))
            {
                OnPropertyChanged(nameof(CurrentLightsConfig));
            }
            if (e.PropertyName == nameof(LightConfig.AllLights))
            {
                OnPropertyChanged(nameof(LightConfig.AllLights));
            }

            _appState.CurrentLightsConfig = CurrentLightsConfig;
        }

        /// <summary>
        /// The placeholder entry keeps the add command disabled.
        /// </summary>
        private bool CanOpenLightsWindow() => SelectedLightType != "Please Select Light";

        private async void OpenLightsWindow()
        {
            if (string.IsNullOrEmpty(SelectedLightType))
                return;

            // Buttons stay disabled from here until the window's Closed handler runs.
            AreButtonsEnabled = false;

            // Maps the display name to a light class. The placeholder or any unlisted text gives
            // null.
            ILight newLight = SelectedLightType switch
            {
                "Ambient Light" => new AmbientLight(),
                "Hemisphere Light" => new HemisphereLight(),
                "Directional Light" => new DirectionalLight(),
                "Spot Light" => new SpotLight(),
                "Point Light" => new PointLight(),
                "Rectangular Light" => new RectangularLight(),
                _ => null
            };

            if (newLight is null)
                return;

            // Strips spaces and appends the first six characters of a new GUID. For example, "Spot
            // Light" becomes something like "SpotLight_3f2a9c".
            newLight.Name = SelectedLightType.Replace(" ", "") + "_" + Guid.NewGuid().ToString().Substring(0, 6);
            CurrentLight = newLight;

            var vm = App.Services.GetRequiredService<LightsControlViewModel>();
            // The new light is not added to CurrentLightsConfig here. It is only handed to the
            // window's view model.
            vm.CurrentLight = CurrentLight;
            vm.SelectedLight = SelectedLightType;
            vm.Title = $"Create New {SelectedLightType}";
            vm.SpotMapImg = null;
            // A new light is not in lights.js yet, whatever the last edited light showed.
            vm.ShowLightManipulateButtons = false;
            vm.IsNew = true;

            var lightControle = new LightsControl
            {
                DataContext = vm
            };
            vm.HostWindow = lightControle;
            // Buttons come back when the window closes, however it was closed.
            lightControle.Closed += (_, __) => AreButtonsEnabled = true;
            lightControle.Show();

        }

        [RelayCommand]
        private async Task EditLightAsync(ILight light)
        {
            if (light is null)
                return;

            AreButtonsEnabled = false;
            // The live light is edited directly through CurrentLight, so this JSON copy is the
            // only record of its state before editing.
            ILight origLight = CloneOrigLight(light);
            var vm = App.Services.GetRequiredService<LightsControlViewModel>();
            vm.CurrentLight = light;
            vm.OrigLightBackup = origLight;
            vm.SelectedLight = light.Type;
            // Manipulation buttons appear only when the light's name is found in the project's
            // lights.js.
            vm.ShowLightManipulateButtons = CheckIfLightIsInFile(light.CleanLightName, light.Type);
            vm.IsNew = false;
            vm.Title = $"Edit {light.Name}";

            var lightControle = new LightsControl
            {
                DataContext = vm
            };
            vm.HostWindow = lightControle;
            lightControle.Closed += (_, __) => AreButtonsEnabled = true;
            lightControle.Show();
        }

        [RelayCommand]
        private void RemoveLight(ILight light)
        {
            if (light is null)
                return;

            // Only lights held by the current config are removed. Otherwise nothing is removed and
            // no message is shown.
            if (CurrentLightsConfig?.AllLights.Contains(light) == true)
            {
                CurrentLightsConfig.AllLights.Remove(light);
                NotificationService.Status.Message = $"Light {light.Name} removed.";
            }

            // Drops the selection if it pointed at the removed light.
            if (CurrentLight == light)
                CurrentLight = null;

            _appState.CurrentLightsConfig = CurrentLightsConfig;
        }

        [RelayCommand]
        private void DuplicateLight(ILight light)
        {
            if (light is null)
                return;

            // Only lights already in the config are duplicated. The copy is appended at the end of
            // AllLights.
            if (CurrentLightsConfig?.AllLights.Contains(light) == true)
            {
                ILight duplicate = CloneLight(light);
                CurrentLightsConfig.AllLights.Add(duplicate);
                NotificationService.Status.Message = $"Light {light.Name} duplicated.";
            }

            _appState.CurrentLightsConfig = CurrentLightsConfig;
        }
        /// <summary>
        /// Copies by a JSON round trip to the source's runtime type, so every serialized member is
        /// copied deeply. The copy then gets a fresh Id and a suffixed name. For example,
        /// "PointLight_ab12cd" becomes "PointLight_ab12cd_Duplicate", and duplicating that copy
        /// adds a second suffix.
        /// </summary>
        private static ILight CloneLight(ILight src)
        {
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                Formatting = Formatting.None
            };

            string json = JsonConvert.SerializeObject(src, settings);
            var duplicate = (ILight)JsonConvert.DeserializeObject(json, src.GetType(), settings);

            duplicate.Id = Guid.NewGuid();
            duplicate.Name = $"{src.Name}_Duplicate";

            return duplicate;
        }
        /// <summary>
        /// Same round trip as CloneLight, but the Id and Name are kept so the backup matches the
        /// light being edited.
        /// </summary>
        private static ILight CloneOrigLight(ILight src)
        {
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                Formatting = Formatting.None
            };

            string json = JsonConvert.SerializeObject(src, settings);
            return (ILight)JsonConvert.DeserializeObject(json, src.GetType(), settings);
        }

        [RelayCommand]
        private async Task ResetShadowSetup()
        {
            if (CurrentLightsConfig is null)
                return;

            // Replaces the whole shadow setup with a default ShadowQuality instead of resetting
            // its fields one by one.
            CurrentLightsConfig.ShadowQuality = new ShadowQuality();
            _appState.CurrentLightsConfig = CurrentLightsConfig;
        }

        [RelayCommand]
        private async Task UpdateSceneLights()
        {
            // IsBusy is cleared however the update ends; a failed update is reported.
            _appState.IsBusy = true;
            try
            {
                await _lightsCreator.UpdateSceneLightsAsync();
                // The reload is requested only after a successful update.
                RequestReload?.Invoke();
            }
            catch (Exception ex)
            {
                await DialogHelper.ShowMessage("Cannot update the scene lights. Original error: " + ex.Message, "Lights not updated");
            }
            finally
            {
                _appState.IsBusy = false;
            }
        }
        

        /// <summary>
        /// Returns true only for light types that have a position, a project with a non-empty path,
        /// and an existing js/App/lights.js whose text contains the name. The check is a plain
        /// substring test on the whole file, not a parse.
        /// </summary>
        public bool CheckIfLightIsInFile(string lightName, string lightType)
        {
            if (string.IsNullOrEmpty(lightName) || string.IsNullOrEmpty(lightType))
                return false;

            bool isSearchedType = lightType switch
            {
                "Spot Light" or "Point Light" or "Directional Light" or "Rectangular Light" => true,
                _ => false
            };
            if(!isSearchedType)
                return false;

            if (string.IsNullOrEmpty(_appState.ProjectInfo?.FullPath))
                return false;

            string lightFile = Path.Combine(_appState.ProjectInfo.FullPath, "js", "App", "lights.js");

            if (!File.Exists(lightFile))
                return false;

            string content = File.ReadAllText(lightFile);
            return content.Contains(lightName);
        }

        partial void OnSelectedLightTypeChanged(string value)
        {
            // ShowPosition and ShowTarget are computed from SelectedLightType and have no
            // notification of their own, so they are raised here alongside the command's enabled
            // state.
            AddLightCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(ShowPosition));
            OnPropertyChanged(nameof(ShowTarget));
        }

        partial void OnCurrentLightsConfigChanged(LightConfig value)
        {
            // Every assignment to CurrentLightsConfig, including the one in SyncFromAppState, is
            // mirrored into AppState.
            _appState.CurrentLightsConfig = value;
        }
    }
}
