namespace DataLayer.Models.QueryParameters
{
    // Search, sort and page of invoices (PageSize -1: all).
    public class request_queryParameters
    {
        public string SearchTerm { get; set; }
        public string SortBy { get; set; }
        public bool SortDescending { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}
