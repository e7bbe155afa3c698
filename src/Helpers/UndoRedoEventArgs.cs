/*
 * Event data pairing an undo/redo item with its index, both fixed at construction.
 */
using System;

namespace AldeZa.Helpers;

public class UndoRedoEventArgs : EventArgs
{
    public UndoRedoEventArgs(object currentItem, int currentIndex)
    {
        CurrentItem = currentItem;
        CurrentIndex = currentIndex;
    }

    public object CurrentItem { get; }

    public int CurrentIndex { get; }
}
