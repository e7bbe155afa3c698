using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using AldeZa.Services;
using AldeZa.ViewModels;
using SkiaSharp;

namespace AldeZa.Views;

public partial class PostProcessing : Window
{
    private Control BuildContentHost()
    {
        var contentControl = new ContentControl();
        // Binds to the DataContext's Value.
        contentControl.Bind(ContentControl.ContentProperty, new Binding("Value"));
        // The template ignores the bound item and builds a fresh control each time, so the shown
        // content comes from bindings inside that template.
        contentControl.ContentTemplate = new FuncDataTemplate<object>((_, _) => BuildContentHostTemplate());
        return contentControl;
    }
}
