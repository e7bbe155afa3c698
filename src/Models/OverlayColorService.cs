/*
 * Wraps a single Color in an observable object, so bound views get notified when it changes.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models
{
    public class OverlayColorService : ObservableObject
    {
        private Color _overlayColorMultiply;

        public Color OverlayColorMultiply
        {
            get => _overlayColorMultiply;
            // SetProperty raises PropertyChanged only when the new color differs from the stored
            // one.
            set => SetProperty(ref _overlayColorMultiply, value);
        }
    }
}
