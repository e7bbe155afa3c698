/*
 * Walks a control's logical tree recursively and attaches custom pointer handling to each
 * NumericUpDown. The handling covers wheel stepping, right-click reset and vertical drag-to-change
 * inside a strip near the right edge. Each control keeps its own drag start state in captured
 * locals. IsDragging is static and shared by every patched control, so one drag anywhere sets it
 * for all of them.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;

namespace AldeZa.Helpers;

public static class NumericUpDownPatcher
{
    public static bool IsDragging { get; private set; } = false;

    public static void PatchNumericUpDownWheel(Control container)
    {
        var children = container.GetLogicalChildren().OfType<Control>();
        foreach (var child in children)
        {
            if (child is NumericUpDown nud)
            {
                // The Tag marker keeps repeated calls from adding duplicate handlers. It also
                // overwrites any other Tag the control had.
                if (nud.Tag as string == "Patched") continue;
                nud.Tag = "Patched";

                // Each newly patched control resets the shared flag, including one that another
                // control had set.
                IsDragging = false;

                double dragStartY = 0;
                decimal dragStartValue = 0;
                // The drag zone runs from 100 px to 70 px left of the right edge; for a width of
                // 200 that is X 100 to 130.
                double fromRightStart = 70;
                double fromRightEnd = 100;

                // Ellenőrző metódus: az egérpozíció a húzási zónában van-e?
                bool IsPosInDragZone(Point pos)
                {
                    // Kiszámítjuk, hol kezdődik és hol végződik a zóna a szélesség alapján
                    double width = nud.Bounds.Width;
                    double zoneStart = width - fromRightEnd;
                    double zoneEnd = width - fromRightStart;

                    // Biztonsági korlátok
                    if (zoneStart < 0) zoneStart = 0;
                    // For a narrow control, width 80 gives zoneStart -20, clamped to 0, and
                    // zoneEnd 10, so the zone is X 0 to 10.
                    if (zoneEnd > width) zoneEnd = width;

                    return pos.X >= zoneStart && pos.X <= zoneEnd;
                }

                // --- EGÉRGÖRGŐ ---
                nud.AddHandler(InputElement.PointerWheelChangedEvent, (sender, e) =>
                {
                    var value = nud.Value ?? 0;
                    var increment = nud.Increment;
                    decimal loweredValue = value - 2 * increment;
                    decimal raisedValue = value + 2 * increment;

                    // Wheel up lowers and wheel down raises, by two increments, and only when the
                    // result stays within bounds. With value 5, increment 1 and Minimum 0, wheel
                    // up gives 3; from 1, the lowered value -1 is below Minimum and nothing
                    // changes.
                    if (e.Delta.Y > 0 && loweredValue >= nud.Minimum)
                    {
                        nud.Value = loweredValue > nud.Maximum ? nud.Maximum : loweredValue;
                    }
                    else if (e.Delta.Y < 0 && raisedValue <= nud.Maximum)
                    {
                        nud.Value = raisedValue < nud.Minimum ? nud.Minimum : raisedValue;
                    }
                    // The event is marked handled even when the value did not change. Because it
                    // is handled in the tunnel phase, the control's own wheel stepping never runs.
                    e.Handled = true;
                }, RoutingStrategies.Tunnel);

                // --- NYOMVA TARTÁS INDÍTÁSA ---
                nud.AddHandler(InputElement.PointerPressedEvent, (sender, e) =>
                {
                    var pos = e.GetPosition(nud);
                    var point = e.GetCurrentPoint(nud);

                    if (point.Properties.IsLeftButtonPressed && IsPosInDragZone(pos))
                    {
                        IsDragging = true;
                        dragStartY = pos.Y;
                        dragStartValue = nud.Value ?? 0;

                        nud.Cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                        // Capturing the pointer keeps move and release events coming while the
                        // cursor leaves the control during a drag.
                        e.Pointer.Capture(nud);

                        e.Handled = true;
                    }
                    else if (point.Properties.IsRightButtonPressed)
                    {
                        // A right-click anywhere on the control resets it to 0, or to Minimum when
                        // Minimum is above 0.
                        nud.Value = Math.Max(0, nud.Minimum);
                        e.Handled = true;
                    }
                }, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);

                // --- EGÉRMOZGATÁS ÉS PROGRAMOZOTT VÁLTOZTATÁS ---
                nud.AddHandler(InputElement.PointerMovedEvent, (sender, e) =>
                {
                    var pos = e.GetPosition(nud);
                    if (IsDragging)
                    {
                        // Moving upward is positive, and each pixel counts as one increment. With
                        // a start of 10, increment 0.5 and a move up of 8 px, the value becomes 14
                        // before clamping.
                        double deltaY = dragStartY - pos.Y;
                        decimal deltaValue = Convert.ToDecimal(deltaY) * nud.Increment;

                        decimal newValue = dragStartValue + deltaValue;
                        newValue = Math.Clamp(newValue, nud.Minimum, nud.Maximum);

                        // SetCurrentValue changes the value without replacing any binding on
                        // ValueProperty.
                        if (nud.Value != newValue)
                            nud.SetCurrentValue(NumericUpDown.ValueProperty, newValue);

                        e.Handled = true;
                    }
                    else
                    {
                        // Without a drag, the cursor only signals whether a press here would start
                        // one.
                        if (IsPosInDragZone(pos))
                            nud.Cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                        else
                            nud.Cursor = new Cursor(StandardCursorType.Arrow);
                    }
                }, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);

                // --- NYOMVA TARTÁS VÉGE ---
                nud.AddHandler(InputElement.PointerReleasedEvent, (sender, e) =>
                {
                    if (IsDragging)
                    {
                        IsDragging = false;
                        nud.Cursor = new Cursor(StandardCursorType.Arrow);

                        // Capture is released only if this control still holds it.
                        if (e.Pointer.Captured == nud)
                            e.Pointer.Capture(null);

                        e.Handled = true;
                    }
                }, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);
            }

            // Any control with logical children is searched as well, including a NumericUpDown
            // itself.
            if (child is Control ctrl && ctrl.GetLogicalChildren().OfType<Control>().Any())
            {
                PatchNumericUpDownWheel(ctrl);
            }
        }
    }
}
