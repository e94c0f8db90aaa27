// Stand-in for the maker's shared framework (GALREVAN.Framework), written for this project:
// paging and sorting of an IQueryable.
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Framework.Common
{
    public static class PagingExtensions
    {
        /// <summary>
        /// One page of the query, sorted by a FormatSortInput string when one is given.
        /// </summary>
        public static async Task<Pagination<T>> GetPagedAsync<T>(this IQueryable<T> query, int currentPage, int pageSize, string sort)
        {
            var total = await query.CountAsync();
            var content = await ApplySort(query, sort).Skip((currentPage - 1) * pageSize).Take(pageSize).ToListAsync();
            return new Pagination<T>(content, total, currentPage, pageSize);
        }

        /// <summary>
        /// Like GetPagedAsync, but the page holds only the entities' Id values.
        /// </summary>
        public static async Task<Pagination<Guid>> GetIdsPagedAsync<T>(this IQueryable<T> query, int currentPage, int pageSize, string sort)
        {
            var total = await query.CountAsync();
            var content = await ApplySort(query, sort).Skip((currentPage - 1) * pageSize).Take(pageSize)
                .Select(x => EF.Property<Guid>(x, "Id")).ToListAsync();
            return new Pagination<Guid>(content, total, currentPage, pageSize);
        }

        private static IQueryable<T> ApplySort<T>(IQueryable<T> query, string sort)
        {
            if (string.IsNullOrWhiteSpace(sort))
            {
                return query;
            }
            var first = true;
            foreach (var part in sort.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var words = part.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var descending = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                var parameter = Expression.Parameter(typeof(T), "x");
                var key = Expression.Lambda(Expression.PropertyOrField(parameter, words[0]), parameter);
                var method = (first ? "OrderBy" : "ThenBy") + (descending ? "Descending" : string.Empty);
                query = query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method,
                    new[] { typeof(T), key.ReturnType }, query.Expression, Expression.Quote(key)));
                first = false;
            }
            return query;
        }
    }
}
