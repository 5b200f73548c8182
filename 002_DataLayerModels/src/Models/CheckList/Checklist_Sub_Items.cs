/*
 * Defines a sub-item row under one Checklist_Items entry. Chk_Items_Id is the key behind its
 * navigation, which completes the master, item and sub-item chain.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.CheckList
{
    public class Checklist_Sub_Items
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Chk_Subitems_Id { get; set; }
        public int Chk_Items_Id { get; set; }

        // Navigation property to link sub-items with a checklist item
        [ForeignKey("Chk_Items_Id")]
        public Checklist_Items Checklist_Items { get; set; }
        public string Sub_Item { get; set; }
    }
}
