using Avalonia.Controls;

namespace AldeZa.Views;

public partial class ProductVariations : Window
{
    public ProductVariations()
    {
        InitializeComponent();
        AldeZa.Helpers.NumericUpDownPatcher.PatchNumericUpDownWheel(this);
    }
}
