using System;
using System.Globalization;

namespace Common.Utils
{
    public static class Formats
    {
        public const string DateWithMilliseconds = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>The date as it reads in the given format, parsed back (drops what the format leaves out).</summary>
        public static DateTime FormatDate(this DateTime date, string format)
        {
            return DateTime.ParseExact(date.ToString(format, CultureInfo.InvariantCulture), format, CultureInfo.InvariantCulture);
        }

        /// <summary>The value rounded to the given number of decimals.</summary>
        public static decimal FormatDecimal(this decimal value, int decimals = 2)
        {
            return Math.Round(value, decimals);
        }

        /// <summary>A number as text with a fixed number of decimals ("12.5" -> "12.50"); text that is no number is returned as it is.</summary>
        public static string FormatDecimalString(this string value, uint decimals = 2)
        {
            if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d))
                return d.ToString("F" + decimals, CultureInfo.InvariantCulture);
            return value;
        }

        public static string RemoveSpaces(this string value)
        {
            return value?.Replace(" ", "");
        }
    }
}
