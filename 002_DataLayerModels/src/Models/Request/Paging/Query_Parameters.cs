namespace DataLayer.Models.Request.Paging
{
    // Search, sort and page of a list (PageSize -1: all).
    public class Query_Parameters
    {
        public string SearchTerm { get; set; }
        public string SortBy { get; set; }
        public bool SortDescending { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}
