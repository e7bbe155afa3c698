using Avalonia.Controls;

namespace AldeZa.Views;

public partial class AboutAldeZa : Window
{
    public AboutAldeZa()
    {
        // Loads the window's markup. The window has no other code.
        InitializeComponent();
    }
}
