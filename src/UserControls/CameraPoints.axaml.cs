/*
 * Hosts the camera point editor, hiding its tooltips when the user setting turns them off, and
 * supplies a drag-and-drop handler that reorders camera points within their ListBox. Validation
 * and execution share one check, so a drop is only offered where it can be performed.
 */
using Avalonia.Collections.Pooled;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using AldeZa.ViewModels;
using System.Buffers;
using Avalonia.VisualTree;
using Avalonia.Xaml.Interactions.DragAndDrop;

namespace AldeZa.UserControls;

public partial class CameraPoints : UserControl
{
    public CameraPoints()
    {

        InitializeComponent();
        AldeZa.Helpers.NumericUpDownPatcher.PatchNumericUpDownWheel(this);
    }

    private void OnToolTipOpening(object sender, CancelRoutedEventArgs e)
    {
        // The setting is read on each opening, so a change applies without reloading the control.
        if (!SettingsManager.Instance.Current.UserSettings.AreTooltipsEnabled)
        {
            e.Cancel = true;
            return;
        }
    }
}

/// <summary>
/// Reorders the camera views: a view dropped on another takes that one's place in the list.
/// </summary>
public class CameraPointsDropHandler : DropHandlerBase
{
    public override bool Validate(object? sender, DragEventArgs e, object? sourceContext, object? targetContext, object? state)
        => Move(sender, sourceContext, targetContext, false);

    public override bool Execute(object? sender, DragEventArgs e, object? sourceContext, object? targetContext, object? state)
        => Move(sender, sourceContext, targetContext, true);

    private bool Move(object? sender, object? sourceContext, object? targetContext, bool execute)
    {
        // The list comes from the ListBox around the dragged element, and a drop outside one is
        // refused.
        if (sourceContext is not CameraPoint source || targetContext is not CameraPoint target
            || (sender as Control)?.FindAncestorOfType<ListBox>()?.ItemsSource is not IList<CameraPoint> items)
            return false;
        int from = items.IndexOf(source), to = items.IndexOf(target);
        // Dropping an item on itself is refused.
        if (from < 0 || to < 0 || from == to) return false;
        // Validate passes false, so hovering only reports whether a drop is allowed and only
        // Execute changes the list.
        if (execute) MoveItem(items, from, to);
        return true;
    }
}
