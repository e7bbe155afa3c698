using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models
{
    /// <summary>
    /// Arcball three.js kontrol ayarları (üst Config modelinden bağımsız)
    /// </summary>
    public partial class Arcball : ObservableObject
    {
        /// <summary>
        /// 1. Core Interactions - Temel Etkileşimler
        /// </summary>
        /// <summary>
        /// 1.1 enableRotate
        /// Kameranın nesne etrafında döndürülmesine izin verir
        /// </summary>
        [ObservableProperty]
        private bool _enableRotate = true;

        /// <summary>
        /// 1.2 enableZoom
        /// Tekerlek ile yakınlaştırma/uzaklaştırmaya izin verir
        /// </summary>
        [ObservableProperty]
        private bool _enableZoom = true;

        /// <summary>
        /// 1.3 enablePan
        /// Sağ tık ile kaydırmaya izin verir
        /// </summary>
        [ObservableProperty]
        private bool _enablePan = true;

        /// <summary>
        /// 2. Animation & Motion - Animasyon ve Hareket
        /// </summary>
        /// <summary>
        /// 2.1 enableAnimations
        /// Yumuşak kamera geçişlerini etkinleştirir
        /// </summary>
        [ObservableProperty]
        private bool _enableAnimations = true;

        /// <summary>
        /// 2.2 enableFocus
        /// Odaklı görünüm animasyonlarını etkinleştirir
        /// </summary>
        [ObservableProperty]
        private bool _enableFocus = true;

        /// <summary>
        /// 2.3 cursorZoom
        /// Yakınlaştırmayı fare imleci konumuna odaklar
        /// </summary>
        [ObservableProperty]
        private bool _cursorZoom = true;

        /// <summary>
        /// 3. Visual Settings - Görsel Ayarlar
        /// </summary>
        /// <summary>
        /// 3.1 enableGrid
        /// ViewHelper ızgarasını gösterir/gizler
        /// </summary>
        [ObservableProperty]
        private bool _enableGrid = true;

        /// <summary>
        /// 3.2 setGizmosVisible
        /// ViewHelper gizmo'sunu gösterir/gizler
        /// </summary>
        [ObservableProperty]
        private bool _setGizmosVisible = true;

        /// <summary>
        /// 4. Performance & Sensitivity - Performans ve Hassasiyet
        /// </summary>
        /// <summary>
        /// 4.1 rotateSpeed
        /// Rotasyon hızı (0-1)
        /// </summary>
        [ObservableProperty]
        private double _rotateSpeed = 1.0;

        /// <summary>
        /// 4.2 scaleFactor
        /// Yakınlaştırma hızını kontrol eder
        /// </summary>
        [ObservableProperty]
        private double _scaleFactor = 1.2;

        /// <summary>
        /// 4.3 vMax
        /// Maksimum hız limiti
        /// </summary>
        [ObservableProperty]
        private double _vMax = 0.3;

        /// <summary>
        /// 4.3 minDistance
        /// Minimum yakınlaşma mesafesi
        /// </summary>
        [ObservableProperty]
        private double _minDistance = 0;

        /// <summary>
        /// 4.4 maxDistance
        /// Maksimum uzaklaşma mesafesi
        /// </summary>
        [ObservableProperty]
        private double _maxDistance = 100000;

        /// <summary>
        /// 4.5 focusAnimationTime
        /// Odak animasyon süresi (ms)
        /// </summary>
        [ObservableProperty]
        private int _focusAnimationTime = 400;

        /// <summary>
        /// 5. Advanced Physics - Gelişmiş Fizik
        /// </summary>
        /// <summary>
        /// 5.1 dampingFactor
        /// Hareket yumuşatma faktörü
        /// </summary>
        [ObservableProperty]
        private double _dampingFactor = 4;

        /// <summary>
        /// 5.2 radiusFactor
        /// Arcball çalışma alanı büyüklüğü
        /// </summary>
        [ObservableProperty]
        private double _radiusFactor = 0.67;
    }
}
