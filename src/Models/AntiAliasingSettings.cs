using System;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

/// <summary>
/// User-facing AA and background settings.
/// </summary>
public partial class AntiAliasingSettings : ObservableObject
{
    /// <summary>
    /// Controls whether Anti-Aliasing is enabled or not. Enabled by default.
    /// </summary>
    [ObservableProperty]
    private bool _useAA = true;

    /// <summary>
    /// Controls which combo box item is selected for controlling anti-aliasing options.
    /// </summary>
    [ObservableProperty]
    private int _aaCombo = 0;

    /// <summary>
    /// Quality combo box for SSAA and TAA.
    /// </summary>
    [ObservableProperty]
    private int _aaSSCombo = 0;

    /// <summary>
    /// What the default clear color should be. Defaults to black.
    /// </summary>
    [ObservableProperty]
    private Color _clearColor = Color.Parse("#000000");

    /// <summary>
    /// Used for displaying the AA SSAA or TAA combo box when needed. Only SSAA and TAA use this combo box.
    /// </summary>
    public bool ShowAaSSCombo => AaCombo == 3 || AaCombo == 4;

    /// <summary>
    /// A label that appears above the AA SSAA and TAA combo box to denote what the quality combo box is for.
    /// </summary>
    public string AaSSLabelText =>
        AaCombo switch
        {
            3 => "Temporal Anti-Aliasing",
            4 => "Supersample Anti-Aliasing Quality",
            _ =>"No configurable options for " +
                Environment.NewLine +
                "the selected AA type",
        };

    /// <summary>
    /// Generated hook that runs only when AaCombo takes a different value, after it is stored, so
    /// the computed getters below already read the new selection.
    /// </summary>
    partial void OnAaComboChanged(int value)
    {
        // ShowAaSSCombo and AaSSLabelText have no backing field and derive from AaCombo, so bound
        // views refresh only through these manual notifications.
        OnPropertyChanged(nameof(ShowAaSSCombo));
        OnPropertyChanged(nameof(AaSSLabelText));
    }
}
