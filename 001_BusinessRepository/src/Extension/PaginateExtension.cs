using DataLayer.Models.Request.Paging;

namespace EntityFrameworkPaginateCore.Extension
{
    // Takes the page a paging request asks for; a PageSize of -1 keeps every row.
    public static class PaginateExtension
    {
        public static IQueryable<T> Paginate<T>(this IQueryable<T> query, Product_pagiingReqeust queryParameters)
        {
            if (queryParameters.PageSize == -1)
            {
                return query;
            }
            return query
                .Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize)
                .Take(queryParameters.PageSize);
        }
    }
}
