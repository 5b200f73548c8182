/*
 * Holds one invoice line: ids, title, description, component id and name, and decimal? cost,
 * quantity, amount and total.
 */
namespace DataLayer.Models.Response.Invoice
{
    // A line of one invoice.
    public class Invoice_RepairComponent_GetById
    {
        public int invrepl_Id { get; set; }
        public string invrepl_refid { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        /// <summary>
        /// cost and quantity are decimal?, so fractional quantities such as 1.5 can be held, and
        /// unset values stay null.
        /// </summary>
        public decimal? cost { get; set; }
        public decimal? quantity { get; set; }
        public int repair_component_id { get; set; }
        public string component_name { get; set; }
        public decimal? amount { get; set; }
        public decimal? total { get; set; }
    }
}
