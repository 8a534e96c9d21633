using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Text;

namespace ElnoLix.DL
{
    /// <summary>
    /// The SQLite provider creates no tables: on a database without them, this creates one table
    /// per entity set of the model (columns and keys as the model maps them), and the identity users' table.
    /// </summary>
    public class SchemaInitializer : IDatabaseInitializer<ElnoLixContext>
    {
        public void InitializeDatabase(ElnoLixContext context)
        {
            var workspace = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace;
            var container = workspace.GetItems<EntityContainer>(DataSpace.SSpace).Single();
            var existing = context.Database.SqlQuery<string>("SELECT name FROM sqlite_master WHERE type = 'table'").ToList();
            var sql = new StringBuilder();
            foreach (var set in container.EntitySets.Where(s => !existing.Contains(s.Table ?? s.Name)))
            {
                var keys = set.ElementType.KeyMembers.Select(k => k.Name).ToList();
                var columns = set.ElementType.Properties.Select(p =>
                    keys.Count == 1 && keys[0] == p.Name && p.IsStoreGeneratedIdentity
                        ? $"[{p.Name}] INTEGER PRIMARY KEY AUTOINCREMENT"
                        : $"[{p.Name}] {p.TypeName}{(p.Nullable ? "" : " NOT NULL")}").ToList();
                if (!columns.Any(c => c.Contains("PRIMARY KEY")))
                    columns.Add($"PRIMARY KEY ({string.Join(", ", keys.Select(k => $"[{k}]"))})");
                sql.AppendLine($"CREATE TABLE [{set.Table ?? set.Name}] ({string.Join(", ", columns)});");
            }
            // The sign-in's identity users, which the model doesn't map and the BL's SQL updates.
            if (!existing.Contains("AspNetUsers"))
                sql.AppendLine("CREATE TABLE [AspNetUsers] ([Id] nvarchar PRIMARY KEY, [Email] nvarchar, [UserName] nvarchar, [NormalizedEmail] nvarchar, [NormalizedUserName] nvarchar, [ConcurrencyStamp] nvarchar);");
            if (sql.Length > 0)
                context.Database.ExecuteSqlCommand(sql.ToString());
        }
    }
}
