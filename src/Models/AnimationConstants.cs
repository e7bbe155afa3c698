/*
 * Maps easing names to CSS cubic-bezier timing-function strings, so a chosen name can be turned
 * into a value a CSS animation accepts.
 */
using System.Collections.Generic;

namespace AldeZa.Models;

/// <summary>
/// Holds only static lookup data; the dictionary is built once when the class is first used.
/// </summary>
public static class AnimationConstants
{
    /// <summary>
    /// Lookups use the default ordinal comparer, so keys are case-sensitive: "EaseInSine" finds
    /// nothing. The "Select Easing" entry carries the same curve as easeInSine, so looking up that
    /// entry still returns a usable string. The Back curves have y control values below 0 or above
    /// 1 (for example -0.56 and 1.56), which make the motion overshoot its start or end.
    /// </summary>
    public static readonly Dictionary<string, string> EasingTypes = new()
    {
        { "Select Easing", "cubic-bezier(0.12, 0, 0.39, 0)" },
        { "easeInSine", "cubic-bezier(0.12, 0, 0.39, 0)" },
        { "easeOutSine", "cubic-bezier(0.61, 1, 0.88, 1)" },
        { "easeInOutSine", "cubic-bezier(0.37, 0, 0.63, 1)" },
        { "easeInQuad", "cubic-bezier(0.11, 0, 0.5, 0)" },
        { "easeOutQuad", "cubic-bezier(0.5, 1, 0.89, 1)" },
        { "easeInOutQuad", "cubic-bezier(0.45, 0, 0.55, 1)" },
        { "easeInCubic", "cubic-bezier(0.32, 0, 0.67, 0)" },
        { "easeOutCubic", "cubic-bezier(0.33, 1, 0.68, 1)" },
        { "easeInOutCubic", "cubic-bezier(0.65, 0, 0.35, 1)" },
        { "easeInQuart", "cubic-bezier(0.5, 0, 0.75, 0)" },
        { "easeOutQuart", "cubic-bezier(0.25, 1, 0.5, 1)" },
        { "easeInOutQuart", "cubic-bezier(0.76, 0, 0.24, 1)" },
        { "easeInQuint", "cubic-bezier(0.64, 0, 0.78, 0)" },
        { "easeOutQuint", "cubic-bezier(0.22, 1, 0.36, 1)" },
        { "easeInOutQuint", "cubic-bezier(0.83, 0, 0.17, 1)" },
        { "easeInExpo", "cubic-bezier(0.7, 0, 0.84, 0)" },
        { "easeOutExpo", "cubic-bezier(0.16, 1, 0.3, 1)" },
        { "easeInOutExpo", "cubic-bezier(0.87, 0, 0.13, 1)" },
        { "easeInCirc", "cubic-bezier(0.55, 0, 1, 0.45)" },
        { "easeOutCirc", "cubic-bezier(0, 0.55, 0.45, 1)" },
        { "easeInOutCirc", "cubic-bezier(0.85, 0, 0.15, 1)" },
        { "easeInBack", "cubic-bezier(0.36, 0, 0.66, -0.56)" },
        { "easeOutBack", "cubic-bezier(0.34, 1.56, 0.64, 1)" },
        { "easeInOutBack", "cubic-bezier(0.68, -0.6, 0.32, 1.6)" },
        { "ease", "cubic-bezier(0.25, 0.1, 0.25, 1)" }, // CSS standard ease
        { "easeIn", "cubic-bezier(0.42, 0, 1, 1)" },    // CSS ease-in
        { "easeOut", "cubic-bezier(0, 0, 0.58, 1)" },   // CSS ease-out
        { "easeInOut", "cubic-bezier(0.42, 0, 0.58, 1)" },// CSS ease-in-out
        { "linear", "cubic-bezier(0, 0, 1, 1)" }// CSS linear
    };
}
