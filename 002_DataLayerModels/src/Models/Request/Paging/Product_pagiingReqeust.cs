namespace DataLayer.Models.Request.Paging
{
    // One page of a provider's products or quizzes, with search, filters and sort.
    public class Product_pagiingReqeust
    {
        public int courseadminid { get; set; }
        public string SearchTerm { get; set; }
        public string searchName { get; set; } = "";
        public string searchType { get; set; } = "";
        public string created_date { get; set; }
        public string status { get; set; }
        public string SortBy { get; set; }
        public bool SortDescending { get; set; }
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 10;
    }
}
