/*
 * Holds observable flags and a delay value; the toolkit generates a public property for each field
 * that raises change notifications.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;

namespace AldeZa.Models
{
    public partial class AdvConnectionData : ObservableObject
    {
        [ObservableProperty]
        private bool useAdvConn = false;

        [ObservableProperty]
        private bool useConnInMenu = true;

        [ObservableProperty]
        private bool useConnOnObj = true;

        /// <summary>
        /// Defaults to 100, and nothing limits the values it accepts.
        /// </summary>
        [ObservableProperty]
        private int objAnimDelay = 100;
    }
}
