using Avalonia.Controls;
using Avalonia.Interactivity;

namespace AldeZa.Views;

public partial class ObjectReplacemens : Window
{
    public ObjectReplacemens()
    {
        InitializeComponent();
    }

    // The view model has no close command; closing leaves its data as it is.
    private void OnCloseClick(object? sender, RoutedEventArgs e) => Close();
}
