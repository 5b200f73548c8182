/*
 * Defines a checklist item row that belongs to one Checklist_Master. The ForeignKey attribute
 * makes Chk_Master_Id the column behind the ChecklistMaster reference.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.CheckList
{
    public class Checklist_Items
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Chk_Items_Id { get; set; }

        public int Chk_Master_Id { get; set; }

        // Navigation property to link items with a master checklist
        [ForeignKey("Chk_Master_Id")]
        public Checklist_Master ChecklistMaster { get; set; }
        /// <summary>
        /// Checklist_Item holds an int, not text.
        /// </summary>
        public int Checklist_Item { get; set; }
    }
}
