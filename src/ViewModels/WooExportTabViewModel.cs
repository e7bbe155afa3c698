/*
 * Opens the product export window as a modal dialog over the main window. It gives the window a
 * ProductExportViewModel from the service container and hands the window back to that view model
 * as HostWindow.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Services;
using AldeZa.Views;
using Microsoft.Extensions.DependencyInjection;

namespace AldeZa.ViewModels;

public partial class WooExportTabViewModel : ViewModelBase
{
    private readonly AppState _appState;
    private ProductExport? _productExport;

    public WooExportTabViewModel(AppState appState)
    {
        _appState = appState;
    }

    [RelayCommand]
    private async Task OpenWooExport()
    {
        var vm = App.Services.GetRequiredService<ProductExportViewModel>();
        _productExport = new ProductExport
        {
            DataContext = vm
        };

        vm.HostWindow = _productExport;

        // If no main window is available, the new window is created but never shown.
        var mainWindow = App.TopLevelWindow;
        if (mainWindow != null)
        {
            await _productExport.ShowDialog(mainWindow);
        }
    }
}
