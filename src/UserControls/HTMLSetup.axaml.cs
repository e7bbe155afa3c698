using System.CodeDom.Compiler;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using AldeZa.Helpers;
using AldeZa.Models;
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
        // Every element with a help tooltip asks the user setting before the tooltip opens.
        foreach (var control in this.GetLogicalDescendants().OfType<Control>().Where(c => ToolTip.GetTip(c) != null))
            control.AddHandler(ToolTip.ToolTipOpeningEvent, OnToolTipOpening);
    }

    /// <summary>
    /// The setting is read on each opening, so toggling it applies immediately.
    /// </summary>
    private void OnToolTipOpening(object sender, Avalonia.Interactivity.CancelRoutedEventArgs e)
    {
        // Respect the user setting for help tooltips.
        if (!SettingsManager.Instance.Current.UserSettings.AreTooltipsEnabled) { e.Cancel = true; return; }
    }

    // Toggle visibility of the Tabs dimension controls based on the menu position: Top and
    // Bottom lay the menu out as tabs
    private void MenuPosComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Safety checks
        if (sender is not ComboBox comboBox)
            return;

        // The lookup is by x:Name, so renaming the "FlyoutTabSizes" panel in the XAML makes
        // this handler silently do nothing.
        var flyoutTabPanel = this.FindControl<DockPanel>("FlyoutTabSizes");
        if (flyoutTabPanel is null)
            return;

        // Get selected item text
        string? selected = comboBox.SelectedItem?.ToString();

        // Check if a tabs position is selected
        bool isTabSelected = selected is "Top" or "Bottom";

        // Show or hide the control
        flyoutTabPanel.IsVisible = isTabSelected;
    }

    public async void OnConvertToWebpClick(object? sender, RoutedEventArgs e)
    {
        // Show the message
        var dialog = new Window
        {
            Title = "Conversion Not Available",
            Content = new TextBlock { 
                Text = "WebP conversion is currently disabled in the simplified MVP version.",
                Margin = new Avalonia.Thickness(20)
            },
            SizeToContent = SizeToContent.WidthAndHeight,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };

        // The dialog is only shown when the view is hosted in a Window; otherwise the click
        // does nothing.
        if (this.VisualRoot as Window is { } parentWindow)
        {
            await dialog.ShowDialog(parentWindow);
        }
    }
}
