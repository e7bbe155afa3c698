using Avalonia.Interactivity;
using AldeZa.Helpers;

namespace AldeZa.Views;

public partial class LightsControl
{
    public LightsControl()
    {
        InitializeComponent();
        NumericUpDownPatcher.PatchNumericUpDownWheel(this);
    }

    private void OnToolTipOpening(object? sender, CancelRoutedEventArgs e)
    {
        if (!SettingsManager.Instance.Current.UserSettings.AreTooltipsEnabled)
            e.Cancel = true;
    }
}
