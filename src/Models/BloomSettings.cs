/*
 * Bloom settings whose partial properties get PropertyChanged notifications generated by the MVVM
 * Toolkit, so bound views see each change.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

public partial class BloomSettings : ObservableObject
{
	[ObservableProperty]
	public partial bool UseBloomEffect { get; set; } = true;

	[ObservableProperty]
	public partial double BloomStrenght { get; set; } = 0.1;

	[ObservableProperty]
	public partial double BloomRadius { get; set; } = 0.1;

	/// <summary>
	/// The default threshold is 10, far above the 0.1 defaults for strength and radius.
	/// </summary>
	[ObservableProperty]
	public partial double BloomThreshold { get; set; } = 10;
}
