/*
 * Carries an invoice's id with the same header fields as Invoice_Create, plus updated_by and a
 * list of line edits; invoice_Id is a plain int, so it defaults to 0 when not sent.
 */
using Microsoft.AspNetCore.Http;
using DataLayer.Models.Enums;

namespace DataLayer.Models.Request.Invoices
{
    // An invoice's new values and lines.
    public class Invoice_Update
    {
        public int invoice_Id { get; set; }
        public int? repair_Id { get; set; }
        public int? send_to { get; set; }
        public string bill_to { get; set; }
        public DateOnly? invoice_date { get; set; }
        public DateOnly? due_date { get; set; }
        public decimal? sub_amount { get; set; }
        public decimal? tax { get; set; }
        public string tax_type { get; set; }
        public decimal? total { get; set; }
        public string notes_term { get; set; }
        public IFormFile document { get; set; }
        public Inovice_Status? invoice_status { get; set; }
        public int? updated_by { get; set; }
        /// <summary>
        /// Each entry names its line by inv_repairid; the list may be null or empty.
        /// </summary>
        public List<Update_Invoicerepaicomp> components { get; set; }
    }
}
