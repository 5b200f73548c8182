/*
 * Pairs paging and sort fields with a user id, a services string and from/to date strings;
 * SearchTerm and searchTerm are two distinct properties, as are PageNumber and PageIndex.
 */
namespace DataLayer.Models.Request.Company
{
    // Search and page of repairs by service or user.
    public class CompanyRequestservice
    {
        public string SearchTerm { get; set; }
        public string SortBy { get; set; }
        public bool SortDescending { get; set; }
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 10;
        public int user_id { get; set; }
        public string searchTerm { get; set; }
        public int PageIndex { get; set; }
        public string services { get; set; }
        public string fromdate { get; set; }
        public string todate { get; set; }
    }
}
