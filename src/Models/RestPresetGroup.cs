using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Models;
using Avalonia.Controls;
using Avalonia.Threading;
using AldeZa.Services;

namespace AldeZa.Models
{
    public partial class RestPresetGroup : ObservableObject
    {
        /// <summary>
        /// Generated as an observable property, so bound controls are notified when the preset name
        /// changes.
        /// </summary>
        [ObservableProperty]
        private string _presetName = string.Empty;

        /// <summary>
        /// Starts with a single prompt entry, so a fresh group offers no real preset to choose.
        /// </summary>
        public string[] SavedPresetComboItems { get; set; } = ["Select saved preset"];
    }
}
