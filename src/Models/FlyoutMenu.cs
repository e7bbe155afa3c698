using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace AldeZa.Models
{
    /// <summary>
    /// Represents the configuration settings for a flyout menu, including background color, image layout, and animation
    /// properties.
    /// </summary>
    /// <remarks>FlyoutMenu provides properties to control the appearance and behavior of a flyout menu in an
    /// application. Changes to any property are automatically raised via INotifyPropertyChanged, supporting data
    /// binding scenarios.</remarks>
    public partial class FlyoutMenu : ObservableObject
    {
        /// <summary>
        /// The generator turns each field into a public property named without the underscore and
        /// with a capital first letter, such as FlyoutBackColor, and raises change events only when
        /// the new value differs.
        /// </summary>
        [ObservableProperty]
        private Color _flyoutBackColor = Color.Parse("#FFFFFF");
        [ObservableProperty]
        private Color _flyoutCloseBtnColor = Color.Parse("#FFFFFF");
        [ObservableProperty]
        private bool _flyoutCloseBtnEnabled;
        /// <summary>
        /// Nothing here rejects zero or negative values; any int is stored as given.
        /// </summary>
        [ObservableProperty]
        private int _flyoutRowImgCount = 4; // Number of images per row in the flyout menu
        [ObservableProperty]
        private int _flyoutImgBorderSize; // Size of the image border (0 for no border)
        [ObservableProperty]
        private int _flyoutImgBorderRadius; // Radius of the image box (0 for no rounding)
        [ObservableProperty]
        private int _flyoutImgAnimDuration = 400; // Animation duration in milliseconds
        [ObservableProperty]
        private int _flyoutImgAnimDelay = 200; // Animation delay in milliseconds


    }
}
