/*
 * Holds one line of an invoice as an EF Core entity keyed by inv_repairid. invoice_Id and
 * repcomponent_Id are plain ints with no navigation; amount, cost, quantity and total are nullable
 * decimals with no computed relation here.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Repair
{
    // An invoice line made from a repair component (company database).
    public class Invoice_repaircomponents
    {
        [Key]
        public int inv_repairid { get; set; }
        public string inv_repairRefid { get; set; }
        public string component { get; set; }
        public decimal? amount { get; set; }
        public decimal? cost { get; set; }
        public int invoice_Id { get; set; }
        public int invrepl_Id { get; set; }
        public int repcomponent_Id { get; set; }
        public decimal? quantity { get; set; }
        public decimal? total { get; set; }
    }
}
