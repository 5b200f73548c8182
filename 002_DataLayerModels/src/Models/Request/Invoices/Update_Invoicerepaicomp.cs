/*
 * Names an existing invoice line by inv_repairid and gives its component text, amount and cost,
 * each optional.
 */
namespace DataLayer.Models.Request.Invoices
{
    // An invoice line's new values.
    public class Update_Invoicerepaicomp
    {
        public int inv_repairid { get; set; }
        public string component { get; set; }
        public decimal? amount { get; set; }
        public decimal? cost { get; set; }
    }
}
