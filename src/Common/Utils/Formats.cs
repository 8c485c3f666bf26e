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

        public static string RemoveSpaces(this string value)
        {
            return value?.Replace(" ", "");
        }
    }
}
