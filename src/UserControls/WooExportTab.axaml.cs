using Avalonia.Controls;

namespace AldeZa.UserControls;

public partial class WooExportTab : UserControl
{
    public WooExportTab()
    {
        // InitializeComponent loads the markup; the tab's named controls exist only after it has
        // run.
        InitializeComponent();
    }
}
