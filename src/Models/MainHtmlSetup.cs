/*
 * Holds the project logo and favicon images and an animation speed defaulting to 200, each raising
 * change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;
public partial class MainHtmlSetup : ObservableObject
{
    [ObservableProperty]
    private ImageModel projLogo = new();
    
    [ObservableProperty]
    private ImageModel projFavicon = new();
    
    [ObservableProperty]
    private int animSpeed = 200;
}
