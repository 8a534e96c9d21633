// Stands in for Z.EntityFramework.Extensions (paid bulk operations): BulkInsert, BulkUpdate and BulkDelete write the
// given entities at once through EF6's own change tracking and SaveChanges. The extension methods are in no
// namespace, so callers without the using find them too. With InsertKeepIdentity the given keys are kept where the
// model does not let the database generate them.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Linq;
using Z.EntityFramework.Extensions;

public static class DbContextBulkExtensions
{
    public static void BulkInsert<T>(this DbContext context, IEnumerable<T> entities) where T : class
        => BulkInsert(context, entities, null);

    public static void BulkInsert<T>(this DbContext context, IEnumerable<T> entities, Action<BulkOperation<T>> options) where T : class
    {
        options?.Invoke(new BulkOperation<T>());
        Save(context, entities, EntityState.Added);
    }

    public static void BulkUpdate<T>(this DbContext context, IEnumerable<T> entities) where T : class
        => Save(context, entities, EntityState.Modified);

    public static void BulkDelete<T>(this DbContext context, IEnumerable<T> entities) where T : class
        => Save(context, entities, EntityState.Deleted);

    private static void Save<T>(DbContext context, IEnumerable<T> entities, EntityState state) where T : class
    {
        var list = entities.ToList();
        if (list.Count == 0)
            return;
        foreach (var entity in list)
        {
            try
            {
                context.Entry((object)entity).State = state;
            }
            catch (InvalidOperationException) when (state != EntityState.Added)
            {
                // Like the real bulk operations, an entity that another context tracks is written too: through its row here.
                var workspace = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace;
                var keys = workspace.GetItems<EntityType>(DataSpace.OSpace).Single(t => t.FullName == typeof(T).FullName).KeyMembers;
                var row = context.Set<T>().Find(keys.Select(k => typeof(T).GetProperty(k.Name).GetValue(entity)).ToArray());
                if (state == EntityState.Deleted)
                    context.Set<T>().Remove(row);
                else
                    context.Entry(row).CurrentValues.SetValues(entity);
            }
        }
        context.SaveChanges();
    }
}

namespace Z.EntityFramework.Extensions
{
    public class BulkOperation<T>
    {
        public bool InsertKeepIdentity { get; set; }
    }
}
