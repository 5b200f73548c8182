/*
 * Stores one labelled history entry of an invoice as an EF Core entity keyed by invlogs_Id.
 * invoice_Id is a non-nullable int with no navigation, so the link to Invoice_Creation is by value
 * only and each entry must carry one.
 */
using System.ComponentModel.DataAnnotations;
using DataLayer.Models.Enums;

namespace DataLayer.Models.Child.Invoice
{
    // A step in an invoice's history (company database).
    public class Invoice_Log
    {
        [Key]
        public int invlogs_Id { get; set; }
        public string invlogs_refid { get; set; }
        public int invoice_Id { get; set; }
        public string label { get; set; }
        public string description { get; set; }
        public Icons icons { get; set; }
        public bool is_Completed { get; set; }
        public DateTime? created_at { get; set; }
        public int? created_by { get; set; }
        public int mechanic_id { get; set; }
        public int? repair_id { get; set; }
        public Inovice_Status status { get; set; }
        public string comments { get; set; }
        public DateTime? Updatedon { get; set; }
        public bool Isdeleted { get; set; }
    }
}
