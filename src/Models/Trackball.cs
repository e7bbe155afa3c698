/*
 * Holds trackball camera settings as bindable properties generated from these fields. The three No
 * flags default to true, so pan, rotate and zoom all start disabled.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models
{
    public partial class Trackball : ObservableObject
    {
        [ObservableProperty]
        private bool noPan = true;
        [ObservableProperty]
        private bool noRotate = true;
        [ObservableProperty]
        private bool noZoom = true;
        [ObservableProperty]
        private bool staticMoving = false;
        [ObservableProperty]
        private double panSpeed = 0.3;
        [ObservableProperty]
        private double rotateSpeed = 1.0;
        [ObservableProperty]
        private double zoomSpeed = 1.2;
        [ObservableProperty]
        private double minDistance = 0.0;
        /// <summary>
        /// The float literal widens exactly to 100000 as a double.
        /// </summary>
        [ObservableProperty]
        private double maxDistance = 100000.0f;
        [ObservableProperty]
        private double dynamicDampingFactor = 0.2;
    }
}
