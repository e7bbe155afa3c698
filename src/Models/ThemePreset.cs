/*
 * Defines named color and sizing themes as ThemePreset objects and collects six built-in ones into
 * a dictionary keyed by display name. Each preset is built once, when the type is first used, by
 * an object initializer. The initializer fills six setting groups with colors parsed by Avalonia's
 * Color.Parse and with plain numbers. Callers look a preset up in Presets by name and read its
 * groups. The presets are static, shared and mutable, so a change made to one is seen by every
 * later lookup.
 */
using System.Collections.Generic;
using Avalonia.Media;

namespace AldeZa.Models;

/// <summary>
/// The six preset fields and the Presets dictionary are static initializers, and C# runs them in
/// the order they are written. This means the presets exist before the dictionary that lists them
/// is built; moving the dictionary above them would fill it with nulls. A duplicate key in the
/// dictionary initializer would throw while the type is being set up. Marking the fields readonly
/// fixes only the references, so the preset objects themselves can still be edited through their
/// public setters.
/// </summary>
public class ThemePreset
{
    /// <summary>
    /// In every built-in preset this text is identical to its key in Presets, so looking a preset
    /// up by its own Name finds it. The dictionary uses the default string comparer, so the match
    /// is ordinal and case-sensitive. For example, "Cyan" finds CyanTheme, but "cyan" finds
    /// nothing.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Every group starts as a fresh empty object, so a ThemePreset created with new() and no
    /// initializer has no null groups; a caller can still assign null through a setter. In all six
    /// presets LinkColor equals AccentColor, while LinkHoverColor varies. Color.Parse throws on
    /// text it cannot read. Because it runs inside static initializers, such a failure appears as
    /// an exception on the first use of ThemePreset, not at the faulty line.
    /// </summary>
    public Main MainColors { get; set; } = new();
    /// <summary>
    /// BtnBorderSize is 1 only in White/Gray and Cyan and 0 in the other four presets.
    /// BtnBorderRadius is 0 everywhere except Cyan, which uses 6. Each preset sets all six button
    /// colors explicitly, with the hover border color given separately from the hover background
    /// and font.
    /// </summary>
    public Buttons Buttons { get; set; } = new();
    /// <summary>
    /// FormBorderSize is 1 and FormBorderRadius is 0 in all six presets; only the three form colors
    /// differ. Orange/Black and OliveGreen/Dark share identical form settings, as do White/Gray,
    /// Cyan and Blue.
    /// </summary>
    public Forms Forms { get; set; } = new();
    /// <summary>
    /// Every preset uses the same LoaderTextColor and a LoaderFontSize of 5. The overlay color is
    /// written in rgba() form, where the last figure is the alpha. Turquoise/Dark Blue sets a more
    /// opaque overlay at 0.85, and the other five use 0.4.
    /// </summary>
    public LoaderSetup Loader { get; set; } = new();
    /// <summary>
    /// TtBackColor, with an alpha of 0.6, TtFontSize, TtBorderSize and TtBorderRadius are the same
    /// in all presets. Only TtFontColor is set per preset. It equals the preset's FontColor in
    /// Turquoise/Dark Blue, Orange/Black, Cyan and Blue, while OliveGreen/Dark and White/Gray use a
    /// different value.
    /// </summary>
    public MyTooltips Tooltips { get; set; } = new();
    /// <summary>
    /// All six presets give the flyout identical values. The background is rgba(0,0,0,0), whose
    /// zero alpha makes it fully transparent. The close button color is the same in each, with four
    /// images per row, image border size 0, radius 50, and animation values 600 and 200. Changing a
    /// flyout default across the built-ins means editing six matching blocks, and Presets holds
    /// references to these same objects, not copies.
    /// </summary>
    public FlyoutMenu Flyout { get; set; } = new();

