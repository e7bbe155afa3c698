/*
 * Holds orbit camera settings as bindable state: the toolkit's ObservableProperty generator turns
 * each private field below into a public property that raises change notifications. Nothing here
 * checks that a minimum stays below its maximum.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AldeZa.Models
{
    public partial class Orbit : ObservableObject
    {
        [ObservableProperty]
        private bool enableRotate = true;
        [ObservableProperty]
        private bool enableZoom = true;
        [ObservableProperty]
        private bool enablePan = true;
        [ObservableProperty]
        private bool enableDamping = false;
        [ObservableProperty]
        private bool autoRotate = false;
        [ObservableProperty]
        private bool zoomToCursor = true;
        [ObservableProperty]
        private double rotateSpeed = 1.0;
        [ObservableProperty]
        private double zoomSpeed = 1.0;
        [ObservableProperty]
        private double keyPanSpeed = 7.0;
        [ObservableProperty]
        private double minDistance = 0.0;
        [ObservableProperty]
        private double maxDistance = 100000.0f;
        [ObservableProperty]
        private double minPolarAngle = 0.0;
        /// <summary>
        /// The polar limits default to 0 through 180 and the azimuth limits to -180 through 180, so
        /// by default neither angle is limited.
        /// </summary>
        [ObservableProperty]
        private double maxPolarAngle = 180.0;
        [ObservableProperty]
        private double minAzimuthAngle = -180.0;
        [ObservableProperty]
        private double maxAzimuthAngle = 180.0;
        [ObservableProperty]
        private double dampingFactor = 0.25;
        [ObservableProperty]
        private double autoRotateSpeed = 2.0;
    }
}
