// Stand-in for the MsBox.Avalonia package (served only for Avalonia 12): the button enums the
// program names and a small message box window with the text, the title and the buttons asked for.
using Avalonia.Controls;
using Avalonia.Layout;
using MsBox.Avalonia.Enums;

namespace MsBox.Avalonia.Enums
{
    public enum ButtonEnum { Ok, YesNo, YesNoCancel }

    public enum ButtonResult { Ok, Yes, No, Cancel, None }
}

namespace MsBox.Avalonia
{
    public class MessageBoxWindow : Window
    {
        private ButtonResult _result = ButtonResult.None;

        public MessageBoxWindow(string title, string text, ButtonEnum buttons)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            MaxWidth = 640;
            CanResize = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var result in ResultsOf(buttons))
            {
                var button = new Button { Content = result.ToString(), MinWidth = 72, Name = result.ToString() };
                button.Click += (_, _) => { _result = result; Close(); };
                row.Children.Add(button);
            }
            Content = new StackPanel
            {
                Margin = new global::Avalonia.Thickness(16),
                Spacing = 16,
                Children = { new TextBlock { Text = text, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap }, row }
            };
        }

        private static ButtonResult[] ResultsOf(ButtonEnum buttons) => buttons switch
        {
            ButtonEnum.YesNo => [ButtonResult.Yes, ButtonResult.No],
            ButtonEnum.YesNoCancel => [ButtonResult.Yes, ButtonResult.No, ButtonResult.Cancel],
            _ => [ButtonResult.Ok]
        };

        /// <summary>Shows the box (modal over owner when there is one) and returns the pressed button.</summary>
        public async Task<ButtonResult> ShowAsync(Window? owner)
        {
            if (owner is { IsVisible: true })
            {
                await ShowDialog(owner);
                return _result;
            }
            var closed = new TaskCompletionSource();
            Closed += (_, _) => closed.TrySetResult();
            Show();
            await closed.Task;
            return _result;
        }
    }
}