    // ── Preset: Turquoise / Dark Blue ─────────────────────────────────────────
    public static readonly ThemePreset TurquoiseDarkBlue = new()
    {
        Name       = "Turquoise/Dark Blue",
        MainColors = new Main
        {
            PrimaryColor     = Color.Parse("#131723"),
            SecondaryColor   = Color.Parse("#202639"),
            AccentColor      = Color.Parse("#40E0D0"),
            AccentFontColor  = Color.Parse("#0A0C15"),
            FontColor        = Color.Parse("#FFFFFF"),
            LinkColor        = Color.Parse("#40E0D0"),
            LinkHoverColor   = Color.Parse("#FFFFFF"),
        },
        Buttons = new Buttons
        {
            BtnNormalBckgColor  = Color.Parse("#3A4463"),
            BtnNormalFontColor  = Color.Parse("#40E0D0"),
            BtnHoverBckgColor   = Color.Parse("#40E0D0"),
            BtnHoverFontColor   = Color.Parse("#3A4463"),
            BtnBorderColor      = Color.Parse("#40E0D0"),
            BtnBorderHoverColor = Color.Parse("#20C8B7"),
            BtnBorderSize       = 0,
            BtnBorderRadius     = 0,
        },
        Forms = new Forms
        {
            FormBckgColor   = Color.Parse("#131723"),
            FormFontColor   = Color.Parse("#BEBEBE"),
            FormColorBorder = Color.Parse("#3A4463"),
            FormBorderSize  = 1,
            FormBorderRadius = 0,
        },
        Loader = new LoaderSetup
        {
            LoaderOverayColor = Color.Parse("rgba(0, 0, 0, 0.85)"),
            LoaderTextColor   = Color.Parse("#FFFFFF"),
            LoaderFontSize    = 5,
        },
        Tooltips = new MyTooltips
        {
            TtBackColor    = Color.Parse("rgba(0,0,0,0.6)"),
            TtFontColor    = Color.Parse("#FFFFFF"),
            TtFontSize     = 1,
            TtBorderSize   = 0,
            TtBorderRadius = 0,
        },
        Flyout = new FlyoutMenu
        {
            FlyoutBackColor    = Color.Parse("rgba(0,0,0,0)"),
            FlyoutCloseBtnColor = Color.Parse("#FF0000"),
            FlyoutRowImgCount  = 4,
            FlyoutImgBorderSize  = 0,
            FlyoutImgBorderRadius = 50,
            FlyoutImgAnimDuration = 600,
            FlyoutImgAnimDelay    = 200,
        },
    };

    // ── Preset: Orange / Black ────────────────────────────────────────────────
    public static readonly ThemePreset OrangeBlack = new()
    {
        Name       = "Orange/Black",
        MainColors = new Main
        {
            PrimaryColor    = Color.Parse("#000000"),
            SecondaryColor  = Color.Parse("#111111"),
            AccentColor     = Color.Parse("#FFB400"),
            AccentFontColor = Color.Parse("#232323"),
            FontColor       = Color.Parse("#E2E2E2"),
            LinkColor       = Color.Parse("#FFB400"),
            LinkHoverColor  = Color.Parse("#E2E2E2"),
        },
        Buttons = new Buttons
        {
            BtnNormalBckgColor  = Color.Parse("#000000"),
            BtnNormalFontColor  = Color.Parse("#C0C0C0"),
            BtnHoverBckgColor   = Color.Parse("#FFB400"),
            BtnHoverFontColor   = Color.Parse("#FFFFFF"),
            BtnBorderColor      = Color.Parse("#C0C0C0"),
            BtnBorderHoverColor = Color.Parse("#000000"),
            BtnBorderSize       = 0,
            BtnBorderRadius     = 0,
        },
        Forms = new Forms
        {
            FormBckgColor   = Color.Parse("#383838"),
            FormFontColor   = Color.Parse("#FFFFFF"),
            FormColorBorder = Color.Parse("#525252"),
            FormBorderSize  = 1,
            FormBorderRadius = 0,
        },
        Loader = new LoaderSetup
        {
            LoaderOverayColor = Color.Parse("rgba(0, 0, 0, 0.4)"),
            LoaderTextColor   = Color.Parse("#FFFFFF"),
            LoaderFontSize    = 5,
        },
        Tooltips = new MyTooltips
        {
            TtBackColor    = Color.Parse("rgba(0,0,0,0.6)"),
            TtFontColor    = Color.Parse("#E2E2E2"),
            TtFontSize     = 1,
            TtBorderSize   = 0,
            TtBorderRadius = 0,
        },
        Flyout = new FlyoutMenu
        {
            FlyoutBackColor    = Color.Parse("rgba(0,0,0,0)"),
            FlyoutCloseBtnColor = Color.Parse("#FF0000"),
            FlyoutRowImgCount  = 4,
            FlyoutImgBorderSize  = 0,
            FlyoutImgBorderRadius = 50,
            FlyoutImgAnimDuration = 600,
            FlyoutImgAnimDelay    = 200,
        },
    };

