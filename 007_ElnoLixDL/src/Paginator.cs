/*
 * Everything runs in the constructor: the query is narrowed by the predicate and each filter,
 * counted, ordered and read for one page, so the properties are fixed once built. Filters and the
 * sort key are built as expression trees on the IQueryable, so the provider translates them
 * instead of running them in memory. Property names used in filters and orderBy must exist on T.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace ElnoLix.DL
{
    /// <summary>
    /// One page of a query: filtered by property (a string property matches on contains, any other
    /// on equality), ordered by the named property (Id when none is named) and cut to the page.
    /// </summary>
    public class Paginator<T>
    {
        public Paginator(ElnoLixContext context, int page, int numberOfItems, string orderBy, OrderDirection orderDirection,
            Dictionary<string, object> filters, Expression<Func<T, bool>> predicate, IQueryable<T> query)
        {
            // The predicate is applied first, then each filter, and every Where adds an AND.
            if (predicate != null)
                query = query.Where(predicate);
            // A null dictionary means no filters.
            foreach (var filter in filters ?? new Dictionary<string, object>())
                query = query.Where(FilterExpression(filter.Key, filter.Value));

            // Pages below 1 become 1; there is no upper bound, so a page past the end gives an
            // empty Items.
            Page = Math.Max(page, 1);
            NumberOfItems = numberOfItems;
            // Counts the filtered rows before paging, as a query of its own.
            TotalItems = query.Count();
            // Ceiling division: 25 items at 10 per page give (25 + 9) / 10 = 3 pages; no items
            // give 0; numberOfItems of 0 or less reports 1 page.
            TotalPages = numberOfItems > 0 ? (TotalItems + numberOfItems - 1) / numberOfItems : 1;
            // Skip needs a fixed order to give stable pages; without orderBy the Id property is
            // used, which T must have.
            var ordered = Order(query, string.IsNullOrEmpty(orderBy) ? "Id" : orderBy, orderDirection);
            // Page 3 at 10 per page skips 20 and takes 10; ToList runs the query here.
            Items = ordered.Skip((Page - 1) * numberOfItems).Take(numberOfItems).ToList();
        }

        public int Page { get; }
        public int NumberOfItems { get; }
        public int TotalItems { get; }
        public int TotalPages { get; }
        public List<T> Items { get; }

        private static Expression<Func<T, bool>> FilterExpression(string name, object value)
        {
            var item = Expression.Parameter(typeof(T), "x");
            // Expression.Property throws ArgumentException when T has no property of that name.
            var property = Expression.Property(item, name);
            Expression body;
            if (property.Type == typeof(string))
            {
                // Convert.ToString turns a null value into the empty string and a number into its
                // text, so 12 matches "A12B".
                body = Expression.Call(property, typeof(string).GetMethod("Contains", new[] { typeof(string) }),
                    Expression.Constant(Convert.ToString(value)));
            }
            else
            {
                // Nullable properties are unwrapped so the value converts to the underlying type;
                // the constant keeps the property's own type so Equal compares matching types.
                var type = Nullable.GetUnderlyingType(property.Type) ?? property.Type;
                // Enums come from their integer value, Guids from their text, anything else
                // through ChangeType, e.g. "7" to an int; a null value on a non-nullable property
                // makes Expression.Constant throw.
                var converted = value == null ? null
                    : type.IsEnum ? Enum.ToObject(type, Convert.ToInt32(value))
                    : type == typeof(Guid) ? Guid.Parse(value.ToString())
                    : Convert.ChangeType(value, type);
                body = Expression.Equal(property, Expression.Constant(converted, property.Type));
            }
            return Expression.Lambda<Func<T, bool>>(body, item);
        }

        private static IQueryable<T> Order(IQueryable<T> query, string name, OrderDirection orderDirection)
        {
            var item = Expression.Parameter(typeof(T), "x");
            var property = Expression.Property(item, name);
            var method = orderDirection == OrderDirection.Ascending ? "OrderBy" : "OrderByDescending";
            // Calls Queryable.OrderBy<T, TKey> or OrderByDescending with the property's type as
            // key; Quote keeps the lambda as an expression so the provider can translate it.
            var call = Expression.Call(typeof(Queryable), method, new[] { typeof(T), property.Type },
                query.Expression, Expression.Quote(Expression.Lambda(property, item)));
            // CreateQuery only builds the ordered query; nothing runs until the page is read.
            return query.Provider.CreateQuery<T>(call);
        }
    }
}
