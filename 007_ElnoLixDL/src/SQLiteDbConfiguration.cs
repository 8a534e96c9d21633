using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Reflection;

namespace ElnoLix.DL
{
    /// <summary>
    /// EF6 set-up for SQLite, found by EF in the context's assembly. Registers the provider for both
    /// invariant names, and a factory resolver that works under Mono, whose DbProviderServices
    /// default answers null for a connection's factory.
    /// </summary>
    public class SQLiteDbConfiguration : DbConfiguration
    {
        public SQLiteDbConfiguration()
        {
            var services = (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", services);
            SetProviderServices("System.Data.SQLite.EF6", services);
            SetProviderFactoryResolver(new FactoryResolver());
            SetDatabaseInitializer(new SchemaInitializer());
            SQLiteDateFunctions.Register();
        }

        private class FactoryResolver : IDbProviderFactoryResolver
        {
            private static readonly PropertyInfo FactoryProperty = typeof(DbConnection)
                .GetProperty("DbProviderFactory", BindingFlags.Instance | BindingFlags.NonPublic);

            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is SQLiteConnection)
                    return SQLiteFactory.Instance;
                if (connection is EntityConnection)
                    return EntityProviderFactory.Instance;
                return (DbProviderFactory)FactoryProperty.GetValue(connection);
            }
        }
    }
}
