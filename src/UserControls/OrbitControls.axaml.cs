/*
 * Code-behind for a user control that hands itself to a numeric up-down wheel patcher and cancels
 * tooltip opening whenever user settings turn tooltips off.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using AldeZa.Helpers;

namespace AldeZa.UserControls;

public partial class OrbitControls : UserControl
{
    public OrbitControls()
    {
        InitializeComponent();
        // Runs after InitializeComponent so the children built from markup already exist when the
        // patcher receives this control.
        AldeZa.Helpers.NumericUpDownPatcher.PatchNumericUpDownWheel(this);

    }

    private void OnToolTipOpening(object? sender, CancelRoutedEventArgs e)
    {
        if (!AldeZa.Helpers.SettingsManager.Instance.Current.UserSettings.AreTooltipsEnabled)
        {
            e.Cancel = true;
            return;
        }
    }
}
