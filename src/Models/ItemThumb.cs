/*
 * Thumbnail model where only Path raises change notifications; Name is a plain property.
 */
namespace AldeZa.Models;
using CommunityToolkit.Mvvm.ComponentModel;
public partial class ItemThumb : ObservableObject
{
    public string Name { get; set; } = string.Empty;

    [ObservableProperty]
    private string? path;
}
