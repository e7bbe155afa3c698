/*
 * Holds the ambient occlusion options as observable properties: a master switch, a combo index
 * that picks the technique, and one settings object for each of the three techniques. Changing
 * AoCombo also raises change notifications for the three Show flags, because they are computed
 * from it and have no setters of their own.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models
{
    public partial class AmbientOcclusionSettings : ObservableObject
    {
        [ObservableProperty] public partial bool UseAO { get; set; } = true;

        [ObservableProperty] public partial int AoCombo { get; set; }

        partial void OnAoComboChanged(int value)
        {
            OnPropertyChanged(nameof(ShowSsao));
            OnPropertyChanged(nameof(ShowSao));
            OnPropertyChanged(nameof(ShowGtao));
        }

        [ObservableProperty] public partial GTAOSettings GTAO { get; set; } = new GTAOSettings();
        [ObservableProperty] public partial SSAOSettings SSAO { get; set; } = new SSAOSettings();
        [ObservableProperty] public partial SAOSettings SAO { get; set; } = new SAOSettings();

        /// <summary>
        /// Index 0 matches no flag, so all three are false; 1, 2 and 3 each turn on exactly one.
        /// </summary>
        public bool ShowSsao => AoCombo == 1;
        public bool ShowSao => AoCombo == 2;
        public bool ShowGtao => AoCombo == 3;
    }
}
