using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using Avalonia.Xaml.Interactions.DragAndDrop;

using AldeZa.Helpers;
using AldeZa.ViewModels;

namespace AldeZa.Views;

public partial class PostProcessing : Window
{
    public PostProcessing()
    {
        InitializeComponent();
        // Mica everywhere but Linux; there the theme's own window background stays.
        if (!OperatingSystem.IsLinux())
        {
            TransparencyLevelHint = [WindowTransparencyLevel.Mica];
            Background = Brushes.Transparent;
        }
        // The group rows are built from their templates only once the window shows.
        Opened += (_, _) => NumericUpDownPatcher.PatchNumericUpDownWheel(this);
        GroupsList.AddHandler(DragDrop.DropEvent, OnGroupDrop);
    }

    private void OnToolTipOpening(object? sender, CancelRoutedEventArgs e)
    {
        if (!SettingsManager.Instance.Current.UserSettings.AreTooltipsEnabled)
        {
            e.Cancel = true;
            return;
        }
    }

    /// <summary>
    /// ContextDragBehavior on each group's title starts the drag with the group as context; dropped
    /// on another row, the group takes that row's place.
    /// </summary>
    private void OnGroupDrop(object? sender, DragEventArgs e)
    {
#pragma warning disable CS0618 // ContextDragBehavior 11.3 still hands its context over as a DataObject.
        if (e.Data.Get(ContextDropBehaviorBase.DataFormat) is PostProcessingGroupItem dragged
            && (e.Source as Visual)?.FindAncestorOfType<ListBoxItem>(includeSelf: true)?.DataContext is PostProcessingGroupItem target
            && DataContext is PostProcessingViewModel vm)
#pragma warning restore CS0618
        {
            vm.MoveGroup(dragged, target);
        }
    }
}
