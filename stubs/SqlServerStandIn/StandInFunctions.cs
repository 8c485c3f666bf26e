// Stand-in for SQL Server: the SQL Server functions that EF's queries call, as SQLite functions.
using System;
using System.Data.SQLite;
using System.Globalization;

namespace SqlServerStandIn
{
    public static class StandInFunctions
    {
        private static bool registered;

        public static void Register()
        {
            if (registered)
                return;
            SQLiteFunction.RegisterFunction(typeof(BigCount));
            SQLiteFunction.RegisterFunction(typeof(DateDiff));
            registered = true;
        }

        /// <summary>COUNT_BIG: the number of non-null values, as EF asks for OData's $count.</summary>
        [SQLiteFunction(Name = "BigCount", Arguments = 1, FuncType = FunctionType.Aggregate)]
        public class BigCount : SQLiteFunction
        {
            public override void Step(object[] args, int stepNumber, ref object contextData)
            {
                long count = contextData == null ? 0 : (long) contextData;
                contextData = args[0] == null || args[0] is DBNull ? count : count + 1;
            }

            public override object Final(object contextData)
            {
                return contextData == null ? 0L : (long) contextData;
            }
        }

        /// <summary>DATEDIFF(datepart, start, end): the number of datepart boundaries crossed.</summary>
        [SQLiteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
        public class DateDiff : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[1] == null || args[1] is DBNull || args[2] == null || args[2] is DBNull)
                    return null;
                DateTime start = ToDate(args[1]), end = ToDate(args[2]);
                switch (Convert.ToString(args[0]).Trim('\'', '"').ToLowerInvariant())
                {
                    case "year": case "yy": case "yyyy":
                        // Results come back as long, where SQL Server's DATEDIFF returns int and
                        // fails on overflow.
                        return (long) (end.Year - start.Year);
                    case "month": case "mm": case "m":
                        return (long) ((end.Year - start.Year) * 12 + end.Month - start.Month);
                    case "day": case "dd": case "d":
                        return (long) (end.Date - start.Date).TotalDays;
                    case "hour": case "hh":
                        return (long) (Truncate(end, TimeSpan.TicksPerHour) - Truncate(start, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour;
                    case "minute": case "mi": case "n":
                        return (long) (Truncate(end, TimeSpan.TicksPerMinute) - Truncate(start, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute;
                    case "second": case "ss": case "s":
                        return (long) (Truncate(end, TimeSpan.TicksPerSecond) - Truncate(start, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond;
                    // Dateparts that SQL Server's DATEDIFF accepts but that are not listed above,
                    // such as week, quarter, dayofyear or millisecond, throw here.
                    default:
                        throw new ArgumentException("DATEDIFF datepart not supported: " + args[0]);
                }
            }

            private static long Truncate(DateTime date, long unit)
            {
                return date.Ticks - date.Ticks % unit;
            }

            private static DateTime ToDate(object value)
            {
                return value is DateTime date ? date : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
        }
    }
}
