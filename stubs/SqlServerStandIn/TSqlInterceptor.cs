// Stand-in for SQL Server: rewrites the T-SQL that the program sends and SQLite does not know.
// The program's SQL stays as written; only what reaches SQLite changes. SQLite has no row locks:
// a row that another session holds locked is a row of STANDIN_LOCKS, which WITH(READPAST) skips.
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public class TSqlInterceptor : DbCommandInterceptor
    {
        private static readonly Regex IsolationLevel =
            new Regex(@"SET\s+TRANSACTION\s+ISOLATION\s+LEVEL\s+\w+(\s+\w+)?\s*;?", RegexOptions.IgnoreCase);
        private static readonly Regex NoLock =
            new Regex(@"\s+WITH\s*\(\s*NOLOCK\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex ReadPast =
            new Regex(@"\b([\w.]+)\s+(\w+)\s+WITH\s*\(\s*READPAST\s*\)", RegexOptions.IgnoreCase);

        public static string Translate(string sql)
        {
            string translated = NoLock.Replace(IsolationLevel.Replace(sql, ""), "");
            translated = ReadPast.Replace(translated,
                "(SELECT * FROM $1 WHERE ID NOT IN (SELECT RECORD_ID FROM STANDIN_LOCKS WHERE TABLE_NAME = '$1')) $2").Trim();
            return translated.Length == 0 ? "SELECT 0" : translated;
        }

        public override void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            command.CommandText = Translate(command.CommandText);
        }

        public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            command.CommandText = Translate(command.CommandText);
        }

        public override void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            command.CommandText = Translate(command.CommandText);
        }
    }
}
