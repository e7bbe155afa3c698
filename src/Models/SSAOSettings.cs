/*
 * Holds three tuning values with defaults, exposed through toolkit-generated properties such as
 * SsaoMinDist that raise change notifications when set.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

public partial class SSAOSettings : ObservableObject
{
    [ObservableProperty] private double _ssaoRadius = 8.0;
    [ObservableProperty] private double _ssaoMinDist = 0.005;
    [ObservableProperty] private double _ssaoMaxDist = 0.01;
}
