// Stand-in for SQL Server: the program's DbContext runs on SQLite through the System.Data.SQLite
// EF6 provider. App.config names this class in <entityFramework codeConfigurationType=...>, so the
// program's own code stays free of any provider.
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Reflection;

namespace SqlServerStandIn
{
    public class StandInConfiguration : DbConfiguration
    {
        public StandInConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            var services = (DbProviderServices) SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));
            SetProviderServices("System.Data.SQLite", services);
            SetProviderServices("System.Data.SQLite.EF6", services);
            SetProviderFactoryResolver(new ProviderFactoryResolver());
            SetDefaultConnectionFactory(new StandInConnectionFactory());
            // The database is made from schema.sql, never by EF: no initializer for any context.
            AddDependencyResolver(new NoDatabaseInitializerResolver());
            AddInterceptor(new TSqlInterceptor());
            StandInFunctions.Register();
            // SqlServer.DATEDIFF in the store model (LanlazoTouchEntities adds the IConventions it resolves).
            AddDependencyResolver(new SingletonDependencyResolver<System.Data.Entity.ModelConfiguration.Conventions.IConvention>(new StandInStoreFunctions()));
        }

        private class ProviderFactoryResolver : IDbProviderFactoryResolver
        {
            private static readonly PropertyInfo FactoryProperty =
                typeof(DbConnection).GetProperty("DbProviderFactory", BindingFlags.Instance | BindingFlags.NonPublic);

            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is SQLiteConnection)
                    return SQLiteFactory.Instance;
                return (DbProviderFactory) FactoryProperty.GetValue(connection);
            }
        }

        private class NoDatabaseInitializerResolver : IDbDependencyResolver
        {
            public object GetService(Type type, object key)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDatabaseInitializer<>))
                    return Activator.CreateInstance(typeof(NullDatabaseInitializer<>).MakeGenericType(type.GetGenericArguments()));
                return null;
            }

            public System.Collections.Generic.IEnumerable<object> GetServices(Type type, object key)
            {
                var service = GetService(type, key);
                return service == null ? new object[0] : new[] { service };
            }
        }
    }
}
