/*
 * Holds paging and search values in two naming styles, PageNumber/PageSize/SearchTerm and
 * pageNumber/page_size/search.
 */
namespace DataLayer.Models.Request.User
{
    // Paging, search and sort of a user list.
    public class User_GetallId
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public string SearchTerm { get; set; }
        public string SortColumn { get; set; }
        /// <summary>
        /// SortDescending defaults to false, so sorting is ascending unless it is set.
        /// </summary>
        public bool SortDescending { get; set; }
        public int Page { get; set; }
        /// <summary>
        /// pageNumber and PageNumber are separate properties, since C# names are case-sensitive.
        /// </summary>
        public int pageNumber { get; set; }
        public int page_size { get; set; }
        public string search { get; set; }
    }
}
