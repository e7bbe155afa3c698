/*
 * Holds an environment map's path, extension, intensity and X, Y, Z rotation as notifying
 * properties, while Name is a plain property that raises no notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models
{
    public partial class ModelEnvMap : ObservableObject
    {
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Path starts null, while Ext starts empty.
        /// </summary>
        [ObservableProperty]
        private string _path;
        [ObservableProperty]
        private string _ext = string.Empty;
        [ObservableProperty]
        private double _mapIntensity = 1.0;
        [ObservableProperty]
        private double _rotX;
        [ObservableProperty]
        private double _rotY;
        [ObservableProperty]
        private double _rotZ;

    }
}
