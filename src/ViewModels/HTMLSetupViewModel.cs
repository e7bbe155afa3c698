/*
 * Backs the HTML setup screen: it holds one HtmlConfig that the UI edits, applies built-in or
 * user-saved colour presets to it, loads and removes the logo and favicon images, and records
 * edits into an undo/redo history. Edits reach history through a pair of handlers:
 * PropertyChanging captures the old value, and PropertyChanged restarts a debounce timer that
 * later pushes one PropertyChange. Undo and redo write values back by resolving a dotted property
 * path with reflection, with _suppressHistory raised so those writes are not recorded again. After
 * most edits the config is reassigned to AppState, and a project load swaps in AppState's config
 * and re-attaches every handler.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace AldeZa.ViewModels
{
	public partial class HTMLSetupViewModel : ViewModelBase, IUndoable
	{
		[ObservableProperty]
		private HtmlConfig currentHtml = new HtmlConfig();
		partial void OnCurrentHtmlChanged(HtmlConfig value)
		{
			// The flag is raised around these assignments so any change notifications they raise
			// are ignored by the history handlers.
			_suppressHistory = true;
			if (value != null && CurrentHtml != null)
			{
				// Save current selection
				value.SelectedColorTheme = CurrentHtml.SelectedColorTheme;
				value.SelectedMenuPos = CurrentHtml.SelectedMenuPos;
				value.SelectedAnimEasing = CurrentHtml.SelectedAnimEasing;
				value.SelectedFlyOutFrom = CurrentHtml.SelectedFlyOutFrom;
				value.SelectedSavedPreset = CurrentHtml.SelectedSavedPreset;
			}
			_suppressHistory = false;
		}
		/// <summary>
		/// Shared application state; the config is written back to its CurrentHtml after most
		/// edits, and its ProjectLoaded event drives SyncFromAppState.
		/// </summary>
		private readonly AldeZa.Services.AppState _appState;
		public AldeZa.Services.AppState AppState => _appState;
		private readonly AldeZa.Services.IHtmlCreator _htmlCreator;
		private readonly AldeZa.Services.IProjectCreator _projectCreator;
		/// <summary>
		/// In each selector list below, index 0 is a placeholder entry rather than a real choice;
		/// the constructor indexes these lists by the stored user settings.
		/// </summary>
		public ObservableCollection<string> HtmlMenuPos { get; } = new() { "Select Menu Position", "Left", "Right", "Top", "Bottom" };
		public ObservableCollection<string> ThemePicker { get; } = new() { "Select Color Sheme", "Turquoise/Dark Blue", "Orange/Black", "OliveGreen/Dark", "Cyan", "Blue", "White/Gray" };
		/// <summary>
		/// SavedPresets is the list shown in the UI and SavedPresetConfigs holds the preset data by
		/// name; SavePreset and DeletePreset keep the two in step, apart from the placeholder,
		/// which is only in the list.
		/// </summary>
		public ObservableCollection<string> SavedPresets { get; set; } = new() { "Select Saved Preset" };
		public Dictionary<string, ThemePreset> SavedPresetConfigs { get; set; } = new();
		public ObservableCollection<string> AnimEasing { get; } = new() { "Select Easing", "easeInSine", "easeOutSine", "easeInOutSine", "easeInQuad", "easeOutQuad", "easeInOutQuad", "easeInCubic", "easeOutCubic", "easeInOutCubic", "easeInQuart", "easeOutQuart", "easeInOutQuart", "easeInQuint", "easeOutQuint", "easeInOutQuint", "easeInExpo", "easeOutExpo", "easeInOutExpo", "easeInCirc", "easeOutCirc", "easeInOutCirc", "easeInBack", "easeOutBack", "easeInOutBack", "ease", "easeIn", "easeOut", "easeInOut", "linear" };
		public ObservableCollection<string> HtmlFlyOutFrom { get; } = new() { "Select Flyout Start Position", "Left", "Right", "Top", "Bottom", "Top-Left", "Top-Right", "Bottom-Left", "Bottom-Right" };
		[ObservableProperty]
		private bool copyBtnSetup;
		[ObservableProperty]
		private Bitmap projLogoImage;
		[ObservableProperty]
		private Bitmap projFaviconImage;
		/// <summary>
		/// Raised only after a successful UploadHtmlSetup, so a listener can reload the page.
		/// </summary>
		public event Action? RequestReload;
		[ObservableProperty]
		private bool isMainExpanded = true;
		[ObservableProperty]
		private bool isBrandingExpanded = true;
		[ObservableProperty]
		private bool isMainColorsExpanded;
		[ObservableProperty]
		private bool isButtonsExpanded;
		[ObservableProperty]
		private bool isFormExpanded;
		[ObservableProperty]
		private bool isMainMenuExpanded;
		[ObservableProperty]
		private bool isLoaderExpanded;
		[ObservableProperty]
		private bool isFlyoutExpanded;
		[ObservableProperty]
		private bool isTooltipExpanded;
		[ObservableProperty]
		private bool isResponsiveSizesExpanded;

		/// <summary>
		/// Undo/redo store of PropertyChange entries; the commands below read CanUndo/CanRedo from
		/// it and are re-notified whenever an entry is added or applied.
		/// </summary>
		private readonly UndoRedoClass<PropertyChange> _history = new UndoRedoClass<PropertyChange>();
		/// <summary>
		/// The fields from here to _pendingProperty are shared by Current_PropertyChanging and
		/// AddToHistoryWhenChanged and describe the one edit burst in progress.
		/// </summary>
		private DispatcherTimer? _debounceTimer;
		private bool _isDragging = false;
		private object? _pendingOldValue;
		private string? _pendingProperty;
		public IRelayCommand UndoCommand { get; }
		public IRelayCommand RedoCommand { get; }
		/// <summary>
		/// True while code, not the user, is writing to the config (undo/redo, config swap), so
		/// both history handlers return early.
		/// </summary>
		private bool _suppressHistory;
		/// <summary>
		/// Name of the last preset applied by ApplyPreset; both selector cases in
		/// CurrentHtml_PropertyChanged compare against it, so re-selecting that name does nothing.
		/// </summary>
		private string? _oldColorTheme;
		public HTMLSetupViewModel(AldeZa.Services.AppState appState, AldeZa.Services.IHtmlCreator htmlCreator, AldeZa.Services.IProjectCreator projectCreator)
		{
			_appState = appState;
			_htmlCreator = htmlCreator;
			_projectCreator = projectCreator;

			// Ensures once user has created HTML config, then opens another project, it drops changes from other project
			_appState.CurrentHtml = CurrentHtml;
			_appState.ProjectLoaded += SyncFromAppState;

			// The stored settings are indices into the lists above; for example a stored theme
			// index of 1 selects "Turquoise/Dark Blue".
			CurrentHtml.SelectedMenuPos = HtmlMenuPos[SettingsManager.CurrentSettings.UserSettings.HtmlMenuPosSetting];
			CurrentHtml.SelectedColorTheme = ThemePicker[SettingsManager.CurrentSettings.UserSettings.ThemePickerSetting];
			// A name not in the built-in table, such as the index 0 placeholder, falls back to the
			// TurquoiseDarkBlue preset.
			if (ThemePreset.Presets.TryGetValue(CurrentHtml.SelectedColorTheme, out var preset))
			{
				ApplyPreset(CurrentHtml, preset);
			}
			else
			{
				// Fallback
				ApplyPreset(CurrentHtml, ThemePreset.TurquoiseDarkBlue);
			}

			SavedPresetConfigs = PresetStorageService.Load();
			// Only names not already listed are added, so the placeholder stays first and no name
			// is listed twice.
			foreach (var key in SavedPresetConfigs.Keys)
			{
				if (!SavedPresets.Contains(key))
					SavedPresets.Add(key);
			}

			// CanExecute reads the history, which is why every push and every undo or redo calls
			// NotifyCanExecuteChanged on both commands.
			UndoCommand = new RelayCommand(() => _history.Undo(), () => _history.CanUndo());
			RedoCommand = new RelayCommand(() => _history.Redo(), () => _history.CanRedo());
			_history.UndoHappened += OnUndo;
			_history.RedoHappened += OnRedo;

			// Changing must be attached together with Changed: the first supplies the old value
			// that the second needs to build an undo entry.
			CurrentHtml.PropertyChanging += Current_PropertyChanging;
			CurrentHtml.PropertyChanged += CurrentHtml_PropertyChanged;
			CurrentHtml.HtmlSetup.ProjLogo.PropertyChanged += ProjLogo_PropertyChanged;
		}
		/// <summary>
		/// Runs on AppState.ProjectLoaded; it adopts AppState's config, or creates one and hands it
		/// back to AppState when AppState has none.
		/// </summary>
		private void SyncFromAppState()
		{
			if (_appState.CurrentHtml != null)
			{
				CurrentHtml = _appState.CurrentHtml;
			}
			else
			{
				CurrentHtml = new HtmlConfig();
				_appState.CurrentHtml = CurrentHtml;
			}

			// Removing each handler before adding it keeps a handler from being attached twice
			// when the same config object comes back.
			CurrentHtml.PropertyChanging -= Current_PropertyChanging;
			CurrentHtml.PropertyChanging += Current_PropertyChanging;
			CurrentHtml.PropertyChanged -= CurrentHtml_PropertyChanged;
			CurrentHtml.PropertyChanged += CurrentHtml_PropertyChanged;

			CurrentHtml.HtmlSetup.ProjLogo.PropertyChanged -= ProjLogo_PropertyChanged;
			CurrentHtml.HtmlSetup.ProjLogo.PropertyChanged += ProjLogo_PropertyChanged;

			// The previews are rebuilt from the stored paths, since the bitmaps are not part of
			// the config.
			RefreshImages();
		}
		/// <summary>
		/// Walks a dotted path from root and returns the object that owns the last segment with
		/// that segment's PropertyInfo; for example "Forms.FormBckgColor" gives the Forms object
		/// and its FormBckgColor property.
		/// </summary>
		private static (object? Target, PropertyInfo? Property) ResolvePropertyPath(object root, string propertyPath)
		{
			var parts = propertyPath.Split('.');
			object? target = root;
			PropertyInfo? prop = null;

			foreach (var part in parts)
			{
				// A null intermediate value or an unknown segment name yields (null, null), which
				// every caller treats as nothing to do.
				if (target == null) return (null, null);
				prop = target.GetType().GetProperty(part);
				if (prop == null) return (null, null);

				// Don't get value unless its a child object and not last part itself. 
				if (part != parts.Last())
					target = prop.GetValue(target);
			}

			return (target, prop);
		}
		/// <summary>
		/// Debounces history recording. Each change restarts a 400 ms timer, so a burst of changes
		/// of one property such as a slider drag becomes one undo entry. That entry runs from the old value
		/// captured at the start of the burst to the last new value.
		/// </summary>
		private async void AddToHistoryWhenChanged(object sender, PropertyChangedEventArgs e)
		{
			// Called at the end of CurrentHtml_PropertyChanged after the selector cases, so the
			// early returns there also skip history.
			if (_suppressHistory)
				return;

			var config = sender as HtmlConfig;
			if (config == null || string.IsNullOrEmpty(e.PropertyName))
				return;

			var (target, prop) = ResolvePropertyPath(config, e.PropertyName);
			if (prop == null)
				return;

			// Read now, after the change, so it is the value the entry will redo to.
			var newValue = prop.GetValue(target);

			// A property other than the pending one had its entry recorded already, when the
			// pending one began to change.
			if (e.PropertyName != _pendingProperty)
				return;

			// If dragging, the last PropertyChanging recorded _pendingOldValue, compare:
			if (_pendingOldValue != null && Equals(_pendingOldValue, newValue))
			{
				// Same value: the burst ends, nothing to record
				_debounceTimer?.Stop();
				_isDragging = false;
				_pendingOldValue = null;
				_pendingProperty = null;
				return;
			}

			// Each change replaces the timer, so only the last one in a burst fires; for example
			// Width moving 10, 11, 12, 13 with under 400 ms between steps gives one entry from 10
			// to 13, and a burst that ends back at 10 is dropped by the check above.
			_debounceTimer?.Stop();
			_debounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
			_debounceTimer.Tick += (_, __) =>
			{
				// newValue is captured by this closure, so the entry holds the value from the
				// change that created this timer.
				PushPropertyChange(e.PropertyName, _pendingOldValue, newValue);
				_isDragging = false;
				_pendingOldValue = null;
				_pendingProperty = null;
				_debounceTimer.Stop();
			};
			_debounceTimer.Start();
		}
		/// <summary>
		/// Captures the old value only once per burst. _isDragging stays true until the debounce
		/// tick clears it, so later changes of the same property in the burst keep the first old
		/// value; a change of another property records the pending entry first.
		/// </summary>
		private void Current_PropertyChanging(object? sender, PropertyChangingEventArgs e)
		{
			// Only store old value at the START of drag, and only once
			if (_suppressHistory)
				return;

			// Later notifications from the same burst must not overwrite the old value captured at
			// its start.
			if (_isDragging && e.PropertyName == _pendingProperty)
				return; // already in a drag, skip

			if (sender is HtmlConfig config)
			{
				// PropertyChanging fires before the setter stores the value, so the value read
				// from this path is still the old one.
				var (target, prop) = ResolvePropertyPath(config, e.PropertyName);
				if (prop == null)
					return;

				// A different property starts changing while a burst is pending: its timer is
				// stopped and its entry pushed at once with the pending property's current value,
				// so the earlier edit is not lost.
				if (_isDragging)
				{
					_debounceTimer?.Stop();
					var (pendingTarget, pendingProp) = ResolvePropertyPath(config, _pendingProperty!);
					PushPropertyChange(_pendingProperty!, _pendingOldValue, pendingProp?.GetValue(pendingTarget));
				}

				_pendingOldValue = prop.GetValue(target);
				_pendingProperty = e.PropertyName;
				_isDragging = true;
			}
		}
		/// <summary>
		/// Adds one entry and refreshes both commands; nothing is recorded when either value is
		/// null, so a change to or from null never enters the history.
		/// </summary>
		private void PushPropertyChange(string propertyName, object? oldValue, object? newValue)
		{
			if (string.IsNullOrEmpty(propertyName) || oldValue == null || newValue == null)
				return;

			var change = new PropertyChange(propertyName, oldValue, newValue);
			_history.AddItem(change);
			UndoCommand.NotifyCanExecuteChanged(); RedoCommand.NotifyCanExecuteChanged();
		}
		private void OnUndo(object? sender, UndoRedoEventArgs e)
		{
			if (e.CurrentItem is PropertyChange change)
				ApplyPropertyChange(change, isUndo: true);
		}
		private void OnRedo(object? sender, UndoRedoEventArgs e)
		{
			if (e.CurrentItem is PropertyChange change)
				ApplyPropertyChange(change, isUndo: false);
		}
		/// <summary>
		/// Writes the stored old value on undo or new value on redo back through the same path the
		/// entry was recorded with.
		/// </summary>
		private void ApplyPropertyChange(PropertyChange change, bool isUndo)
		{
			try
			{
				// Without this flag the SetValue below would raise the change events and push the
				// restored value as a new edit.
				_suppressHistory = true;

				var (target, prop) = ResolvePropertyPath(CurrentHtml, change.PropertyName);
				if (prop == null)
					return;

				var value = isUndo ? change.OldValue : change.NewValue;
				prop.SetValue(target, value);

				// The applied change is handed to the opposite side of the history, so an undone
				// change can be redone and a redone one undone again.
				if (isUndo)
					_history.AddRedoItem(change);
				else
					_history.AddUndoItem(change);
			}
			finally
			{
				_suppressHistory = false;
				UndoCommand.NotifyCanExecuteChanged(); RedoCommand.NotifyCanExecuteChanged();
			}
		}
		/// <summary>
		/// Keeps the logo's height in proportion when only its width is edited, using the image
		/// file's own pixel size.
		/// </summary>
		void ProjLogo_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ImageModel.Width))
			{
				var logo = CurrentHtml.HtmlSetup.ProjLogo;

				string? path = logo.Path;
				if (!string.IsNullOrEmpty(path) && File.Exists(path))
				{
					using var img = new Bitmap(path);
					// For example a 400x100 px file gives an aspect of 0.25, so setting Width to
					// 200 sets Height to 50; setting Height here raises PropertyChanged again, but
					// only a Width change reaches this branch.
					double aspect = (double)img.PixelSize.Height / img.PixelSize.Width;
					logo.Height = (int)(logo.Width * aspect);
				}
			}
		}
		/// <summary>
		/// Handles the property names that need more than history: selector changes apply presets
		/// or push the config to AppState before the change is passed on to history.
		/// </summary>
		private void CurrentHtml_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (CurrentHtml is null)
				return;

			// Reset after a PropChange
			switch (e.PropertyName)
			{
				case nameof(HtmlConfig.SelectedColorTheme):
					if (string.IsNullOrEmpty(CurrentHtml.SelectedColorTheme))
						return;

					// Nothing happens when the name equals the last applied preset.
					if (_oldColorTheme == CurrentHtml.SelectedColorTheme)
						return; // nothing changed

					if (ThemePreset.Presets.TryGetValue(CurrentHtml.SelectedColorTheme, out var pPreset))
					{
						ApplyPreset(CurrentHtml, pPreset);
					}
					// Reached even when the name is not a built-in preset, such as the
					// placeholder, so AppState is updated without applying a preset.
					_appState.CurrentHtml = CurrentHtml;
					break;

				case nameof(HtmlConfig.SelectedSavedPreset):
					if (string.IsNullOrEmpty(CurrentHtml.SelectedSavedPreset))
						return;

					// Compared against the same field as the colour theme, since ApplyPreset
					// stores the preset name there for both kinds.
					if (_oldColorTheme == CurrentHtml.SelectedSavedPreset)
						return; // nothing changed

					if (SavedPresetConfigs.TryGetValue(CurrentHtml.SelectedSavedPreset, out var sp))
					{
						ApplyPreset(CurrentHtml, sp, true);
					}
					_appState.CurrentHtml = CurrentHtml;
					break;

				// Update UI with each change:
				case nameof(HtmlConfig.SelectedMenuPos):
				case nameof(HtmlConfig.SelectedAnimEasing):
				case nameof(HtmlConfig.SelectedFlyOutFrom):
					_appState.CurrentHtml = CurrentHtml;
					break;
			}

			// Every property name, including those with no case above, ends up here.
			AddToHistoryWhenChanged(sender, e);
		}
		[RelayCommand]
		private async Task LogoImageLoad()
		{
			var storageProvider = App.TopLevel?.StorageProvider;
			if (storageProvider is null) return;

			var options = new FilePickerOpenOptions
			{
				Title = "Open Logo Image",
				SuggestedStartLocation = await storageProvider.TryGetWellKnownFolderAsync(WellKnownFolder.Pictures),
				AllowMultiple = false,
				FileTypeFilter = new[] {
					new FilePickerFileType("Select Logo Image") { Patterns = new[] { "*.bmp", "*.jpg", "*.jpeg", "*.png", "*.gif" } },
					FilePickerFileTypes.All
					}
			};

			var files = await storageProvider.OpenFilePickerAsync(options);
			if (files == null || files.Count == 0) return;

			// AllowMultiple is false, so the first file is the only one.
			var file = files[0];

			string originalLogoPath = CurrentHtml.HtmlSetup.ProjLogo.Path;
			string? filePath = file.TryGetLocalPath();

			if (string.IsNullOrEmpty(filePath)) return;
			try
			{
				// Delete existing logo first (safe from self-copy)
				if (!string.IsNullOrEmpty(originalLogoPath) && File.Exists(originalLogoPath))
				{
					// The current logo file is deleted before the new one is checked, so a failure
					// after this point leaves no logo file at the old path.
					_projectCreator.FileDelete(
						originalLogoPath,
						ProjectCreator.FoldersToCopy[5]);
				}

				if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
				{
					// Set preview image first
					using var stream = File.OpenRead(filePath);
					ProjLogoImage = new Bitmap(stream);

					// Read dimensions from image
					int w = ProjLogoImage.PixelSize.Width;
					int h = ProjLogoImage.PixelSize.Height;

					// Path is set before Width because the Width change runs
					// ProjLogo_PropertyChanged, which reads the file at Path; Height is then set
					// from the image itself.
					CurrentHtml.HtmlSetup.ProjLogo.Path = filePath;
					CurrentHtml.HtmlSetup.ProjLogo.Width = w;
					CurrentHtml.HtmlSetup.ProjLogo.Height = h;

					_appState.CurrentHtml = CurrentHtml;
				}
			}
			catch (Exception ex)
			{
				// Any failure to read or decode the chosen file ends here as a message; the config
				// keeps whatever was already assigned.
				await DialogHelper.ShowMessage($"Cannot read file from disk. Original error: {ex.Message}", "Error Loading Env Map");
			}
		}
		[RelayCommand]
		private void LogoImageRemove()
		{
			if (CurrentHtml.HtmlSetup.ProjLogo.Path != null)
			{
				_projectCreator.FileDelete(CurrentHtml.HtmlSetup.ProjLogo.Path, ProjectCreator.FoldersToCopy[5]);
				CurrentHtml.HtmlSetup.ProjLogo = new ImageModel();
				// The new ImageModel has no handlers, so the width-to-height handler is attached
				// again; the old object's subscription does not carry over.
				CurrentHtml.HtmlSetup.ProjLogo.PropertyChanged += ProjLogo_PropertyChanged;
				_appState.CurrentHtml = CurrentHtml;
				ProjLogoImage = null;
			}
		}
		[RelayCommand]
		private async Task FavIconLoad()
		{
			var storageProvider = App.TopLevel?.StorageProvider;
			if (storageProvider is null) return;

			var options = new FilePickerOpenOptions
			{
				Title = "Open Favicon",
				AllowMultiple = false,
				FileTypeFilter = new[]
				{
                    new FilePickerFileType("Select Favicon Image")
                    {
                        Patterns = new[] { "*.bmp", "*.jpg", "*.jpeg", "*.png", "*.gif", "*.ico", "*.svg" }
                    },
                    FilePickerFileTypes.All
				}
			};

			var files = await storageProvider.OpenFilePickerAsync(options);
			if (files == null || files.Count == 0) return;

			var file = files[0];

			string original = CurrentHtml.HtmlSetup.ProjFavicon.Path;
			string? filePath = file.TryGetLocalPath();
			// Path.GetExtension of a null path is null, so ext falls back to an empty string; the
			// null path itself is rejected on the next line.
			string ext = Path.GetExtension(filePath)?.TrimStart('.').ToLowerInvariant() ?? "";

			if (string.IsNullOrEmpty(filePath)) return;

			try
			{
				if (!string.IsNullOrEmpty(original) && File.Exists(original))
				{
					_projectCreator.FileDelete(original, string.Empty);
				}
				if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
				{
					// An SVG cannot be decoded as a Bitmap, so it gets a generated 200x150 preview
					// and its stored size is 0 by 0.
					if (ext == "svg")
					{
						ProjFaviconImage = PreviewImageHelper.CreatePrevImgHdrExr(ext, 200, 150);

						CurrentHtml.HtmlSetup.ProjFavicon.Path = filePath;
						CurrentHtml.HtmlSetup.ProjFavicon.Width = 0;
						CurrentHtml.HtmlSetup.ProjFavicon.Height = 0;
					}
					else
					{
						// Preview
						ProjFaviconImage = new Bitmap(filePath);

						int w = ProjFaviconImage.PixelSize.Width;
						int h = ProjFaviconImage.PixelSize.Height;

						CurrentHtml.HtmlSetup.ProjFavicon.Path = filePath;
						CurrentHtml.HtmlSetup.ProjFavicon.Width = w;
						CurrentHtml.HtmlSetup.ProjFavicon.Height = h;
					}

					_appState.CurrentHtml = CurrentHtml;
				}
			}
			catch (Exception ex)
			{
				await DialogHelper.ShowMessage($"Cannot read file from disk. Original error: {ex.Message}", "Error Loading Env Map");
			}
		}
		[RelayCommand]
		private void FavIconRemove()
		{
			if (CurrentHtml.HtmlSetup.ProjFavicon.Path != null)
			{
				_projectCreator.FileDelete(CurrentHtml.HtmlSetup.ProjFavicon.Path, string.Empty);
				// Unlike the logo, the favicon has no property handler to re-attach.
				CurrentHtml.HtmlSetup.ProjFavicon = new ImageModel();
				_appState.CurrentHtml = CurrentHtml;
				ProjFaviconImage = null;
			}
		}
		/// <summary>
		/// Saves the current config under the name typed in the preset box and selects it; a blank
		/// name does nothing.
		/// </summary>
		[RelayCommand]
		private async Task SavePreset()
		{
			if (string.IsNullOrWhiteSpace(CurrentHtml?.Presets.PresetNameTBox))
				return;

			string name = CurrentHtml.Presets.PresetNameTBox;

			// Every built-in theme name and the colour placeholder are reserved, so a saved preset
			// never shadows a built-in one.
			if (ThemePicker.Contains(name))
			{
				await DialogHelper.ShowMessage($"Preset name \"{name}\" is reserved. Please choose a different name.", "Invalid Preset Name");
				return;
			}

			if (SavedPresetConfigs.ContainsKey(name))
			{
				var result = await DialogHelper.ShowConfirmation($"Preset \"{name}\" already exists. Do you want to overwrite it?", "Overwrite Preset", ButtonEnum.YesNo);

				if (result != ButtonResult.Yes)
					return;

				// Overwrite: remove old entry so it gets replaced cleanly
				SavedPresets.Remove(name);
			}

			// Removing and re-adding an overwritten name moves it to the end of the list; for
			// example [placeholder, A, B] becomes [placeholder, B, A] when A is overwritten.
			if (!SavedPresets.Contains(name))
				SavedPresets.Add(name);

			// The snapshot is taken from the config as it is now, then the whole dictionary is
			// written to storage.
			SavedPresetConfigs[name] = PresetCloner.ToThemePreset(
				CurrentHtml, name
			);
			PresetStorageService.Save(SavedPresetConfigs);

			// Selecting the saved name and resetting the colour theme to its placeholder mirrors
			// what ApplyPreset does for a user preset.
			CurrentHtml.SelectedSavedPreset = name;

			CurrentHtml.SelectedColorTheme = "Select Color Sheme";

			CurrentHtml.Presets.PresetNameTBox = string.Empty;

			_appState.CurrentHtml = CurrentHtml;
		}
		[RelayCommand]
		private async Task DeletePreset(string value)
		{
			// The placeholder cannot be removed, and nothing changes unless the user confirms.
			if (string.IsNullOrEmpty(value) ||
				value == "Select Saved Preset")
				return;

			var result = await DialogHelper.ShowConfirmation($"Are you sure you want to remove the preset \"{value}\"?", "Remove Preset", ButtonEnum.YesNo);

			if (result != ButtonResult.Yes)
				return;

			// The name leaves both the list and the dictionary before storage is updated with the
			// remaining presets.
			SavedPresets.Remove(value);
			SavedPresetConfigs.Remove(value);
			PresetStorageService.Delete(SavedPresetConfigs, value);

			CurrentHtml.SelectedSavedPreset = "Select Saved Preset";
		}
		[RelayCommand]
		private async Task UploadHtmlSetup()
		{
			// Busy is raised before the project check, so the early return must clear it too; the
			// finally clears it on every other path.
			_appState.IsBusy = true;
			if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
			{
				_appState.IsBusy = false;
				await DialogHelper.ShowMessage("Please create project first.", "Project not created!");
				return;
			}
			try
			{
				await _htmlCreator.UpdateMainHtmlSetup();
				// The reload is requested only after the page update succeeded; a failure shows a
				// message instead.
				RequestReload?.Invoke();
			}
			catch (Exception ex)
			{
				await DialogHelper.ShowMessage($"Cannot update the page. Original error: {ex.Message}", "Error Updating Page");
			}
			finally
			{
				_appState.IsBusy = false;
			}
		}
		/// <summary>
		/// Converts the preset to an HtmlConfig and copies six of its sections onto target,
		/// replacing those section objects whole rather than editing their values.
		/// </summary>
		public void ApplyPreset(HtmlConfig target, ThemePreset preset, bool isUserPreset = false)
		{
			var converted = PresetCloner.ToHtmlConfig(preset);

			target.MainColors = converted.MainColors;
			target.Buttons = converted.Buttons;
			target.Forms = converted.Forms;
			target.Loader = converted.Loader;
			target.MyTooltips = converted.MyTooltips;
			target.FlyoutMenu = converted.FlyoutMenu;

			// A built-in preset shows its name in the colour theme selector and resets the saved
			// preset selector to its placeholder; a user preset does the reverse.
			if (!isUserPreset)
			{
				target.SelectedColorTheme = preset.Name;
				target.SelectedSavedPreset = "Select Saved Preset";
			}
			else
			{
				target.SelectedColorTheme = "Select Color Sheme";
				target.SelectedSavedPreset = preset.Name;
			}

			// Recorded after the selectors are set, so the guards in CurrentHtml_PropertyChanged
			// treat this name as already applied.
			_oldColorTheme = preset.Name;
		}
		/// <summary>
		/// Rebuilds both previews from the stored paths; a path that is empty or no longer exists
		/// on disk clears the preview.
		/// </summary>
		private void RefreshImages()
		{
			// ProjLogoImage
			var logo = CurrentHtml.HtmlSetup.ProjLogo;
			if (!string.IsNullOrEmpty(logo.Path) && File.Exists(logo.Path))
			{
				ProjLogoImage = new Bitmap(logo.Path);
			}
			else
			{
				ProjLogoImage = null;
			}

			// ProjFaviconImage
			var fav = CurrentHtml.HtmlSetup.ProjFavicon;
			if (!string.IsNullOrEmpty(fav.Path) && File.Exists(fav.Path))
			{
				// An SVG cannot be decoded into a bitmap: it gets the preview FavIconLoad shows.
				ProjFaviconImage = Path.GetExtension(fav.Path).Equals(".svg", StringComparison.OrdinalIgnoreCase) ? PreviewImageHelper.CreatePrevImgHdrExr("svg", 200, 150) : new Bitmap(fav.Path);
			}
			else
			{
				ProjFaviconImage = null;
			}
		}
		partial void OnCopyBtnSetupChanged(bool value)
		{
			// Checking the box copies five button values onto the form; unchecking copies nothing,
			// and AppState is updated in both cases.
			if (value && CurrentHtml is not null)
			{
				// Copy button setup to form
				CurrentHtml.Forms.FormBckgColor = CurrentHtml.Buttons.BtnNormalBckgColor;
				CurrentHtml.Forms.FormFontColor = CurrentHtml.Buttons.BtnNormalFontColor;
				CurrentHtml.Forms.FormColorBorder = CurrentHtml.Buttons.BtnBorderColor;
				CurrentHtml.Forms.FormBorderSize = CurrentHtml.Buttons.BtnBorderSize;
				CurrentHtml.Forms.FormBorderRadius = CurrentHtml.Buttons.BtnBorderRadius;
			}
			_appState.CurrentHtml = CurrentHtml;
		}

		[RelayCommand]
		private async void ConvertToWebp()
		{
		    try
		    {
		        // The checks run in order, so the first failing condition is the only message
		        // shown.
		        if (CurrentHtml?.WebpOptions == null)
		            return;

		        if (!CurrentHtml.WebpOptions.CreateWebP)
		        {
		            await ShowMessageBox("WebP Creation Disabled", 
		                               "Enable Create WebP Images in the options first.");
		            return;
		        }

		        if (!CurrentHtml.WebpOptions.HasSourcePath)
		        {
		            await ShowMessageBox("No Source Path", 
		                               "Configure the source path first.");
		            return;
		        }

		        // Only the message is shown; no conversion runs
		        await ShowMessageBox("Conversion not available",
		                           "WebP conversion is disabled in MVP version.\nUse the batch file manually.");
		    }
		    catch (Exception ex)
		    {
		        await ShowMessageBox("Error", $"Unexpected error: {ex.Message}");
		    }
		}

		/// <summary>
		/// Builds a small modal window in code with the message and an OK button that closes it.
		/// </summary>
		private async Task ShowMessageBox(string title, string message)
		{
		    try
		    {
		        var dialog = new Window
		        {
		            Title = title,
		            Content = new StackPanel
		            {
		                Margin = new Thickness(20),
		                Children =
		                {
		                    new TextBlock { Text = message, Margin = new Thickness(0,0,0,15) },
		                    new Button 
		                    { 
		                        Content = "OK", 
		                        HorizontalAlignment = HorizontalAlignment.Center,
		                        Width = 100
		                    }
		                }
		            },
		            SizeToContent = SizeToContent.WidthAndHeight,
		            CanResize = false,
		            WindowStartupLocation = WindowStartupLocation.CenterScreen
		        };

		        // The button is found by its position in the StackPanel, so it must stay the
		        // second child.
		        if (dialog.Content is StackPanel sp && sp.Children[1] is Button btn)
		            btn.Click += (s, e) => dialog.Close();

		        // With a main window the dialog is modal to it and awaited; otherwise it is shown
		        // without waiting, and any exception is swallowed so the caller never sees one.
		        if (App.MainWindow != null)
		            await dialog.ShowDialog(App.MainWindow);
		        else
		            dialog.Show();
		    }
		    catch { }
		}
	}
}
