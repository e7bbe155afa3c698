/*
 * Holds a background path and settings for generated sprite images. For each field marked with
 * ObservableProperty, the toolkit's source generator creates a public property that raises change
 * notifications, such as TweenBckgPath for tweenBckgPath. Code and bindings should use those
 * generated properties, because writing the fields directly raises no notifications.
 */
namespace AldeZa.Models {
    public partial class TweensImage : CommunityToolkit.Mvvm.ComponentModel.ObservableObject {
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        string tweenBckgPath = string.Empty;

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        bool spriteAutoGenImages = true;

        /// <summary>
        /// The shape and enumeration are free-form strings, and this class does not limit them to a
        /// fixed set of values.
        /// </summary>
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        string spriteShape = "Ellipse";

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        string spriteEnumeration = "Numeric";

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        bool addBorder = true;

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        int spriteBorderFrom = 2;

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        int spriteBorderTo = 6;

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        bool spriteTransparent = true;

        /// <summary>
        /// Color.Parse runs for each new instance and throws on a malformed string, so these hex
        /// literals must stay valid.
        /// </summary>
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        Avalonia.Media.Color spriteImageFrontColor = Avalonia.Media.Color.Parse("#00FFFF");

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        Avalonia.Media.Color spriteImageBackColor = Avalonia.Media.Color.Parse("#0080FF");
    }
}