    // ── Preset: OliveGreen / Dark ─────────────────────────────────────────────
    public static readonly ThemePreset OliveGreenDark = new()
    {
        Name       = "OliveGreen/Dark",
        MainColors = new Main
        {
            PrimaryColor    = Color.Parse("#0A0A0A"),
            SecondaryColor  = Color.Parse("#141414"),
            AccentColor     = Color.Parse("#98976E"),
            AccentFontColor = Color.Parse("#1E1E1E"),
            FontColor       = Color.Parse("#E2E2E2"),
            LinkColor       = Color.Parse("#98976E"),
            LinkHoverColor  = Color.Parse("#E2E2E2"),
        },
        Buttons = new Buttons
        {
            BtnNormalBckgColor  = Color.Parse("#BAB99E"),
            BtnNormalFontColor  = Color.Parse("#3a3232"),
            BtnHoverBckgColor   = Color.Parse("#98976E"),
            BtnHoverFontColor   = Color.Parse("#FFFFFF"),
            BtnBorderColor      = Color.Parse("#C0C0C0"),
            BtnBorderHoverColor = Color.Parse("#0A0A0A"),
            BtnBorderSize       = 0,
            BtnBorderRadius     = 0,
        },
        Forms = new Forms
        {
            FormBckgColor   = Color.Parse("#383838"),
            FormFontColor   = Color.Parse("#FFFFFF"),
            FormColorBorder = Color.Parse("#525252"),
            FormBorderSize  = 1,
            FormBorderRadius = 0,
        },
        Loader = new LoaderSetup
        {
            LoaderOverayColor = Color.Parse("rgba(0, 0, 0, 0.4)"),
            LoaderTextColor   = Color.Parse("#FFFFFF"),
            LoaderFontSize    = 5,
        },
        Tooltips = new MyTooltips
        {
            TtBackColor    = Color.Parse("rgba(0,0,0,0.6)"),
            TtFontColor    = Color.Parse("#40e0d0"),
            TtFontSize     = 1,
            TtBorderSize   = 0,
            TtBorderRadius = 0,
        },
        Flyout = new FlyoutMenu
        {
            FlyoutBackColor    = Color.Parse("rgba(0,0,0,0)"),
            FlyoutCloseBtnColor = Color.Parse("#FF0000"),
            FlyoutRowImgCount  = 4,
            FlyoutImgBorderSize  = 0,
            FlyoutImgBorderRadius = 50,
            FlyoutImgAnimDuration = 600,
            FlyoutImgAnimDelay    = 200,
        },
    };

