/*
 * Avalonia user control that loads its layout, adjusts mouse-wheel handling of its numeric
 * spinners, and suppresses tooltips while the user's settings turn them off.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Styling;
using AldeZa.Helpers;
using System.Net.Http;
using static AldeZa.Helpers.SettingsManager;

namespace AldeZa.UserControls;
public partial class ProjectSetup : UserControl
{
    public ProjectSetup()
    {
        InitializeComponent();
        NumericUpDownPatcher.PatchNumericUpDownWheel(this);
      
    }

    private void OnToolTipOpening(object? sender, CancelRoutedEventArgs e)
    {
        if (!SettingsManager.Instance.Current.UserSettings.AreTooltipsEnabled)
        {
            // The setting is read on every opening attempt, so changing it takes effect
            // immediately without reloading the control.
            e.Cancel = true;
            return;
        }
    }


}
