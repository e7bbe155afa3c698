using Avalonia.Controls;

namespace AldeZa.UserControls;

public partial class BulkExport : UserControl
{
    /// <summary>
    /// The layout comes entirely from the XAML and needs no other setup.
    /// </summary>
    public BulkExport()
    {
        InitializeComponent();
    }
}
