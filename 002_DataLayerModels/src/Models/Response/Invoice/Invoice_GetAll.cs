/*
 * Holds an invoice for listing in two field sets: snake_case invoice, repair, amount and service
 * manager fields, and InvoiceId, CustomerName, Status and contact fields.
 */
namespace DataLayer.Models.Response.Invoice
{
    // An invoice in a list.
    public class Invoice_GetAll
    {
        public int invoice_Id { get; set; }
        public string invoice_refid { get; set; }
        public string repair_refid { get; set; }
        public string repair_name { get; set; }
        public string repair_type { get; set; }
        public int? send_to { get; set; }
        public string bill_to { get; set; }
        public string send_to_name { get; set; }
        /// <summary>
        /// invoice_date and due_date are DateOnly?, holding a date with no time of day, or null.
        /// </summary>
        public DateOnly? invoice_date { get; set; }
        public DateOnly? due_date { get; set; }
        /// <summary>
        /// sub_amount, tax and total are decimal?, so unset amounts stay null rather than 0.
        /// </summary>
        public decimal? sub_amount { get; set; }
        public decimal? tax { get; set; }
        public string tax_type { get; set; }
        public decimal? total { get; set; }
        public string notes_term { get; set; }
        public string invoice_status { get; set; }
        public string service_manager_name { get; set; }
        public string service_manager_email { get; set; }
        public string service_manager_profile { get; set; }
        public int InvoiceId { get; set; }
        public string CustomerName { get; set; }
        public string Status { get; set; }
        public string email { get; set; }
        public string phone_number { get; set; }
        /// <summary>
        /// register_date is a string, not a date type, so its format is whatever the code that
        /// fills it writes.
        /// </summary>
        public string register_date { get; set; }
    }
}
