/*
 * Holds the preset name being typed and the saved preset names, which start with one placeholder
 * entry.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using System.Diagnostics.CodeAnalysis;
using System.Net.Http;

using System.Security.Cryptography;

namespace AldeZa.Models;

public partial class PresetGroup : ObservableObject
{
    [ObservableProperty]
    private string _presetNameTBox = string.Empty;

    public string[] SavedPresetComboItems { get; set; } = ["Select saved preset"];
}
