using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Reflection;

namespace ElnoLix.DL
{
    /// <summary>
    /// EF6 set-up for SQLite, found by EF in the context's assembly. Registers the provider for both
    /// invariant names, and a factory resolver that works under Mono, whose DbProviderServices
    /// default answers null for a connection's factory, and query trees rewritten where the provider
    /// translates them wrongly.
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
            AddInterceptor(new QueryInterceptor());
        }

        private class QueryInterceptor : IDbCommandTreeInterceptor
        {
            public void TreeCreated(DbCommandTreeInterceptionContext interceptionContext)
            {
                if (interceptionContext.Result is DbQueryCommandTree tree && tree.DataSpace == DataSpace.SSpace)
                    interceptionContext.Result = new DbQueryCommandTree(tree.MetadataWorkspace, tree.DataSpace,
                        tree.Query.Accept(new QueryRewriter()), true, tree.UseDatabaseNullSemantics);
            }
        }

        /// <summary>
        /// The provider drops the cast of a number to text (ToString()): concatenated with '', the
        /// value becomes text. It writes the SQL-side DateTime.UtcNow as STRFTIME's 'now', 'utc',
        /// which shifts UTC by the machine's offset: SQLite's 'now' (DateTime.Now's translation) is UTC.
        /// </summary>
        private class QueryRewriter : DefaultExpressionVisitor
        {
            private static bool IsText(TypeUsage type) => (type.EdmType as PrimitiveType)?.PrimitiveTypeKind == PrimitiveTypeKind.String;

            public override DbExpression Visit(DbCastExpression expression) =>
                IsText(expression.ResultType) && !IsText(expression.Argument.ResultType)
                    ? base.Visit(expression).Concat(DbExpression.FromString("")) : base.Visit(expression);

            public override DbExpression Visit(DbFunctionExpression expression) =>
                expression.Function.FullName == "Edm.CurrentUtcDateTime" ? EdmFunctions.CurrentDateTime() : base.Visit(expression);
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
