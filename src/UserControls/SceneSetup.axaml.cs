/*
 * Scene setup control that loads its markup, applies the wheel patch for numeric up-down fields,
 * and suppresses tooltips whenever user settings disable them.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using AldeZa.Helpers;

namespace AldeZa.UserControls 
{
    public partial class SceneSetup : UserControl
    {
        public SceneSetup()
        {
            InitializeComponent();
            // Called after InitializeComponent so the markup-defined children already exist.
            NumericUpDownPatcher.PatchNumericUpDownWheel(this);
        }

        private void OnToolTipOpening(object sender, CancelRoutedEventArgs e)
        {
            // The setting is read on every opening, so a changed setting applies to the next
            // tooltip.
            if (!SettingsManager.Instance.Current.UserSettings.AreTooltipsEnabled)
            {
                e.Cancel = true;
                return;
            }
        }
    }
}
