// Stand-in for SQL Server: makes the SQLite connection for the program's connection string, and
// the database file itself, from schema.sql and demo-data.sql, when the file does not exist yet.
using System;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.IO;

namespace SqlServerStandIn
{
    public class StandInConnectionFactory : IDbConnectionFactory
    {
        private static readonly object CreateLock = new object();

        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            var connectionString = new SQLiteConnectionStringBuilder(nameOrConnectionString).ToString();
            // Unlike SQL Server, which needs an existing database, the first connection here
            // builds the database file from embedded schema.sql and demo-data.sql, writing a .new
            // file and moving it into place only after both scripts ran.
            EnsureDatabase(connectionString);
            return new SQLiteConnection(connectionString);
        }

        public static void EnsureDatabase(string connectionString)
        {
            string file = new SQLiteConnectionStringBuilder(connectionString).DataSource;
            file = file.Replace("|DataDirectory|",
                (AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory)
                .TrimEnd('/', '\\') + Path.DirectorySeparatorChar);
            lock (CreateLock)
            {
                if (File.Exists(file))
                    return;
                string temporary = file + ".new";
                File.Delete(temporary);
                using (var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = temporary }.ToString()))
                {
                    connection.Open();
                    foreach (string script in new[] { "schema.sql", "demo-data.sql" })
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText = ReadResource(script);
                            command.ExecuteNonQuery();
                        }
                }
                File.Move(temporary, file);
            }
        }

        private static string ReadResource(string name)
        {
            using (var stream = typeof(StandInConnectionFactory).Assembly.GetManifestResourceStream(name))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
