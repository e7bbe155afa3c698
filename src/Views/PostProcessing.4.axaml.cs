using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml;

namespace AldeZa.Views;

public partial class PostProcessing : Window
{
    public PostProcessing()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private static ContentControl BuildContentHost()
    {
        var contentHost = new ContentControl();
        // The path resolves against the inherited DataContext, so the host follows the view
        // model's SelectedContent as it changes.
        contentHost.Bind(ContentControl.ContentProperty, new Binding("SelectedContent"));
        // Typed on object, this template matches any non-null content.
        contentHost.ContentTemplate = new FuncDataTemplate<object>((_, _) => BuildContentTemplate());
        return contentHost;
    }
}
