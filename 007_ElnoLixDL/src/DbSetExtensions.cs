using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace ElnoLix.DL
{
    public static class DbSetExtensions
    {
        /// <summary>
        /// Adds the entity unless a stored row already matches the predicate.
        /// </summary>
        public static void AddIfNotExists<T>(this DbSet<T> set, T entity, Expression<Func<T, bool>> predicate) where T : class
        {
            if (!set.Any(predicate))
                set.Add(entity);
        }
    }
}
