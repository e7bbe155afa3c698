using Avalonia.Controls;
using Avalonia.Interactivity;
using System;

namespace AldeZa.Views
{
    public partial class HTMLSetupView : UserControl
    {
        public HTMLSetupView()
        {
            InitializeComponent();
        }

        // Toggle visibility of Flyout Tabs dimension controls based on "Flyout From" selection
        private void FlyoutFromComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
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

            // Check if "Tab" is selected (case-insensitive)
            bool isTabSelected = !string.IsNullOrWhiteSpace(selected) &&
                                 selected.Contains("tab", StringComparison.OrdinalIgnoreCase);

            // Show or hide the control
            flyoutTabPanel.IsVisible = isTabSelected;
        }

        public async void OnConvertToWebpClick(object? sender, RoutedEventArgs e)
        {
            // 1. Show the message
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
}
