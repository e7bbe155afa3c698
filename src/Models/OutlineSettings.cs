/*
 * Stores the outline effect's options as observable properties whose generated setters raise
 * change notifications, which Composer relays under the "Outline." prefix. By default the effect
 * is on, with strength 1, thickness 1, glow 0.1 and no pulsing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using AldeZa.Services;
using System.Numerics;

namespace AldeZa.Models
{
    public partial class OutlineSettings : ObservableObject
    {
        [ObservableProperty] public partial bool UseOutlineEffect { get; set; } = true;
        [ObservableProperty] public partial double OutlineStrength { get; set; } = 1;

        [ObservableProperty] public partial int OutlineTickness { get; set; } = 1;

        [ObservableProperty] public partial double OutlineGlow { get; set; } = 0.1;

        [ObservableProperty] public partial double OutlinePulsing { get; set; }

        /// <summary>
        /// Both colours are parsed from hex strings when the object is created: cyan for the
        /// visible colour and a darker blue for the hidden one.
        /// </summary>
        [ObservableProperty] public partial Avalonia.Media.Color OutlineVisibleCol { get; set; } = Avalonia.Media.Color.Parse("#00FFFF");
        [ObservableProperty] public partial Avalonia.Media.Color OutlineHiddenCol { get; set; } = Avalonia.Media.Color.Parse("#0080FF");


    }
}
