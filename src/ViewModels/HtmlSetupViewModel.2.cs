using Avalonia.Collections;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa;
using AldeZa.Models;
using Material.Icons;
using Material.Icons.Avalonia;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

namespace AldeZa.ViewModels
{
    public partial class HTMLSetupViewModel : ObservableObject
    {
        [ObservableProperty]
        private HtmlConfig htmlConfigInput;

        public ObservableCollection<string> HtmlFlyOutFrom { get; }

        public HTMLSetupViewModel()
        {
            HtmlConfigInput = new HtmlConfig();
            HtmlFlyOutFrom = new ObservableCollection<string> { "Tab", "Left", "Right" };
        }




        [ObservableProperty] private bool isFormExpanded = false;
        [ObservableProperty] private bool isLoaderExpanded = false;
        [ObservableProperty] private bool isFlyoutExpanded = false;
        [ObservableProperty] private bool isTooltipExpanded = false;
        [ObservableProperty] private bool isResponsiveSizesExpanded = false;
        [ObservableProperty] private bool copyBtnSetup = false;

[RelayCommand]
private async void ConvertToWebp()
{
    try
    {
        // WebpOptions is read off HtmlConfig, so the null check guards against a config without
        // WebP options.
        if (htmlConfigInput?.WebpOptions == null)
            return;

        // The checks run in order: WebP enabled first, then a source path; each failure shows its
        // own message and stops.
        if (!htmlConfigInput.WebpOptions.CreateWebP)
        {
            await ShowMessageBox("WebP Creation Disabled", 
                               "Enable Create WebP Images in the options first.");
            return;
        }

        if (!htmlConfigInput.WebpOptions.HasSourcePath)
        {
            await ShowMessageBox("No Source Path", 
                               "Configure the source path first.");
            return;
        }

        // Dans MVP, juste montrer le message - pas de conversion
        await ShowMessageBox("Conversion not available",
                           "WebP conversion is disabled in MVP version.\nUse the batch file manually.");
    }
    catch (Exception ex)
    {
        // Async void cannot report errors to its caller, so any exception is turned into a message
        // box here.
        await ShowMessageBox("Error", $"Unexpected error: {ex.Message}");
    }
}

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

        // The OK button is found by position, so it must stay the second child of the StackPanel.
        if (dialog.Content is StackPanel sp && sp.Children[1] is Button btn)
            btn.Click += (s, e) => dialog.Close();

        // With no main window the dialog opens modeless and is not awaited.
        if (App.MainWindow != null)
            await dialog.ShowDialog(App.MainWindow);
        else
            dialog.Show();
    }
    catch { }
}
}
}
