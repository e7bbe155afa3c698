/*
 * Holds six tuning values with defaults; the toolkit's ObservableProperty attribute generates
 * public properties that raise change notifications when set.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

public partial class GTAOSettings : ObservableObject
{
    /// <summary>
    /// Generated property names drop the underscore and capitalize, so _gtaoRadius becomes
    /// GtaoRadius.
    /// </summary>
    [ObservableProperty] private double _gtaoRadius = 0.50;
    [ObservableProperty] private double _gtaoExponent = 1.0;
    [ObservableProperty] private double _gtaoTickeness = 1.0;
    [ObservableProperty] private double _gtaoFallOff = 1.0;
    [ObservableProperty] private double _gtaoScale = 1.0;
    [ObservableProperty] private int _gtaoSamples = 16;
}
