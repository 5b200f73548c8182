namespace DataLayer.Models.Request.Checklist
{
    // Paging, search and sort of a list.
    public class QueryParameters
    {
        public string SearchTerm { get; set; }
        public string SortBy { get; set; }
        public bool SortDescending { get; set; }
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 10;
    }
}
