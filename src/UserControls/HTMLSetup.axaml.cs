using System.CodeDom.Compiler;
using Avalonia.Controls;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Pages;
using FluentFTP;


namespace AldeZa.UserControls;

public partial class HTMLSetup : UserControl
{
   
    public HTMLSetup()
    {
        // Load XAML first so the wheel patch finds its NumericUpDown controls.
        InitializeComponent();
        // Patch all NumericUpDown controls in this control to support mouse-wheel.
        NumericUpDownPatcher.PatchNumericUpDownWheel(this);
    }

    /// <summary>
    /// The setting is read on each opening, so toggling it applies immediately.
    /// </summary>
    private void OnToolTipOpening(object sender, Avalonia.Interactivity.CancelRoutedEventArgs e)
    {
        // Respect the user setting for help tooltips.
        if (!SettingsManager.Instance.Current.UserSettings.AreTooltipsEnabled) { e.Cancel = true; return; }
    }
}
