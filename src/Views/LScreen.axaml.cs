using Avalonia.Controls;
using AldeZa.ViewModels;

namespace AldeZa.Views;

public partial class LScreen : Window
{
    public LScreen()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Wiring happens only for an LScreenViewModel. Closing is cancelled while CanClose returns
        // false.
        if (DataContext is not LScreenViewModel vm) return;
        vm.HostWindow = this;
        KeyDown += vm.ESCCloseKeyDown;
        Closing += (_, args) => args.Cancel = !vm.CanClose();
    }
}
