/*
 * Keeps tooltip colors, font size, border and show timer as observable properties that raise
 * change notifications when set.
 */
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Xml.Serialization;


namespace AldeZa.Models
{
    public partial class MyTooltips : ObservableObject
    {
        /// <summary>
        /// The background and font colors both default to the same parsed value.
        /// </summary>
        [ObservableProperty]
        private Color _ttBackColor = Color.Parse("#FFFFFF");
        [ObservableProperty]
        private Color _ttFontColor = Color.Parse("#FFFFFF");
        [ObservableProperty]
        private double _ttFontSize = 1;
        /// <summary>
        /// Border size and radius default to 0.
        /// </summary>
        [ObservableProperty]
        private int _ttBorderSize;
        [ObservableProperty]
        private int _ttBorderRadius;
        [ObservableProperty]
        private int _tooltipShowtimer = 200;
    }
}
