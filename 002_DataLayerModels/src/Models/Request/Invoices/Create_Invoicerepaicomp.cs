/*
 * amount, cost and quantity are nullable decimals, so a line may leave any of them unset; nothing
 * here multiplies or totals them.
 */
namespace DataLayer.Models.Request.Invoices
{
    // An invoice line to add.
    public class Create_Invoicerepaicomp
    {
        public string component { get; set; }
        public decimal? amount { get; set; }
        public decimal? cost { get; set; }
        public int invoice_Id { get; set; }
        public int repcomponent_Id { get; set; }
        public decimal? quantity { get; set; }
    }
}
