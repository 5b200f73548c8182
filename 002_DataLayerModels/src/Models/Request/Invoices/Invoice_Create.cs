/*
 * Binds an invoice's reference, repair, recipient, dates, money fields, status and uploaded
 * document, with IFormFile from ASP.NET Core and the Inovice_Status enum from
 * DataLayer.Models.Enums.
 */
using Microsoft.AspNetCore.Http;
using DataLayer.Models.Enums;

namespace DataLayer.Models.Request.Invoices
{
    // An invoice to create or edit, with its document.
    public class Invoice_Create
    {
        public string invoice_refid { get; set; }
        public int? repair_Id { get; set; }
        public int? send_to { get; set; }
        public string bill_to { get; set; }
        /// <summary>
        /// DateOnly holds a calendar date with no time of day.
        /// </summary>
        public DateOnly? invoice_date { get; set; }
        public DateOnly? due_date { get; set; }
        /// <summary>
        /// sub_amount, tax and total are separate fields; none is computed from the others here.
        /// </summary>
        public decimal? sub_amount { get; set; }
        public decimal? tax { get; set; }
        public string tax_type { get; set; }
        public decimal? total { get; set; }
        public string notes_term { get; set; }
        public IFormFile document { get; set; }
        public Inovice_Status? invoice_status { get; set; }
        public int? created_by { get; set; }
    }
}
