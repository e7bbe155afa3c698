/*
 * Groups observable tween and overlay settings; each field gets a generated public property that
 * raises change notifications.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace AldeZa.Models
{
    public partial class TweensMeta : ObservableObject
    {
        [ObservableProperty]
        private bool useSpritePoints = true;

        [ObservableProperty]
        private double tweenSpriteSize = 1.0;

        /// <summary>
        /// Defaults to a prompt string, not an easing name, so code that reads it must expect that
        /// value.
        /// </summary>
        [ObservableProperty]
        private string tweenEasing = "Select easing function";

        [ObservableProperty]
        private int tweenDuration = 2000;

        [ObservableProperty]
        private bool useSpriteOverlay = true;

        [ObservableProperty]
        private bool objOverlayRaycast = true;

        /// <summary>
        /// Color.Parse runs for every new instance.
        /// </summary>
        [ObservableProperty]
        private Color spriteMatHoverColor = Color.Parse("#0080FF");

        /// <summary>
        /// This is a double multiplier here, unlike the Color of the same name in
        /// OverlayColorService.
        /// </summary>
        [ObservableProperty]
        private double overlayColorMultiply = 1.0;

        [ObservableProperty]
        private bool spriteUnlitOrNot = false;
    }
}
