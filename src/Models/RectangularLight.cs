/*
 * Observable data for a rectangular light, holding its color, intensity, size, position and
 * target. Each generated property raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using Avalonia.Media;

namespace AldeZa.Models
{
    public partial class RectangularLight : ObservableObject, ILight, IHasPosition, IHasTarget
    {
        [ObservableProperty] private Color rectColor = Color.Parse("#FFFFFF");
        [ObservableProperty] private double rectIntensity = 1;
        [ObservableProperty] private double rectWidth = 1.0;
        [ObservableProperty] private double rectHeight = 1.0;
        [ObservableProperty] private LightPosition position = new();
        [ObservableProperty] private LightTargetPosition target = new();

        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; } = string.Empty;
        public string Type => "Rectangular Light";
        /// <summary>
        /// Takes the first six characters of the Id text, for example "light_3f2a9c", so assigning
        /// a new Id changes it.
        /// </summary>
        public string CleanLightName => $"light_{this.Id.ToString().Substring(0, 6)}";
    }
}
