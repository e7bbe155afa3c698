using Avalonia.Controls;
using Avalonia.Interactivity;
using AldeZa.Helpers;

namespace AldeZa.UserControls;

public partial class Lights : UserControl
{
    public Lights()
    {
        InitializeComponent();
        NumericUpDownPatcher.PatchNumericUpDownWheel(this);
    }

    /// <summary>
    /// Cancelling the opening event hides tooltips while the user has them turned off.
    /// </summary>
    private void OnToolTipOpening(object? sender, CancelRoutedEventArgs e)
    {
        if (!SettingsManager.Instance.Current.UserSettings.AreTooltipsEnabled)
            e.Cancel = true;
    }
}
