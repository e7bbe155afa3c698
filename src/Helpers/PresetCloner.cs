/*
 * Converts between ThemePreset and HtmlConfig field by field, in both directions. The section
 * names differ between the two models: Tooltips pairs with MyTooltips, and Flyout pairs with
 * FlyoutMenu. Each section of the result is a newly allocated object, so replacing a section on
 * one model never replaces it on the other. The property values themselves are assigned directly,
 * as they are.
 */
using AldeZa.Models;

namespace AldeZa.Helpers;

    /// <summary>
    /// A field added to any section model is dropped by both methods unless a matching line is
    /// added to each of them.
    /// </summary>
    public static class PresetCloner
{
    /// <summary>
    /// The preset's Name has no place in HtmlConfig and is lost here. Every section of the preset
    /// must be non-null, because each one is dereferenced for its values.
    /// </summary>
    public static HtmlConfig ToHtmlConfig(ThemePreset preset)
    {
        // Only the listed properties are carried over. Any other property of the new objects keeps
        // its default. Because the same assignments appear in both methods,
        // ToThemePreset(ToHtmlConfig(p), p.Name) reproduces every listed value of p.
        return new HtmlConfig
        {
            MainColors = new Main
            {
                PrimaryColor = preset.MainColors.PrimaryColor,
                SecondaryColor = preset.MainColors.SecondaryColor,
                AccentColor = preset.MainColors.AccentColor,
                AccentFontColor = preset.MainColors.AccentFontColor,
                FontColor = preset.MainColors.FontColor,
                LinkColor = preset.MainColors.LinkColor,
                LinkHoverColor = preset.MainColors.LinkHoverColor
            },
            Buttons = new Buttons
            {
                BtnNormalBckgColor = preset.Buttons.BtnNormalBckgColor,
                BtnNormalFontColor = preset.Buttons.BtnNormalFontColor,
                BtnHoverBckgColor = preset.Buttons.BtnHoverBckgColor,
                BtnHoverFontColor = preset.Buttons.BtnHoverFontColor,
                BtnBorderColor = preset.Buttons.BtnBorderColor,
                BtnBorderHoverColor = preset.Buttons.BtnBorderHoverColor,
                BtnBorderSize = preset.Buttons.BtnBorderSize,
                BtnBorderRadius = preset.Buttons.BtnBorderRadius
            },
            Forms = new Forms
            {
                FormBckgColor = preset.Forms.FormBckgColor,
                FormFontColor = preset.Forms.FormFontColor,
                FormColorBorder = preset.Forms.FormColorBorder,
                FormBorderSize = preset.Forms.FormBorderSize,
                FormBorderRadius = preset.Forms.FormBorderRadius
            },
            Loader = new LoaderSetup
            {
                LoaderOverayColor = preset.Loader.LoaderOverayColor,
                LoaderTextColor = preset.Loader.LoaderTextColor,
                LoaderFontSize = preset.Loader.LoaderFontSize
            },
            MyTooltips = new MyTooltips
            {
                TtBackColor = preset.Tooltips.TtBackColor,
                TtFontColor = preset.Tooltips.TtFontColor,
                TtFontSize = preset.Tooltips.TtFontSize,
                TtBorderSize = preset.Tooltips.TtBorderSize,
                TtBorderRadius = preset.Tooltips.TtBorderRadius,
                TooltipShowtimer = preset.Tooltips.TooltipShowtimer
            },
            FlyoutMenu = new FlyoutMenu
            {
                FlyoutBackColor = preset.Flyout.FlyoutBackColor,
                FlyoutCloseBtnColor = preset.Flyout.FlyoutCloseBtnColor,
                FlyoutRowImgCount = preset.Flyout.FlyoutRowImgCount,
                FlyoutImgBorderSize = preset.Flyout.FlyoutImgBorderSize,
                FlyoutImgBorderRadius = preset.Flyout.FlyoutImgBorderRadius,
                FlyoutImgAnimDuration = preset.Flyout.FlyoutImgAnimDuration,
                FlyoutImgAnimDelay = preset.Flyout.FlyoutImgAnimDelay
            }
        };
    }

    /// <summary>
    /// The name becomes the new preset's Name without any check, so null or empty passes through.
    /// Every section of html must be non-null.
    /// </summary>
    public static ThemePreset ToThemePreset(HtmlConfig html, string name)
    {
        // This mirrors ToHtmlConfig assignment for assignment, so a change to one method needs the
        // same change in the other to keep round trips lossless.
        return new ThemePreset
        {
            Name = name,
            MainColors = new Main
            {
                PrimaryColor = html.MainColors.PrimaryColor,
                SecondaryColor = html.MainColors.SecondaryColor,
                AccentColor = html.MainColors.AccentColor,
                AccentFontColor = html.MainColors.AccentFontColor,
                FontColor = html.MainColors.FontColor,
                LinkColor = html.MainColors.LinkColor,
                LinkHoverColor = html.MainColors.LinkHoverColor
            },
            Buttons = new Buttons
            {
                BtnNormalBckgColor = html.Buttons.BtnNormalBckgColor,
                BtnNormalFontColor = html.Buttons.BtnNormalFontColor,
                BtnHoverBckgColor = html.Buttons.BtnHoverBckgColor,
                BtnHoverFontColor = html.Buttons.BtnHoverFontColor,
                BtnBorderColor = html.Buttons.BtnBorderColor,
                BtnBorderHoverColor = html.Buttons.BtnBorderHoverColor,
                BtnBorderSize = html.Buttons.BtnBorderSize,
                BtnBorderRadius = html.Buttons.BtnBorderRadius
            },
            Forms = new Forms
            {
                FormBckgColor = html.Forms.FormBckgColor,
                FormFontColor = html.Forms.FormFontColor,
                FormColorBorder = html.Forms.FormColorBorder,
                FormBorderSize = html.Forms.FormBorderSize,
                FormBorderRadius = html.Forms.FormBorderRadius
            },
            Loader = new LoaderSetup
            {
                LoaderOverayColor = html.Loader.LoaderOverayColor,
                LoaderTextColor = html.Loader.LoaderTextColor,
                LoaderFontSize = html.Loader.LoaderFontSize
            },
            Tooltips = new MyTooltips
            {
                TtBackColor = html.MyTooltips.TtBackColor,
                TtFontColor = html.MyTooltips.TtFontColor,
                TtFontSize = html.MyTooltips.TtFontSize,
                TtBorderSize = html.MyTooltips.TtBorderSize,
                TtBorderRadius = html.MyTooltips.TtBorderRadius,
                TooltipShowtimer = html.MyTooltips.TooltipShowtimer
            },
            Flyout = new FlyoutMenu
            {
                FlyoutBackColor = html.FlyoutMenu.FlyoutBackColor,
                FlyoutCloseBtnColor = html.FlyoutMenu.FlyoutCloseBtnColor,
                FlyoutRowImgCount = html.FlyoutMenu.FlyoutRowImgCount,
                FlyoutImgBorderSize = html.FlyoutMenu.FlyoutImgBorderSize,
                FlyoutImgBorderRadius = html.FlyoutMenu.FlyoutImgBorderRadius,
                FlyoutImgAnimDuration = html.FlyoutMenu.FlyoutImgAnimDuration,
                FlyoutImgAnimDelay = html.FlyoutMenu.FlyoutImgAnimDelay
            }
        };
    }
}
