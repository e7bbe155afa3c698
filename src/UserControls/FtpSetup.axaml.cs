using Avalonia.Controls;

namespace AldeZa.UserControls;

public partial class FtpSetup : UserControl
{
    public FtpSetup()
    {
        // The layout comes entirely from the XAML and needs no other setup.
        InitializeComponent();
    }
}
