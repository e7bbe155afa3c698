/*
 * Holds a position, rotation and target as strings, each empty by default, without change
 * notifications.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Material.Icons;
using System.Security.AccessControl;

namespace AldeZa.Models {
    public class TweenIoData : ObservableObject {

        public string Position { get; set; } = string.Empty;
        public string Rotation { get; set; } = string.Empty;
        public string Target { get; set; } = string.Empty;

    }
}
