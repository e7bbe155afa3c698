/*
 * Holds one user's details as an observable object, where each field becomes a generated notifying
 * property. The Guid id starts as Guid.Empty, and hardId is the only string declared non-nullable.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

public partial class UserInfo : ObservableObject
{
    [ObservableProperty]
    private Guid _id;

    [ObservableProperty]
    private string? _name = string.Empty;

    [ObservableProperty]
    private string? _email = string.Empty;

    [ObservableProperty]
    private string? _ps = string.Empty;

    [ObservableProperty]
    private string? _ms = string.Empty;

    [ObservableProperty]
    private string _hardId = string.Empty;

    [ObservableProperty]
    private string? _ltext = string.Empty;
}
