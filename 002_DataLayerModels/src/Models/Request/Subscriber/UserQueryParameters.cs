namespace DataLayer.Models.Request.Subscriber
{
    // A provider's subscribers: search, sort and page (PageSize -1 for all).
    public class UserQueryParameters
    {
        public int CourseAdminId { get; set; }
        public string SearchTerm { get; set; }
        public string SortBy { get; set; }
        public bool SortDescending { get; set; }
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 10;
    }
}