    // ── Preset: White / Gray ──────────────────────────────────────────────────
    public static readonly ThemePreset WhiteGray = new()
    {
        Name       = "White/Gray",
        MainColors = new Main
        {
            PrimaryColor    = Color.Parse("#FFFFFF"),
            SecondaryColor  = Color.Parse("#F5F5F5"),
            AccentColor     = Color.Parse("#282828"),
            AccentFontColor = Color.Parse("#D9D9D9"),
            FontColor       = Color.Parse("#A1A1A1"),
            LinkColor       = Color.Parse("#282828"),
            LinkHoverColor  = Color.Parse("#0A0C15"),
        },
        Buttons = new Buttons
        {
            BtnNormalBckgColor  = Color.Parse("#FFFFFF"),
            BtnNormalFontColor  = Color.Parse("#282828"),
            BtnHoverBckgColor   = Color.Parse("#8C8C8C"),
            BtnHoverFontColor   = Color.Parse("#FFFFFF"),
            BtnBorderColor      = Color.Parse("#E2E2E2"),
            BtnBorderHoverColor = Color.Parse("#E2E2E2"),
            BtnBorderSize       = 1,
            BtnBorderRadius     = 0,
        },
        Forms = new Forms
        {
            FormBckgColor   = Color.Parse("#FFFFFF"),
            FormFontColor   = Color.Parse("#383838"),
            FormColorBorder = Color.Parse("#C0C0C0"),
            FormBorderSize  = 1,
            FormBorderRadius = 0,
        },
        Loader = new LoaderSetup
        {
            LoaderOverayColor = Color.Parse("rgba(0, 0, 0, 0.4)"),
            LoaderTextColor   = Color.Parse("#FFFFFF"),
            LoaderFontSize    = 5,
        },
        Tooltips = new MyTooltips
        {
            TtBackColor    = Color.Parse("rgba(0,0,0,0.6)"),
            TtFontColor    = Color.Parse("#252525"),
            TtFontSize     = 1,
            TtBorderSize   = 0,
            TtBorderRadius = 0,
        },
        Flyout = new FlyoutMenu
        {
            FlyoutBackColor    = Color.Parse("rgba(0,0,0,0)"),
            FlyoutCloseBtnColor = Color.Parse("#FF0000"),
            FlyoutRowImgCount  = 4,
            FlyoutImgBorderSize  = 0,
            FlyoutImgBorderRadius = 50,
            FlyoutImgAnimDuration = 600,
            FlyoutImgAnimDelay    = 200,
        },
    };

    // ── Preset: Cyan ─────────────────────────────────────────────────────────
    public static readonly ThemePreset CyanTheme = new()
    {
        Name       = "Cyan",
        MainColors = new Main
        {
            PrimaryColor    = Color.Parse("#FFFFFF"),
            SecondaryColor  = Color.Parse("#F5F5F5"),
            AccentColor     = Color.Parse("#31BBCE"),
            AccentFontColor = Color.Parse("#252525"),
            FontColor       = Color.Parse("#252525"),
            LinkColor       = Color.Parse("#31BBCE"),
            LinkHoverColor  = Color.Parse("#0A0C15"),
        },
        Buttons = new Buttons
        {
            BtnNormalBckgColor  = Color.Parse("#96DDE7"),
            BtnNormalFontColor  = Color.Parse("#FFFFFF"),
            BtnHoverBckgColor   = Color.Parse("#6DCEDC"),
            BtnHoverFontColor   = Color.Parse("#FFFFFF"),
            BtnBorderColor      = Color.Parse("#96DDE7"),
            BtnBorderHoverColor = Color.Parse("#96DDE7"),
            BtnBorderSize       = 1,
            BtnBorderRadius     = 6,
        },
        Forms = new Forms
        {
            FormBckgColor   = Color.Parse("#FFFFFF"),
            FormFontColor   = Color.Parse("#383838"),
            FormColorBorder = Color.Parse("#C0C0C0"),
            FormBorderSize  = 1,
            FormBorderRadius = 0,
        },
        Loader = new LoaderSetup
        {
            LoaderOverayColor = Color.Parse("rgba(0, 0, 0, 0.4)"),
            LoaderTextColor   = Color.Parse("#FFFFFF"),
            LoaderFontSize    = 5,
        },
        Tooltips = new MyTooltips
        {
            TtBackColor    = Color.Parse("rgba(0,0,0,0.6)"),
            TtFontColor    = Color.Parse("#252525"),
            TtFontSize     = 1,
            TtBorderSize   = 0,
            TtBorderRadius = 0,
        },
        Flyout = new FlyoutMenu
        {
            FlyoutBackColor    = Color.Parse("rgba(0,0,0,0)"),
            FlyoutCloseBtnColor = Color.Parse("#FF0000"),
            FlyoutRowImgCount  = 4,
            FlyoutImgBorderSize  = 0,
            FlyoutImgBorderRadius = 50,
            FlyoutImgAnimDuration = 600,
            FlyoutImgAnimDelay    = 200,
        },
    };

