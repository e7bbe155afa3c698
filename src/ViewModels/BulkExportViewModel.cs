/*
 * Holds the bulk export settings for the view and shares them through AppState: the constructor
 * publishes its BulkExportConfig there, and SyncFromAppState takes the state's config back
 * whenever a project is loaded. While the current project does not use the node server, the export
 * folder is kept equal to the project root folder and re-applied on every PropertyChanged of the
 * project config. Commands add model paths from a file picker, remove paths, pick an export folder
 * and run the export through IBulkExportService, reporting empty input or a failure in a message
 * dialog.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;


namespace AldeZa.ViewModels
{
    public partial class BulkExportViewModel : ViewModelBase
    {
        private readonly AppState _appState;
        private readonly IBulkExportService _bulkExportService;

        /// <summary>
        /// This instance is shared by reference with AppState.CurrentBulkExportConfig; commands
        /// change its ModelPaths in place and then assign it to the state again.
        /// </summary>
        [ObservableProperty] public partial BulkExportConfig BulkExportConfig { get; set; } = new BulkExportConfig();

        /// <summary>
        /// Computed on each read, so the view learns of a change only through the explicit
        /// OnPropertyChanged calls in this class.
        /// </summary>
        public bool IsNodeServerEnabled => _appState.CurrentProjectConfig.UseNodeServer;

        [ObservableProperty] public partial string? SelectedModelPath { get; set; }

        public BulkExportViewModel(AppState appState, IBulkExportService bulkExportService)
        {
            _appState = appState;
            _bulkExportService = bulkExportService;

            // The state holds this instance from the start; a later project load may replace it in
            // SyncFromAppState.
            _appState.CurrentBulkExportConfig = this.BulkExportConfig;
            _appState.ProjectLoaded += SyncFromAppState;

            // Subscribes to the config present now; SyncFromAppState subscribes again to the
            // config current after each load.
            _appState.CurrentProjectConfig.PropertyChanged += Config_PropertyChanged;


            // For example, with UseNodeServer false and a project root of C:\Proj, the export
            // folder starts as C:\Proj.
            if (!IsNodeServerEnabled)
                BulkExportConfig.BulkExportFolder = _appState.CurrentProjectConfig.ProjectRootFolder;

            OnPropertyChanged(nameof(IsNodeServerEnabled));
        }
        private void SyncFromAppState()
        {
            // Takes the state's config when one exists, otherwise creates a new one and stores it
            // back so both sides share the same object.
            if (_appState.CurrentBulkExportConfig != null)
                this.BulkExportConfig = _appState.CurrentBulkExportConfig;
            else
            {
                this.BulkExportConfig = new BulkExportConfig();
                _appState.CurrentBulkExportConfig = this.BulkExportConfig;
            }

            var config = _appState.CurrentProjectConfig;

            if (config != null)
            {
                // Removing before adding leaves a single handler from this view model even when
                // the same config was already subscribed, so repeated loads don't stack handlers.
                config.PropertyChanged -= Config_PropertyChanged;
                config.PropertyChanged += Config_PropertyChanged;
                // The loaded project's node-server flag and export folder are taken up as a change
                // of the flag would be.
                Config_PropertyChanged(config, new PropertyChangedEventArgs(nameof(ProjectConfig.UseNodeServer)));
            }
        }

        /// <summary>
        /// The flag notification is raised only for UseNodeServer, but the folder reset runs on any
        /// property change while the node server is off, so a changed ProjectRootFolder is followed
        /// too.
        /// </summary>
        private void Config_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProjectConfig.UseNodeServer))
                OnPropertyChanged(nameof(IsNodeServerEnabled));

            if (!IsNodeServerEnabled)
                BulkExportConfig.BulkExportFolder = _appState.CurrentProjectConfig.ProjectRootFolder;
        }

        [RelayCommand]
        private async Task BulkLoad()
        {
            var topLevel = App.TopLevel;

            // Without a top level or storage provider the command returns without doing anything.
            if (topLevel?.StorageProvider == null) return;
            var storageProvider = topLevel.StorageProvider;

            var result = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Open 3D Model",
                AllowMultiple = true,
                FileTypeFilter = new[]
                {
                    new FilePickerFileType("3D Models")
                    {
                        // These patterns form the model filter; the All entry still lets any file
                        // be chosen.
                        Patterns = new[]
                        {
                            "*.gltf",
                            "*.glb",
                            "*.3ds",
                            "*.fbx",
                            "*.dae",
                            "*.obj",
                        }
                    },
                    FilePickerFileTypes.All
                }
            });

            if (result == null || result.Count == 0) return;

            foreach (var file in result)
            {
                // Files that have no local path are skipped.
                var path = file.TryGetLocalPath();

                if (!string.IsNullOrEmpty(path))
                    BulkExportConfig.ModelPaths.Add(path);
            }

            _appState.CurrentBulkExportConfig = this.BulkExportConfig;
        }

        [RelayCommand]
        private void BulkRemove(string path)
        {
            // An empty or null path leaves the list untouched, but the config is still written
            // back to the state.
            if (!string.IsNullOrEmpty(path))
                BulkExportConfig.ModelPaths.Remove(path);

            _appState.CurrentBulkExportConfig = this.BulkExportConfig;
        }
        [RelayCommand]
        private void BulkRemoveAll()
        {
            BulkExportConfig.ModelPaths.Clear();
            _appState.CurrentBulkExportConfig = this.BulkExportConfig;
        }

        [RelayCommand]
        private async Task PickBulkRoot()
        {
            TopLevel? topLevel = App.TopLevel;

            if (topLevel?.StorageProvider == null) return;
            var storageProvider = topLevel.StorageProvider;

            if (storageProvider == null) return;

            var folders = await storageProvider.OpenFolderPickerAsync(

                new FolderPickerOpenOptions { AllowMultiple = false, Title = "Select Project Root Folder" });

            if (folders != null && folders.Count > 0)
            {
                var path = folders[0].TryGetLocalPath();

                if (!string.IsNullOrEmpty(path))
                    BulkExportConfig.BulkExportFolder = Path.GetFullPath(path);

            }
        }

        [RelayCommand]
        private async Task BulkExportAllAsync()
        {
            // Both checks run before the busy flag is set, so a missing list or folder only shows
            // a dialog.
            if (BulkExportConfig.ModelPaths.Count <= 0)
            {
                await DialogHelper.ShowMessage("Please import your 3d models.", "3d Model list is empty");
                return;
            }
            if (string.IsNullOrEmpty(BulkExportConfig.BulkExportFolder))
            {
                await DialogHelper.ShowMessage("Please select export folder.", "Export folder is empty");
                return;
            }

            // The busy flag marks the whole export. It is cleared once ExportAll ends, also when it
            // fails.
            _appState.IsBusy = true;
            try
            {
                await _bulkExportService.ExportAll();
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; its message is shown and the flag is cleared in
                // finally.
                await DialogHelper.ShowMessage("Bulk export failed. Original error: " + ex.Message, "Bulk export failed");
            }
            finally
            {
                _appState.IsBusy = false;
            }
        }
    }
}
