/*
 * Adds an OrderBy overload to IQueryable that sorts by a property named at run time. It builds the
 * key selector as an expression tree so that a LINQ provider can translate it instead of running a
 * delegate in memory.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace ElnoLix.BL.Extensions
{
    public static class DBExtentions
    {
        public static IQueryable<TEntity> OrderBy<TEntity>(
            this IQueryable<TEntity> source,
            string orderByProperty,
            bool desc)
        {
            string command = desc ? "OrderByDescending" : "OrderBy";
            var type = typeof(TEntity);
            var parameter = Expression.Parameter(type, "p");
            // Each dot-separated segment becomes a member access on the previous one, so
            // "Customer.Name" yields p.Customer.Name. An unknown member name throws.
            var propertyAccess = orderByProperty
                .Split('.')
                .Aggregate<string, Expression>(parameter, Expression.PropertyOrField);
            var orderByExpression = Expression.Lambda(propertyAccess, parameter);
            var resultExpression = Expression.Call(typeof(Queryable), command, new Type[] { type, propertyAccess.Type },
                                                   source.Expression, Expression.Quote(orderByExpression));
            return source.Provider.CreateQuery<TEntity>(resultExpression);
        }
    }
}
