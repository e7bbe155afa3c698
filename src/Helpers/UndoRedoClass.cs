using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;

namespace AldeZa.Helpers;

/// <summary>
/// One recorded edit: the property (a dotted path such as "Orbit.MinDistance") and its values
/// before and after.
/// </summary>
public record PropertyChange(string PropertyName, object? OldValue, object? NewValue);

/// <summary>
/// Undo and redo stacks. Undo and Redo pop the top item and hand it to their event; the
/// handlers put it on the other stack themselves (AddRedoItem / AddUndoItem).
/// </summary>
public class UndoRedoClass<T>
{
    private readonly Stack<T> _undo = new();
    private readonly Stack<T> _redo = new();

    public event EventHandler<UndoRedoEventArgs>? UndoHappened;
    public event EventHandler<UndoRedoEventArgs>? RedoHappened;

    /// <summary>A new edit: pushed on the undo stack; the redo stack is cleared.</summary>
    public void AddItem(T item)
    {
        _undo.Push(item);
        _redo.Clear();
    }

    public void AddUndoItem(T item) => _undo.Push(item);

    public void AddRedoItem(T item) => _redo.Push(item);

    public bool CanUndo() => _undo.Count > 0;

    public bool CanRedo() => _redo.Count > 0;

    public void Undo()
    {
        if (_undo.Count == 0) return;
        var item = _undo.Pop();
        UndoHappened?.Invoke(this, new UndoRedoEventArgs(item!, _undo.Count));
    }

    public void Redo()
    {
        if (_redo.Count == 0) return;
        var item = _redo.Pop();
        RedoHappened?.Invoke(this, new UndoRedoEventArgs(item!, _redo.Count));
    }
}

public interface IUndoable
{
    IRelayCommand UndoCommand { get; }
    IRelayCommand RedoCommand { get; }
}
