/*
 * Formats doubles with invariant culture, so decimals use a dot everywhere.
 */
using System.Globalization;

namespace AldeZa.Helpers;

public static class DoubleExtensions
{

    public static string DtoJs(this double d)
    {
        return d.ToString(CultureInfo.InvariantCulture);
    }
}
