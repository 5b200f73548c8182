/*
 * Sets an invoice's status from the Inovice_Status enum, with rejection comments and a mechanic id
 * alongside.
 */
using DataLayer.Models.Enums;

namespace DataLayer.Models.Request.Invoices
{
    // An invoice's new status.
    public class Invoice_Status
    {
        public int invoiceid { get; set; }
        public Inovice_Status status { get; set; }
        public string rejection_comments { get; set; }
        public int mechanic_id { get; set; }
    }
}
