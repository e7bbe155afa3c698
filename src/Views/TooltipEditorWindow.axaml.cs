using Avalonia.Controls;

namespace AldeZa.Views;

public partial class TooltipEditorWindow : Window
{
    public TooltipEditorWindow()
    {
        InitializeComponent();
    }
}
