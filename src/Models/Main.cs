/*
 * Two observable models hold theme colors and loader styling. The toolkit generates a public
 * property for each marked field, and that property raises change notifications so bound views
 * update. Every color starts as white.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models
{
    public partial class Main : ObservableObject
    {
        /// <summary>
        /// The generated property capitalizes the field name, so this becomes PrimaryColor; the
        /// class must stay partial for the generated code to compile.
        /// </summary>
        [ObservableProperty]
        private Color primaryColor = Color.Parse("#FFFFFF");
        [ObservableProperty]
        private Color secondaryColor = Color.Parse("#FFFFFF");
        [ObservableProperty]
        private Color fontColor = Color.Parse("#FFFFFF");
        [ObservableProperty]
        private Color accentColor = Color.Parse("#FFFFFF");
        [ObservableProperty]
        private Color accentFontColor = Color.Parse("#FFFFFF");
        [ObservableProperty]
        private Color linkColor = Color.Parse("#FFFFFF");
        [ObservableProperty]
        private Color linkHoverColor = Color.Parse("#FFFFFF");
    }
    public partial class LoaderSetup : ObservableObject
    {
        [ObservableProperty]
        private Color loaderOverayColor = Color.Parse("#FFFFFF");
        [ObservableProperty]
        private Color loaderTextColor = Color.Parse("#FFFFFF");
        /// <summary>
        /// Stored as a double with a default of 6.
        /// </summary>
        [ObservableProperty]
        private double loaderFontSize = 6;
    }
}
