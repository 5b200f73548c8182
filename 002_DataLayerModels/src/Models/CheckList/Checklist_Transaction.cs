/*
 * Records a checked flag for one sub-item, tied to a user and a truck. The row stores the keys of
 * the master, item and sub-item next to their navigation properties. Transaction_Id is a plain
 * column separate from the Chk_Tran_Id primary key, and TransactionSummary carries a count per
 * TransactionId. TruckDbContext exposes this class as checklist_mas_transaction and also
 * configures the user link in code.
 */
using DataLayer.Models.Authentication.User;
using DataLayer.Models.Truck;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.CheckList
{
    public class Checklist_Transaction
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Chk_Tran_Id { get; set; }
        /// <summary>
        /// Transaction_Id has no attribute or constraint here, so more than one row may hold the
        /// same value.
        /// </summary>
        public int Transaction_Id { get; set; }

        public int UserId { get; set; }

        // Navigation property
        [ForeignKey("UserId")]
        public ApplicationUser ApplicationUser { get; set; }

        public int TruckId { get; set; }

        // Navigation property
        [ForeignKey("TruckId")]
        public Truck_Details Truck { get; set; }


        /// <summary>
        /// Each checklist key is a non-nullable int, so EF Core treats every one of these links as
        /// required.
        /// </summary>
        public int Chk_Master_Id { get; set; }

        // Navigation property
        [ForeignKey("Chk_Master_Id")]
        public Checklist_Master Checklist_Master { get; set; }

        public int Chk_Items_Id { get; set; }

        // Navigation property
        [ForeignKey("Chk_Items_Id")]
        public Checklist_Items Checklist_Items { get; set; }

        public int Chk_Subitems_Id { get; set; }

        // Navigation property
        [ForeignKey("Chk_Subitems_Id")]
        public Checklist_Sub_Items Checklist_Sub_Items { get; set; }

        public bool ISChecked { get; set; }
        /// <summary>
        /// Trans_CreatedOn is nullable, while Trans_CreatedBy is an int that defaults to 0.
        /// </summary>
        public DateTime ? Trans_CreatedOn { get; set; }
        public int Trans_CreatedBy { get; set; }
    }
}
