namespace DataLayer.Models.Request.Invoices
{
    // Search, sort and page of the invoices sent to a user (PageSize -1: all).
    public class Invoice_Paging
    {
        public int user_Id { get; set; }
        public string SearchTerm { get; set; }
        public string SortBy { get; set; }
        public bool SortDescending { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}
