/*
 * Holds one observable path string, empty until assigned.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models
{
    public partial class SpotLightMap : ObservableObject
    {
        [ObservableProperty]
        private string path = string.Empty;
    }
}
