/*
 * Holds one invoice with its nullable status enum, repair component ids, totals, startingkm and
 * endingkm values, and three lists of component lines.
 */
using DataLayer.Models.Enums;

namespace DataLayer.Models.Response.Invoice
{
    // One invoice with its lines and totals.
    public class Invoice_GetById
    {
        public int invoice_Id { get; set; }
        public string invoice_refid { get; set; }
        public string fleet_manager_name { get; set; }
        public DateTime? issue_date { get; set; }
        public string repair_refid { get; set; }
        /// <summary>
        /// invoice_status uses the Inovice_Status enum and is nullable, so it may be absent.
        /// </summary>
        public Inovice_Status? invoice_status { get; set; }
        public List<int> repaircomponentids { get; set; }
        /// <summary>
        /// grandtotal and total_price are non-nullable decimals and read 0 when unset, while Total
        /// is decimal? and reads null.
        /// </summary>
        public decimal grandtotal { get; set; }
        public decimal total_price { get; set; }
        /// <summary>
        /// The three line lists share the Invoice_RepairComponent_GetById type and are each null
        /// until assigned.
        /// </summary>
        public List<Invoice_RepairComponent_GetById> invoice_repairComponents { get; set; }
        public int? startingkm { get; set; }
        public int? endingkm { get; set; }
        public decimal? Total { get; set; }
        public DateOnly? invoicedate { get; set; }
        public string mechanic_name { get; set; }
        public string invoice_mode { get; set; }
        public string type { get; set; }
        public List<Invoice_RepairComponent_GetById> RepairComponentList { get; set; }
        public List<Invoice_RepairComponent_GetById> RepairComponent { get; set; }
    }
}
