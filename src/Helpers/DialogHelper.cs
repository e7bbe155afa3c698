using Avalonia.Threading;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;

namespace AldeZa.Helpers;

/// <summary>
/// Message and confirmation boxes over the active window. Callable from any thread.
/// </summary>
public static class DialogHelper
{
    public static async Task ShowMessage(string text, string title)
        => await Show(text, title, ButtonEnum.Ok);

    public static Task<ButtonResult> ShowConfirmation(string text, string title, ButtonEnum b = ButtonEnum.YesNo)
        => Show(text, title, b);

    private static Task<ButtonResult> Show(string text, string title, ButtonEnum buttons)
        => Dispatcher.UIThread.InvokeAsync(() => new MessageBoxWindow(title, text, buttons).ShowAsync(App.TopLevelWindow));
}
