/*
 * Maps an invoice row as an EF Core entity with an optional link to the repair it bills. The
 * nullable repair_Id is the foreign key behind the Repair_System navigation, so an invoice can
 * exist without a repair. Amounts are decimal?, so a missing sub_amount, tax or total stays null
 * rather than becoming 0.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Enums;

namespace DataLayer.Models.Child.Invoice
{
    // An invoice for a repair (company database).
    public class Invoice_Creation
    {
        /// <summary>
        /// As an int key, invoice_Id is generated by EF Core's convention when a row is inserted.
        /// </summary>
        [Key]
        public int invoice_Id { get; set; }
        public string invoice_refid { get; set; }
        public int? repair_Id { get; set; }
        /// <summary>
        /// Ties the Repair_System navigation explicitly to repair_Id, which matches Repair_System's
        /// own key name.
        /// </summary>
        [ForeignKey(nameof(repair_Id))]
        public Repair_System Repair_System { get; set; }
        public int? send_to { get; set; }
        public string bill_to { get; set; }
        public DateOnly? invoice_date { get; set; }
        public DateOnly? due_date { get; set; }
        public decimal? sub_amount { get; set; }
        public decimal? tax { get; set; }
        public string tax_type { get; set; }
        public decimal? total { get; set; }
        public string notes_term { get; set; }
        public string document { get; set; }
        /// <summary>
        /// Nullable, so an invoice can be stored before any status is set.
        /// </summary>
        public Inovice_Status? invoice_status { get; set; }
        public string rejection_comments { get; set; }
        public string authorised_sign { get; set; }
        public string Repaircomponent_Ids { get; set; }
        public bool Isdeleted { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }
        public int? user_id { get; set; }
        public int cust_Id { get; set; }
        public string status { get; set; }
        public int? startingkm { get; set; }
        public int? endingkm { get; set; }
        public string invoice_mode { get; set; }
        public string type { get; set; }
    }
}
