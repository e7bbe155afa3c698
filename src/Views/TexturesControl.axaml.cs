using Avalonia.Controls;

namespace AldeZa.Views;

public partial class TexturesControl : Window
{
    public TexturesControl()
    {
        InitializeComponent();
    }
}