    // ── Preset: Blue ──────────────────────────────────────────────────────────
    public static readonly ThemePreset BlueTheme = new()
    {
        Name       = "Blue",
        MainColors = new Main
        {
            PrimaryColor    = Color.Parse("#FFFFFF"),
            SecondaryColor  = Color.Parse("#F5F5F5"),
            AccentColor     = Color.Parse("#004E8C"),
            AccentFontColor = Color.Parse("#D9D9D9"),
            FontColor       = Color.Parse("#383838"),
            LinkColor       = Color.Parse("#004E8C"),
            LinkHoverColor  = Color.Parse("#004E8C"),
        },
        Buttons = new Buttons
        {
            BtnNormalBckgColor  = Color.Parse("#0078d4"),
            BtnNormalFontColor  = Color.Parse("#E8E8E8"),
            BtnHoverBckgColor   = Color.Parse("#005FA4"),
            BtnHoverFontColor   = Color.Parse("#FFFFFF"),
            BtnBorderColor      = Color.Parse("#0078d4"),
            BtnBorderHoverColor = Color.Parse("#0078d4"),
            BtnBorderSize       = 0,
            BtnBorderRadius     = 0,
        },
        Forms = new Forms
        {
            FormBckgColor   = Color.Parse("#FFFFFF"),
            FormFontColor   = Color.Parse("#383838"),
            FormColorBorder = Color.Parse("#C0C0C0"),
            FormBorderSize  = 1,
            FormBorderRadius = 0,
        },
        Loader = new LoaderSetup
        {
            LoaderOverayColor = Color.Parse("rgba(0, 0, 0, 0.4)"),
            LoaderTextColor   = Color.Parse("#FFFFFF"),
            LoaderFontSize    = 5,
        },
        Tooltips = new MyTooltips
        {
            TtBackColor    = Color.Parse("rgba(0,0,0,0.6)"),
            TtFontColor    = Color.Parse("#383838"),
            TtFontSize     = 1,
            TtBorderSize   = 0,
            TtBorderRadius = 0,
        },
        Flyout = new FlyoutMenu
        {
            FlyoutBackColor    = Color.Parse("rgba(0,0,0,0)"),
            FlyoutCloseBtnColor = Color.Parse("#FF0000"),
            FlyoutRowImgCount  = 4,
            FlyoutImgBorderSize  = 0,
            FlyoutImgBorderRadius = 50,
            FlyoutImgAnimDuration = 600,
            FlyoutImgAnimDelay    = 200,
        },
    };

    // ── All presets in order ──────────────────────────────────────────────────
    public static readonly Dictionary<string, ThemePreset> Presets = new()
    {
        { "Turquoise/Dark Blue", TurquoiseDarkBlue },
        { "Orange/Black",        OrangeBlack },
        { "OliveGreen/Dark",     OliveGreenDark },
        { "White/Gray",          WhiteGray },
        { "Cyan",                CyanTheme },
        { "Blue",                BlueTheme },
    };
}
