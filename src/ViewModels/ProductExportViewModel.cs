/*
 * Drives the product export form: it holds the shared WooCommerce export configuration, fills its
 * attribute list from the project's textures, and passes site work (connect, remove, generate,
 * upload) to the export service. The constructor adopts or creates the configuration in AppState
 * and loads saved REST profiles. It then hooks texture events so every later texture edit reruns
 * SyncTexturesToAttributes. Most edits end by assigning CurrentWooConfig back to AppState, so
 * other views see the same object. Long site calls set AppState.IsBusy and IsConnecting and clear
 * them in finally blocks, so the UI unlocks even after an error.
 */
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using AldeZa.Views;
using MsBox.Avalonia.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using WooCommerceNET.WooCommerce.v3;

namespace AldeZa.ViewModels
{
    public partial class ProductExportViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared application state; it owns the texture collection and the WooCommerce and FTP
        /// configurations that this view model reads and writes back.
        /// </summary>
        private readonly AppState _appState;
        private readonly IProgressService _progress;
        /// <summary>
        /// Performs all remote site work; this class only copies its results into the observable
        /// collections.
        /// </summary>
        private readonly IProductExportService _productExportService;

        public ProductExportViewModel(
            AppState appState,
            IProgressService progress,
            IProductExportService productExportService)
        {
            _productExportService = productExportService;
            _appState = appState;
            _progress = progress;
            // A project that already has a WooCommerce configuration keeps it; otherwise a fresh
            // one is created here.
            CurrentWooConfig = _appState.CurrentWooConfig ?? new MyWooConfig();

            // Defaults (saved credentials and attributes built from textures) are applied only to
            // a new configuration, so an existing one keeps its own values.
            if (_appState.CurrentWooConfig == null)
            {
                InitializeDefaults();
            }

            // When a project is loaded, SyncFromAppState takes the loaded configuration and
            // rewires the texture events.
            _appState.ProjectLoaded += SyncFromAppState;

            // Texture items added or removed later get their own handlers wired in
            // AllTextures_CollectionChanged.
            AllTextures.CollectionChanged += AllTextures_CollectionChanged;

            SavedRestConfigs = RestDataStorageService.Load();

            // Names already in the list are skipped, so the placeholder entry is never duplicated.
            foreach (var profile in SavedRestConfigs.Keys)
            {
                if (!SavedProfiles.Contains(profile))
                    SavedProfiles.Add(profile);
            }

            // The product's iframe HTML always mirrors the FTP configuration, both at startup and
            // on each project sync.
            CurrentWooConfig.Product.IFrameHtmlProduct = _appState.CurrentFtpConfig.IFrameHtml;

            // Writing the configuration back makes the newly created object, if any, the one
            // AppState shares.
            _appState.CurrentWooConfig = CurrentWooConfig;
            // ProgressValue is a computed property, so its change is forwarded here from the
            // progress service's own notifications.
            _progress.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(IProgressService.ProgressValue)) OnPropertyChanged(nameof(ProgressValue)); };
        }

        public double ProgressValue => _progress.ProgressValue;
        public AppState AppState => _appState;
        /// <summary>
        /// Read from the current settings on each access; no change notification is raised for it.
        /// </summary>
        public static bool AreTooltipsEnabled => SettingsManager.CurrentSettings.UserSettings.AreTooltipsEnabled;
        /// <summary>
        /// This is the same collection instance AppState holds, so edits made by other views raise
        /// the handlers wired here.
        /// </summary>
        public ObservableCollection<AssignedTexture> AllTextures => _appState.CurrentModelState.AllTextures;

        [ObservableProperty] private MyWooConfig _currentWooConfig;
        [ObservableProperty] private Bitmap _productImage;
        /// <summary>
        /// A computed view of the config's credentials; it follows whichever RestData object
        /// CurrentWooConfig holds at the moment.
        /// </summary>
        public RestData CurrentRestData => CurrentWooConfig.RestData;

        [ObservableProperty] private ProductCategory _selectedCategory;
        [ObservableProperty] private ProductAttribute _selectedAttribute;
        [ObservableProperty] private ProductAttributeTerm _selectedTerm;
        /// <summary>
        /// The placeholder text doubles as "no profile selected"; DeleteProfile refuses to delete
        /// it and resets to it.
        /// </summary>
        [ObservableProperty] private string _selectedRestProfile = "Select Saved Profile";

        // ─── Window ref for ShowDialog ────────────────────────────────
        public Avalonia.Controls.Window HostWindow { get; set; }

        // ─── State ────────────────────────────────────────────────────
        [ObservableProperty] private bool _isConnecting;

        /// <summary>
        /// The site collections are cleared and refilled in place rather than replaced, so bound
        /// views keep the same instances.
        /// </summary>
        public ObservableCollection<Product> AllSiteProducts { get; set; } = new();
        public ObservableCollection<ProductCategory> AllSiteCategories { get; set; } = new();
        public ObservableCollection<ProductAttribute> AllSiteAtributes { get; } = new();
        public ObservableCollection<ProductTag> AllSiteTags { get; } = new();
        public ObservableCollection<ProductAttributeTerm> AllAttributeTerms { get; } = new();

        /// <summary>
        /// Starts with the placeholder so the combo box has an entry before any profile is loaded.
        /// </summary>
        public ObservableCollection<string> SavedProfiles { get; set; } = new() { "Select Saved Profile" };
        /// <summary>
        /// Maps profile names to credential sets; it is loaded from and saved through
        /// RestDataStorageService as a whole dictionary.
        /// </summary>
        private Dictionary<string, RestData> SavedRestConfigs { get; set; } = new();

        // ─── Selection ────────────────────────────────────────────────
        partial void OnSelectedCategoryChanged(ProductCategory value)
        {
            // Clearing the selection leaves the stored category as it was.
            if (value != null)
            {
                // The site id, a nullable unsigned value, is cast to the int the product config
                // stores.
                CurrentWooConfig.Product.ProductCategory = (int)value.id.Value;
                _appState.CurrentWooConfig = CurrentWooConfig;
            }
        }

        partial void OnSelectedAttributeChanged(ProductAttribute value)
        {
            if (value != null)
            {
                // Partial change hooks are synchronous, so the load runs without being awaited and
                // AllAttributeTerms refreshes when it finishes.
                _ = LoadAttributeTermsAsync(value.id);
            }
        }

        partial void OnSelectedRestProfileChanged(string value)
        {
            if (string.IsNullOrEmpty(value))
                return;

            // The placeholder and any unknown name find no entry, so the form keeps its current
            // credentials.
            if (SavedRestConfigs != null && SavedRestConfigs.TryGetValue(value, out var data))
            {
                // A copy of the stored RestData is assigned, so later edits to the form leave the
                // saved profile as it is.
                CurrentWooConfig.RestData = DeepCopyHelper.Clone(data);
            }
        }

        // ─── Profile ──────────────────────────────────────────────────
        [RelayCommand]
        private async Task SaveProfile()
        {
            // The profile is keyed by the preset name the user typed; a blank name ends the
            // command without any message.
            string name = CurrentWooConfig.RestPreset.PresetName;

            if (string.IsNullOrWhiteSpace(name))
                return;

            // All five credentials must be set before a profile can be saved, the same check
            // SaveMainRestData makes.
            if (string.IsNullOrEmpty(CurrentRestData.WPUrl) ||
                string.IsNullOrEmpty(CurrentRestData.WPUserName) ||
                string.IsNullOrEmpty(CurrentRestData.WPPassword) ||
                string.IsNullOrEmpty(CurrentRestData.WCSecret) ||
                string.IsNullOrEmpty(CurrentRestData.WCSecretKey))
            {
                await DialogHelper.ShowMessage(
                    "Please fill in all credentials before saving a profile.",
                    "Missing Data");

                return;
            }

            if (SavedRestConfigs.ContainsKey(name))
            {
                var result = await DialogHelper.ShowConfirmation(
                    $"Profile \"{name}\" already exists. Do you want to overwrite it?",
                    "Overwrite Profile",
                    ButtonEnum.YesNo);

                // Anything but Yes, including closing the dialog, leaves the stored profile
                // untouched.
                if (result != ButtonResult.Yes)
                {
                    return; // Cancel save
                }
                // Removing then re-adding moves the name to the end; for example, overwriting A in
                // [placeholder, A, B] gives [placeholder, B, A].
                SavedProfiles.Remove(name);
            }

            if (!SavedProfiles.Contains(name))
                SavedProfiles.Add(name);

            // A copy is stored, so later form edits do not change the saved entry.
            SavedRestConfigs[name] = DeepCopyHelper.Clone(CurrentWooConfig.RestData);

            // The whole dictionary is written out, not just the changed entry.
            RestDataStorageService.Save(SavedRestConfigs);

            // If the name was already selected, the change hook does not run again, and the form
            // keeps its current RestData object.
            SelectedRestProfile = name;
        }

        [RelayCommand]
        private void DeleteProfile(string value)
        {
            // The placeholder is not a real profile and must stay in the list.
            if (string.IsNullOrEmpty(value) || value == "Select Saved Profile")
                return;

            SavedProfiles.Remove(value);
            SavedRestConfigs.Remove(value);

            // Storage gets both the updated dictionary and the removed name.
            RestDataStorageService.Delete(SavedRestConfigs, value);

            // Resetting to the placeholder matches no stored profile, so the form keeps the
            // credentials it had.
            SelectedRestProfile = "Select Saved Profile";
        }

        // ─── REST ─────────────────────────────────────────────────────
        [RelayCommand]
        private async Task ConnectToRest()
        {
            // Both flags are raised before the call and reset in finally, so the form unlocks
            // after success, failure or cancellation.
            _appState.IsBusy = true;
            IsConnecting = true;
            try
            {
                // The service returns the products, categories, attributes and tags as one tuple;
                // if it throws, nothing has been cleared and the old lists stay.
                var (products, categories, attributes, tags) = await _productExportService.ConnectAndPopulate();

                AllSiteProducts.Clear();
                foreach (var p in products)
                    AllSiteProducts.Add(p);

                AllSiteCategories.Clear();
                foreach (var c in categories)
                    AllSiteCategories.Add(c);

                AllSiteAtributes.Clear();
                foreach (var t in attributes)
                    AllSiteAtributes.Add(t);

                AllSiteTags.Clear();
                foreach (var t in tags)
                    AllSiteTags.Add(t);
            }
            catch (Exception ex)
            {
                // Failures are shown to the user rather than passed on, since relay commands have
                // no caller to handle them.
                await DialogHelper.ShowMessage("Connection failed: " + ex.Message, "Error");
            }
            finally
            {
                IsConnecting = false;
                _appState.IsBusy = false;
            }
        }
        [RelayCommand]
        private void CancelRestConnection()
        {
            // The flags are reset at once for a responsive UI; the running ConnectToRest resets
            // them again in its finally block.
            _productExportService.CancelConnect();
            IsConnecting = false;
            _appState.IsBusy = false;
        }

        [RelayCommand]
        private async Task SaveMainRestData()
        {
            // All five credentials must be present before they become the app-wide defaults.
            if (string.IsNullOrEmpty(CurrentRestData.WPUrl) ||
                string.IsNullOrEmpty(CurrentRestData.WPUserName) ||
                string.IsNullOrEmpty(CurrentRestData.WPPassword) ||
                string.IsNullOrEmpty(CurrentRestData.WCSecret) ||
                string.IsNullOrEmpty(CurrentRestData.WCSecretKey))
            {
                await DialogHelper.ShowMessage(
                    "Please fill in all credentials before saving a profile.",
                    "Missing Data");

                return;
            }

            // A copy is kept, so later form edits do not change the saved credentials.
            SettingsManager.Instance.SaveRestData(DeepCopyHelper.Clone(CurrentRestData));
            // A copy is handed to the settings above, so the dialog confirms a snapshot of the
            // form.
            await DialogHelper.ShowMessage($"All credentials saved.", "Data Saved");
        }
        [RelayCommand]
        private async Task RemoveMainRestData()
        {
            // Clears the app-wide saved credentials and then blanks the form through the AppState
            // config, which is the same object as CurrentWooConfig after construction.
            SettingsManager.Instance.RemoveRestData();
            _appState.CurrentWooConfig.RestData = new RestData();
            await DialogHelper.ShowMessage($"All credentials deleted.", "Data Removed");
        }
        [RelayCommand]
        private void LoadRestInfo()
        {
            var loaded = SettingsManager.CurrentSettings.RestData;
            // Copying field by field means the form never shares the settings' RestData instance.
            CurrentWooConfig.RestData = new RestData
            {
                WPUrl = loaded.WPUrl,
                WPUserName = loaded.WPUserName,
                WPPassword = loaded.WPPassword,
                WCSecret = loaded.WCSecret,
                WCSecretKey = loaded.WCSecretKey
            };
            _appState.CurrentWooConfig = CurrentWooConfig;
        }

        // ─── Attributes ───────────────────────────────────────────────
        [RelayCommand]
        private async Task RemoveSelectedAttribute(ProductAttribute value)
        {
            // A missing attribute or one without a site id cannot be deleted remotely.
            if (value?.id == null)
            {
                await DialogHelper.ShowMessage("You don`t have any selected attribute. Please select one.", "No selected attribute!");
                return;
            }

            // The service returns the site's attribute list after the deletion; a null result
            // leaves the list empty.
            var result = await _productExportService.RemoveSelectedAttribute(value.id);
            AllSiteAtributes.Clear();
            if (result != null)
                foreach (var a in result) AllSiteAtributes.Add(a);
        }

        [RelayCommand]
        private async Task RemoveSelectedTerm(ProductAttributeTerm term)
        {
            // Deleting a term needs both its own id and the id of the selected parent attribute.
            if (term?.id == null || SelectedAttribute?.id == null)
            {
                await DialogHelper.ShowMessage("You don`t have any selected attribute or attribute term. Please select one.", "No selected attribute!");
                return;
            }

            var result = await _productExportService.RemoveSelectedTerm(term.id, SelectedAttribute.id);
            AllAttributeTerms.Clear();
            if (result != null)
                foreach (var t in result) AllAttributeTerms.Add(t);
        }

        /// <summary>
        /// Replaces the term list with the terms of the given attribute; a null result leaves it
        /// empty.
        /// </summary>
        private async Task LoadAttributeTermsAsync(ulong? attrId)
        {
            var terms = await _productExportService.LoadAttributeTermsAsync(attrId);
            AllAttributeTerms.Clear();
            if (terms != null)
                foreach (var t in terms) AllAttributeTerms.Add(t);
        }

        [RelayCommand]
        private async Task RemoveAllUploadedAttr()
        {
            _appState.IsBusy = true;
            try
            {
                // The list is cleared only after the removal succeeds; if reloading then fails, it
                // stays empty until the next refresh.
                await _productExportService.RemoveUploadedAttributes();
                AllSiteAtributes.Clear();

                var attrs = await _productExportService.GetAllAttributesFromSite();
                foreach (var a in attrs) AllSiteAtributes.Add(a);
            }
            catch (Exception ex)
            {
                await DialogHelper.ShowMessage("Removing the attributes failed: " + ex.Message, "Error");
            }
            finally
            {
                _appState.IsBusy = false;
            }
        }
        [RelayCommand]
        private async Task GenerateAllVariations()
        {
            // Variations are built from the product attributes, so an empty attribute list stops
            // the command with a hint.
            if (CurrentWooConfig.Product.Attributes.Count <= 0)
            {
                await DialogHelper.ShowMessage("Product Attribute list is empty. Please load object and create material list in Models And Materials tab.", "List is empty!");
                return;
            }
            // Existing variations are replaced only after the user confirms.
            if (CurrentWooConfig.Product.Variations.Count > 0)
            {
                var result = await DialogHelper.ShowConfirmation("Do you want to generate new variations?", "Product Variation list is not empty", ButtonEnum.YesNo);
                // Only Yes regenerates; No or a dialog closed otherwise keeps the variations.
                if (result != ButtonResult.Yes) return;
            }

            // The old variations are cleared only after the service returns, and a null or empty
            // result leaves the product with none.
            var variations = await _productExportService.GenerateAllVariations();
            CurrentWooConfig.Product.Variations.Clear(); ;
            if (variations == null || variations.Count == 0) return;
            foreach (var v in variations)
                CurrentWooConfig.Product.Variations.Add(v);
        }

        [RelayCommand]
        private async Task LoadProdImage()
        {
            // Without a top-level window there is no storage provider to open a picker with.
            var topLevel = App.TopLevel;
            if (topLevel == null) return;

            var files = await topLevel.StorageProvider.OpenFilePickerAsync(
                new Avalonia.Platform.Storage.FilePickerOpenOptions
                {
                    Title = "Open Product Image",
                    AllowMultiple = false,
                    SuggestedStartLocation = await topLevel.StorageProvider
                        .TryGetWellKnownFolderAsync(Avalonia.Platform.Storage.WellKnownFolder.Pictures),
                    FileTypeFilter = new[]
                    {
                    new Avalonia.Platform.Storage.FilePickerFileType("Select Product Image")
                    {
                        // The image types are offered first, with an "all files" filter as a
                        // fallback.
                        Patterns = new[] { "*.bmp", "*.jpg", "*.jpeg", "*.png", "*.gif" }
                    },
                    Avalonia.Platform.Storage.FilePickerFileTypes.All
                    }
                });

            if (files == null || files.Count == 0)
                return;

            // Storage items without a local file system path yield null and are ignored.
            string? path = files[0].TryGetLocalPath();

            if (string.IsNullOrEmpty(path))
                return;

            try
            {
                // The Bitmap is shown in the form, while only the path is stored, for later
                // reloads and the upload.
                if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
                {
                    using var stream = System.IO.File.OpenRead(path);
                    ProductImage = new Bitmap(stream);
                    CurrentWooConfig.Product.ImageLink = path;
                    _appState.CurrentWooConfig = CurrentWooConfig;
                }
            }
            catch (Exception ex)
            {
                // Any read or decode error is reported to the user and leaves the current image
                // and link as they were.
                await DialogHelper.ShowMessage($"Cannot read file from disk. Original error: {ex.Message}", "Error Loading Env Map");
            }
        }

        [RelayCommand]
        private void RemoveProdImage()
        {
            // Only a non-null link is cleared; clearing sets an empty string, so the image is also
            // dropped.
            if (CurrentWooConfig.Product.ImageLink != null)
            {
                CurrentWooConfig.Product.ImageLink = string.Empty;
                _appState.CurrentWooConfig = CurrentWooConfig;
                ProductImage = null;
            }
        }

        // ─── Variations ───────────────────────────────────────────────
        [RelayCommand]
        private async Task BulkEditAllVariations()
        {
            // "Bulk" mode gets a blank variation to edit; "Single" mode edits a copy of the passed
            // variation, which takes its place on Save.
            var vm = new ProductVariationsViewModel(_appState, "Bulk", new WooProductVariation());
            var window = new ProductVariations { DataContext = vm };
            vm.HostWindow = window;
            await window.ShowDialog(HostWindow);
        }

        [RelayCommand]
        private async Task EditVariation(WooProductVariation variation)
        {
            // Unlike bulk mode, the variation the user clicked is passed to the dialog.
            var vm = new ProductVariationsViewModel(_appState, "Single", variation);
            var window = new ProductVariations { DataContext = vm };
            vm.HostWindow = window;
            await window.ShowDialog(HostWindow);
        }

        /// <summary>
        /// Removing a variation that is not in the list changes nothing.
        /// </summary>
        [RelayCommand]
        private void RemoveVariation(WooProductVariation variation)
            => CurrentWooConfig.Product.Variations.Remove(variation);

        // ─── Upload ───────────────────────────────────────────────────
        [RelayCommand]
        private async Task RemoveUploadedData()
        {
            // Same pattern as RemoveAllUploadedAttr: remove on the site, then reload the attribute
            // list from the site.
            _appState.IsBusy = true;
            try
            {
                await _productExportService.RemoveUploadedThings();
                AllSiteAtributes.Clear();
                var attrs = await _productExportService.GetAllAttributesFromSite();
                foreach (var a in attrs) AllSiteAtributes.Add(a);
            }
            catch (Exception ex)
            {
                await DialogHelper.ShowMessage("Removing the uploaded data failed: " + ex.Message, "Error");
            }
            finally
            {
                _appState.IsBusy = false;
            }
        }

        // ─── Reset ────────────────────────────────────────────────────
        [RelayCommand]
        private void ResetExportForm()
        {
            // A fresh config replaces the old one, and InitializeDefaults then fills it with the
            // saved credentials and texture attributes.
            CurrentWooConfig = new MyWooConfig();
            InitializeDefaults();
            // Stored profiles are reloaded; only missing names are added, so the list is never
            // cleared.
            SavedRestConfigs = RestDataStorageService.Load();
            foreach (var profile in SavedRestConfigs.Keys)
            {
                if (!SavedProfiles.Contains(profile))
                    SavedProfiles.Add(profile);
            }
            // The image link went with the old config, so the preview is dropped to match.
            ProductImage = null;
            _appState.CurrentWooConfig = CurrentWooConfig;
        }

        [RelayCommand]
        private void CloseWindow() => HostWindow?.Close();

        [RelayCommand]
        private async Task UploadProductToSite()
        {
            _appState.IsBusy = true;
            IsConnecting = true;
            try
            {
                // Both checks sit inside the try so the finally block still clears the busy flags
                // on an early return.
                if (string.IsNullOrEmpty(_appState.ProjectInfo?.FullPath))
                {
                    await DialogHelper.ShowMessage("Please create project first.", "Project not created!");
                    return;
                }

                if (string.IsNullOrEmpty(CurrentWooConfig.Product.Name))
                {
                    await DialogHelper.ShowMessage("Please add product name.", "Product name is empty");
                    return;
                }
                // After an upload, the site's attributes are listed again so the form shows what
                // now exists there.
                await _productExportService.ExportToWC();
                AllSiteAtributes.Clear();
                var attrs = await _productExportService.GetAllAttributesFromSite();
                foreach (var a in attrs) AllSiteAtributes.Add(a);
            }
            catch (Exception ex)
            {
                await DialogHelper.ShowMessage("Upload failed: " + ex.Message, "Error");
            }
            finally
            {
                _appState.IsBusy = false;
                IsConnecting = false;
            }
        }

        /// <summary>
        /// Sets up a new configuration: credentials from settings, attributes built from the
        /// current textures, and handlers on each texture.
        /// </summary>
        public void InitializeDefaults()
        {
            // The saved credentials are copied field by field so the form does not edit the
            // settings object itself.
            var savedRest = SettingsManager.CurrentSettings.RestData;
            CurrentWooConfig.RestData = new RestData
            {
                WPUrl = savedRest.WPUrl,
                WPUserName = savedRest.WPUserName,
                WPPassword = savedRest.WPPassword,
                WCSecret = savedRest.WCSecret,
                WCSecretKey = savedRest.WCSecretKey
            };

            // Builds the attribute list from scratch before the handlers are attached, so later
            // events only sync changes.
            LoadFromTextures(AllTextures);
            // Each texture raises three kinds of change (features, name or id, and its item list),
            // and all three lead to SyncTexturesToAttributes.
            foreach (var tex in AllTextures)
            {
                // features changes
                tex.Features.Changed += TextureCollectionChanged;

                // Name / ID change
                tex.Changed += TextureCollectionChanged;

                tex.Textures.CollectionChanged += TextureItems_CollectionChanged;
            }
            CurrentWooConfig.Product.IFrameHtmlProduct = _appState.CurrentFtpConfig.IFrameHtml;

        }

        /// <summary>
        /// Runs when a project is loaded; it adopts AppState's configuration rather than rebuilding
        /// attributes, which are then kept in step by later texture events.
        /// </summary>
        public void SyncFromAppState()
        {
            CurrentWooConfig = _appState.CurrentWooConfig ?? new MyWooConfig();
            CurrentWooConfig.Product.IFrameHtmlProduct = _appState.CurrentFtpConfig.IFrameHtml;
            _appState.CurrentWooConfig = CurrentWooConfig;

            // Removing each handler before adding it means repeated syncs do not stack duplicate
            // subscriptions.
            AllTextures.CollectionChanged -= AllTextures_CollectionChanged;
            AllTextures.CollectionChanged += AllTextures_CollectionChanged;

            foreach (var tex in AllTextures)
            {
                tex.Features.Changed -= TextureCollectionChanged;
                tex.Features.Changed += TextureCollectionChanged;

                tex.Changed -= TextureCollectionChanged;
                tex.Changed += TextureCollectionChanged;

                tex.Textures.CollectionChanged -= TextureItems_CollectionChanged;
                tex.Textures.CollectionChanged += TextureItems_CollectionChanged;
            }

            // The preview is rebuilt from the loaded config's stored image path.
            ReloadProductImage();
        }

        private void ReloadProductImage()
        {
            var path = CurrentWooConfig.Product.ImageLink;

            // When the path is empty or the file is gone, ProductImage is left as it was.
            if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
            {
                using var stream = System.IO.File.OpenRead(path);
                ProductImage = new Bitmap(stream);
            }
        }

        // ─── Helpers ──────────────────────────────────────────────────
        private void AllTextures_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // New textures get the same three handlers that InitializeDefaults attaches.
            if (e.NewItems != null)
            {
                foreach (AssignedTexture newTexture in e.NewItems)
                {
                    // features
                    newTexture.Features.Changed += TextureCollectionChanged;

                    // name / id
                    newTexture.Changed += TextureCollectionChanged;

                    // add / remove textures to the item
                    newTexture.Textures.CollectionChanged += TextureItems_CollectionChanged;
                }
            }

            // Removed textures are unhooked; a Clear raises Reset with neither list set, so only
            // the sync below runs then.
            if (e.OldItems != null)
            {
                foreach (AssignedTexture oldTexture in e.OldItems)
                {
                    oldTexture.Features.Changed -= TextureCollectionChanged;
                    oldTexture.Changed -= TextureCollectionChanged;
                    oldTexture.Textures.CollectionChanged -= TextureItems_CollectionChanged;
                }
            }

            // Every collection change ends in a full sync of attributes against the remaining
            // textures.
            SyncTexturesToAttributes(AllTextures);
        }

        private void TextureItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            => SyncTexturesToAttributes(AllTextures);

        private void TextureCollectionChanged()
        {
            SyncTexturesToAttributes(AllTextures);
        }

        /// <summary>
        /// Rebuilds the attribute list from scratch: one image attribute per texture except
        /// "Global", with one term per texture item. For example, Global, Wood with 3 items and
        /// Metal with 2 give 2 attributes holding 3 and 2 terms.
        /// </summary>
        public void LoadFromTextures(ObservableCollection<AssignedTexture> textures)
        {
            //clear Attributes
            _appState.IsBusy = true;
            // Existing attributes, and any data set on them, are discarded.
            CurrentWooConfig.Product.Attributes.Clear();

            foreach (var tex in textures)
            {
                // The texture named "Global" never becomes a product attribute.
                if (tex.Name == "Global") continue;
                
                // Each attribute records its texture's id so SyncTexturesToAttributes can find it
                // again.
                var attr = new WooProductAttribute
                {
                    SourceTextureId = tex.Id,
                    Name = tex.Features.NiceName,
                    Type = "image",
                    AsArchive = true,
                    IsVisible = true,
                    UsedForVariations = true
                };

                foreach (var texItem in tex.Textures)
                {
                    // Each term records its item's id; its image id starts at 0.
                    attr.Terms.Add(new WooTerms
                    {
                        SourceItemId = texItem.Id,
                        Name = texItem.JustImageName,
                        ImageLink = texItem.Path,
                        ImageId = 0
                    });
                }

                CurrentWooConfig.Product.Attributes.Add(attr);
            }
            _appState.CurrentWooConfig = CurrentWooConfig;
            _appState.IsBusy = false;
        }

        /// <summary>
        /// Updates the attribute list in place instead of rebuilding it, so attributes and terms
        /// that still match keep their objects and any data set on them.
        /// </summary>
        public void SyncTexturesToAttributes(ObservableCollection<AssignedTexture> textures)
        {
            //delete all attributes if Texture is not exits
            foreach (var attr in CurrentWooConfig.Product.Attributes.Where(attr => textures.All(t => t.Id != attr.SourceTextureId)).ToList())
            {
                // Attributes whose source texture no longer exists are removed first.
                CurrentWooConfig.Product.Attributes.Remove(attr);
            }

            foreach (var tex in textures)
            {
                //declaration for textures that not Global
                var attr = CurrentWooConfig.Product.Attributes.FirstOrDefault(a => a.SourceTextureId == tex.Id);
                // "Global" is skipped here just as in LoadFromTextures.
                if (tex.Name == "Global") continue;

                // A texture with no attribute yet gets one; an existing attribute only has its
                // name refreshed from the texture's features.
                if (attr == null)
                {
                    attr = new WooProductAttribute
                    {
                        SourceTextureId = tex.Id,
                        Name = tex.Features.NiceName,
                        Type = "image",
                        AsArchive = true,
                        IsVisible = true,
                        UsedForVariations = true
                    };

                    CurrentWooConfig.Product.Attributes.Add(attr);
                }
                else
                {
                    attr.Name = tex.Features.NiceName;
                }

                // Item ids are gathered in a set so the stale-term check below is a quick lookup.
                var texIds = tex.Textures
                    .Select(t => t.Id)
                                .ToHashSet();


                // Terms are reconciled by item id: with terms for ids {1,2,3} and items {2,3,4},
                // term 1 is removed, 4 is added, and 2 and 3 keep their objects and names.
                if (texIds.Count > 0)
                {
                    //delete old Terms
                    foreach (var term in attr.Terms.Where(term => !texIds.Contains(term.SourceItemId)).ToList())
                    {
                        attr.Terms.Remove(term);
                    }
                    //add if not exits
                    foreach (var item in tex.Textures)
                    {
                        // Only missing items get a new term; the names of existing terms are not
                        // updated.
                        bool exists = attr.Terms
                            .Any(term => term.SourceItemId == item.Id);

                        if (!exists)
                        {
                            attr.Terms.Add(new WooTerms
                            {
                                SourceItemId = item.Id,
                                Name = item.JustImageName,
                                ImageLink = item.Path,
                                ImageId = 0
                            });
                        }
                    }
                }
            }
            // Writing back keeps AppState pointing at the config after every sync.
            _appState.CurrentWooConfig = CurrentWooConfig;
        }
    }
}
