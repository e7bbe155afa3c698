using System.Text.Json;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models
{
    public partial class HtmlConfig : ObservableObject
    {
        /// <summary>
        /// HtmlConfig groups one settings object per section of the view; each starts from its own
        /// defaults.
        /// </summary>
        [ObservableProperty]
        private Buttons buttons = new();

        [ObservableProperty]
        private Forms forms = new();

        [ObservableProperty]
        private LoaderSetup loader = new();

        [ObservableProperty]
        private FlyoutMenu flyoutMenu = new();

        [ObservableProperty]
        private FlyoutSizes flyoutSizes = new();

        [ObservableProperty]
        private HtmlReplacements userHtml = new();

        [ObservableProperty]
        private MyTooltips myTooltips = new();
    }

    /// <summary>
    /// Default button colours give a dark button that inverts to light on hover.
    /// </summary>
    public class Buttons
    {
        // 🔵 Bouton normal
        public Color BtnNormalBckgColor { get; set; } = Color.FromRgb(86, 86, 86);   // #565656
        public Color BtnNormalFontColor { get; set; } = Color.FromRgb(255, 255, 255); // #FFFFFF

        // ⚪ Bouton hover
        public Color BtnHoverBckgColor { get; set; } = Color.FromRgb(255, 255, 255); // #FFFFFF
        public Color BtnHoverFontColor { get; set; } = Color.FromRgb(86, 86, 86);   // #565656

        // 🔲 Contour & rayon
        public Color BtnBorderColor { get; set; } = Color.FromRgb(141, 141, 141);   // #8D8D8D
        /// <summary>
        /// Border sizes and radii are plain ints; the view only enforces a minimum of 0.
        /// </summary>
        public int BtnBorderSize { get; set; } = 2;
        public Color BtnBorderHoverColor { get; set; } = Color.FromRgb(18, 18, 18);  // #121212
        public int BtnBorderRadius { get; set; } = 3;
    }

    public partial class HtmlConfig
    {
        /// <summary>
        /// Holds the ComboBox text ("Tab", "Left" or "Right"); starting empty leaves nothing
        /// selected, so the tab widths panel stays hidden.
        /// </summary>
        public string? SelectedFlyOutFrom { get; set; } = string.Empty;
    }

    public class Forms
    {
        public Color FormBckgColor { get; set; } = Color.FromRgb(255, 255, 255);      // #FFFFFF
        public Color FormFontColor { get; set; } = Color.FromRgb(86, 86, 86);         // #565656
        public Color FormColorBorder { get; set; } = Color.FromRgb(206, 212, 218);    // #CED4DA
        public int FormBorderSize { get; set; } = 1;
        public int FormBorderRadius { get; set; } = 8;
    }

    public class LoaderSetup
    {
        public Color LoaderOverayColor { get; set; } = Color.FromRgb(255, 255, 255); // #FFFFFF
        public Color LoaderTextColor { get; set; } = Color.FromRgb(0, 0, 0);         // #000000
        /// <summary>
        /// Font sizes are doubles because NumericUpDown binds to a decimal value.
        /// </summary>
        public double LoaderFontSize { get; set; } = 24;
    }

    public class FlyoutMenu
    {
        public Color FlyoutBackColor { get; set; } = Color.FromRgb(255, 255, 255);     // #FFFFFF
        public Color FlyoutCloseBtnColor { get; set; } = Color.FromRgb(180, 180, 180); // #B4B4B4
        public bool FlyoutCloseBtnEnabled { get; set; } = true;
        /// <summary>
        /// The int fields here without an initializer start at 0.
        /// </summary>
        public int FlyoutRowImgCount { get; set; }
        public int FlyoutImgBorderSize { get; set; }
        public int FlyoutImgBorderRadius { get; set; }
        public int FlyoutImgAnimDuration { get; set; }
        public int FlyoutImgAnimDelay { get; set; }
    }

    public class FlyoutSizes
    {
        /// <summary>
        /// All responsive widths start at 0 until set.
        /// </summary>
        public int FlyoutWidthSmall { get; set; }
        public int FlyoutWidthMedium { get; set; }
        public int FlyoutWidthLarge { get; set; }
        public int FlyoutWidthXLarge { get; set; }
        public int TabsWidthSmall { get; set; }
        public int TabsWidthMedium { get; set; }
        public int TabsWidthLarge { get; set; }
        public int TabsWidthXLarge { get; set; }
    }

    public class MyTooltips
    {
        public Color TtBackColor { get; set; } = Color.FromRgb(90, 90, 90);    // #5A5A5A
        public Color TtFontColor { get; set; } = Color.FromRgb(255, 255, 255); // #FFFFFF
        public double TtFontSize { get; set; } = 12;
        public int TtBorderSize { get; set; } = 1;
        public int TtBorderRadius { get; set; } = 8;
        /// <summary>
        /// The view labels this value in milliseconds, so 1500 means 1.5 seconds.
        /// </summary>
        public int TooltipShowtimer { get; set; } = 1500;
    }

    public class HtmlReplacements
    {
    }
}
