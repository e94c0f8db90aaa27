// Stand-in for the maker's shared framework (GALREVAN.Framework), written for this project:
// the request user, paging models, id and mapping helpers.
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using AutoMapper;

namespace GALREVAN.Framework.Business
{
    public static class QueryUtils
    {
        /// <summary>
        /// Turns "-Name,Type" into "Name desc,Type asc".
        /// </summary>
        public static string FormatSortInput(this string sort)
        {
            if (string.IsNullOrWhiteSpace(sort))
            {
                return string.Empty;
            }
            return string.Join(",", sort.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(x => x.StartsWith('-') ? $"{x[1..]} desc" : $"{x.TrimStart('+')} asc"));
        }
    }

    /// <summary>
    /// The user a request acts for.
    /// </summary>
    public class RequestUser
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
    }
}

namespace GALREVAN.Framework.Common
{
    /// <summary>
    /// Paging, sorting and text search input of a list query.
    /// </summary>
    public class PaginationRequest
    {
        public int? CurrentPage { get; set; }
        public int? PageSize { get; set; }
        /// <summary>
        /// Comma-separated field names, each with a leading "-" for descending.
        /// </summary>
        public string Sort { get; set; }
        public string FullTextSearch { get; set; }
        public List<string> ListTextSearch { get; set; }
        public IEnumerable<Guid> ListId { get; set; }
    }

    /// <summary>
    /// One page of a list, with the total count of the whole list.
    /// </summary>
    public class Pagination<T>
    {
        public Pagination(int totalRecords, int currentPage, int pageSize)
        {
            TotalRecords = totalRecords;
            CurrentPage = currentPage;
            PageSize = pageSize;
            Content = new List<T>();
        }

        public Pagination(IEnumerable<T> content, int totalRecords, int currentPage, int pageSize)
            : this(totalRecords, currentPage, pageSize)
        {
            Content = content;
        }

        public IEnumerable<T> Content { get; set; }
        public int TotalRecords { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }

    public static class GuidUtils
    {
        /// <summary>
        /// The same text always gives the same Guid (the MD5 hash of its UTF-8 bytes).
        /// </summary>
        public static Guid GenerateGuidFromString(string text)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }
    }

    public static class LinqExtensions
    {
        /// <summary>
        /// Runs the selector on each item in turn (one at a time, as a DbContext needs).
        /// </summary>
        public static async Task<IEnumerable<TResult>> SelectAsync<T, TResult>(this IEnumerable<T> source, Func<T, Task<TResult>> selector)
        {
            var result = new List<TResult>();
            foreach (var item in source)
            {
                result.Add(await selector(item));
            }
            return result;
        }
    }

    public static class AutoMapperUtils
    {
        private static readonly ConcurrentDictionary<(Type, Type), IMapper> Mappers = new();

        /// <summary>
        /// Copies the members of the same name onto a new TDestination; null gives default.
        /// </summary>
        public static TDestination AutoMap<TSource, TDestination>(this TSource source)
        {
            if (source == null)
            {
                return default;
            }
            var mapper = Mappers.GetOrAdd((typeof(TSource), typeof(TDestination)), _ =>
                new MapperConfiguration(cfg => cfg.CreateMap<TSource, TDestination>(MemberList.None)).CreateMapper());
            return mapper.Map<TSource, TDestination>(source);
        }

        public static IMappingExpression<TSource, TDestination> Ignore<TSource, TDestination, TMember>(
            this IMappingExpression<TSource, TDestination> expression, Expression<Func<TDestination, TMember>> member)
        {
            return expression.ForMember(member, options => options.Ignore());
        }
    }
}
