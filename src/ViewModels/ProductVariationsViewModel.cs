/*
 * View model for a dialog that edits the variations of the product held in the shared app state,
 * in one of two modes. In "Single" mode a clone of one variation is edited, and saving swaps the
 * clone into the product's variation list. In "Bulk" mode a fresh template is edited, and saving
 * copies a fixed set of its fields onto every variation. The opener assigns HostWindow so the save
 * and close commands can shut the dialog. The file picker and clear commands only change the
 * download path of the variation being edited.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace AldeZa.ViewModels
{
    public partial class ProductVariationsViewModel : ViewModelBase
    {
        /// <summary>
        /// Source of the product whose Variations list Save reads and writes.
        /// </summary>
        private readonly AppState _appState;
        /// <summary>
        /// The variation as found in the list in Single mode. Save looks up its position to replace
        /// it. It stays null in Bulk mode.
        /// </summary>
        private readonly WooProductVariation? _edited;
        private Window? _hostWindow;
        public string Title { get; }
        public static bool AreTooltipsEnabled => SettingsManager.CurrentSettings.UserSettings.AreTooltipsEnabled;
        [ObservableProperty]
        private WooProductVariation? currentVariation;

        /// <summary>
        /// Only "Single" and "Bulk" lead to any action. Any other value leaves CurrentVariation
        /// null, so Save returns at once.
        /// </summary>
        public string EditMode { get; set; } = string.Empty;

        /// <summary>
        /// The constructor sets this true only in Single mode, since a shared SKU for all
        /// variations is not offered.
        /// </summary>
        [ObservableProperty]
        private bool isSkuEnabled = true;

        /// <summary>
        /// Has to be assigned by the code that opens the window. While it is null, Save and Close
        /// leave the window open.
        /// </summary>
        public Window? HostWindow
        {
            get => _hostWindow;
            set
            {
                if (ReferenceEquals(_hostWindow, value)) return;
                _hostWindow = value;
            }
        }

        public ProductVariationsViewModel(AppState appState, string mode, WooProductVariation? variation = null)
        {
            _appState = appState;
            EditMode = mode;
            // Single mode with a null variation leaves CurrentVariation null, so Save returns
            // without acting. Otherwise a copy is edited, so the variation changes only on Save.
            if (mode == "Single" && variation != null)
            {
                _edited = variation;
                CurrentVariation = DeepCopyHelper.Clone(variation);
            }else if (mode == "Bulk")
            {
                // The template takes its stock status from the first variation, or 0 if the list
                // is null or empty. Its prices start at 0.00, which passes the price check in
                // Save.
                CurrentVariation = new WooProductVariation { StockStatus = _appState.CurrentWooConfig.Product.Variations?.FirstOrDefault()?.StockStatus ?? 0, IsEnabled = true, RegularPrice = 0.00, SalePrice = 0.00, Description = string.Empty };
            }

            Title = mode == "Single" ? "Edit Variation - " + CurrentVariation?.Name : " Edit All Variations";
            IsSkuEnabled = mode == "Single";
        }
        /// <summary>
        /// EditMode stays empty and CurrentVariation stays null here, so the title ends after the
        /// dash and Save does nothing.
        /// </summary>
        public ProductVariationsViewModel(AppState appState)
        {
            _appState = appState;

            Title = "Edit Variation - " + CurrentVariation?.Name;
        }

        [RelayCommand]
        private async Task CloseVarWindow()
        {
            HostWindow?.Close();
        }

        [RelayCommand]
        private async Task LoadDownloadFile()
        {
            var topLevel = App.TopLevel;
            if (topLevel == null || topLevel.StorageProvider == null) return;

            var storageProvider = topLevel.StorageProvider;
            var options = new FilePickerOpenOptions
            {
                Title = "Load file",
                AllowMultiple = false,
                FileTypeFilter = new[] { new FilePickerFileType("All Files") { Patterns = new[] { "*.*" } }, FilePickerFileTypes.All }
            };

            var result = await storageProvider.OpenFilePickerAsync(options);
            if (result == null || result.Count == 0) return;

            // Items without a local path give null or empty and are ignored.
            string selected = result[0].TryGetLocalPath();
            if (string.IsNullOrEmpty(selected)) return;

            try
            {
                // Only the path is stored, and only if the file exists when it is picked. The file
                // is not read here.
                if (System.IO.File.Exists(selected))
                {
                    CurrentVariation.DownloadFilePath = selected;
                }
            }
            catch (Exception ex)
            {
                await DialogHelper.ShowMessage($"Cannot read file from disk. Original error: {ex.Message}", "Error Loading Env Map");
            }
        }

        [RelayCommand]
        private async Task ClearDownloadFile()
        {
            if (CurrentVariation != null)
                CurrentVariation.DownloadFilePath = string.Empty;
        }

        [RelayCommand]
        private void SaveVariation()
        {
            if (CurrentVariation == null)
                return;

            // For example, regular 10.00 with sale 12.00 shows the message and keeps the window
            // open, while equal prices pass. The message is not awaited.
            if (CurrentVariation.RegularPrice < CurrentVariation.SalePrice)
            {
                _ = DialogHelper.ShowMessage("Sale price must be smaller than regular price.", "Invalid Price");
                return;
            }

            if (EditMode == "Single")
            {
                var variations = _appState.CurrentWooConfig.Product.Variations;
                // If the original is no longer found, index is -1 and nothing is replaced, but the
                // window still closes and the edits are lost.
                int index = variations.IndexOf(_edited!);

                if (index >= 0)
                {
                    // The edited copy takes the variation's place. Until then the variation is
                    // untouched, so closing without saving drops the edits.
                    variations[index] = CurrentVariation;
                }

                HostWindow?.Close();
            }
            else if (EditMode == "Bulk")
            {
                // A null list is treated as empty. Fields not copied below, such as the name and
                // SKU, keep each variation's own value, while prices and the download path
                // overwrite every variation.
                foreach (var variation in _appState.CurrentWooConfig.Product.Variations ?? [])
                {
                    variation.StockStatus = CurrentVariation.StockStatus;
                    variation.IsEnabled = CurrentVariation.IsEnabled;
                    variation.IsDownloadable = CurrentVariation.IsDownloadable;
                    variation.IsVirtual = CurrentVariation.IsVirtual;
                    variation.RegularPrice = CurrentVariation.RegularPrice;
                    variation.SalePrice = CurrentVariation.SalePrice;
                    variation.SaleStart = CurrentVariation.SaleStart;
                    variation.SaleEnd = CurrentVariation.SaleEnd;
                    variation.ShippingClass = CurrentVariation.ShippingClass;
                    variation.Weight = CurrentVariation.Weight;
                    variation.Length = CurrentVariation.Length;
                    variation.Width = CurrentVariation.Width;
                    variation.Height = CurrentVariation.Height;
                    variation.Description = CurrentVariation.Description;
                    variation.DownloadFilePath = CurrentVariation.DownloadFilePath;
                }
                HostWindow?.Close();
            }
        }

    }
}
