namespace DataLayer.Models.Response.Invoice
{
    // A line of one invoice.
    public class Invoice_RepairComponent_GetById
    {
        public int invrepl_Id { get; set; }
        public string invrepl_refid { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public decimal? cost { get; set; }
        public decimal? quantity { get; set; }
    }
}
