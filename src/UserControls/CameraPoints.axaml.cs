using Avalonia.Collections.Pooled;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Services;
using AldeZa.ViewModels;
using System.Buffers;

namespace AldeZa.UserControls;

public partial class CameraPoints : UserControl
{
    public CameraPoints()
    {

        InitializeComponent();
        // Patched after InitializeComponent, so the NumericUpDown controls it acts on are already
        // loaded.
        AldeZa.Helpers.NumericUpDownPatcher.PatchNumericUpDownWheel(this);
    }

    /// <summary>
    /// Cancelling here suppresses the tooltip before it appears, so tooltips declared on this panel
    /// stay hidden while the user setting is off; the setting is read on each opening.
    /// </summary>
    private void OnToolTipOpening(object sender, CancelRoutedEventArgs e)
    {
        if (!SettingsManager.Instance.Current.UserSettings.AreTooltipsEnabled)
        {
            e.Cancel = true;
            return;
        }
    }
}
