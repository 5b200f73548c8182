/*
 * A checklist item under a ck_master, found by ck_id, that owns its sub-items.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Master.Checklist
{
    public class ck_items
    {
        [Key]
        public int item_id { get; set; }
        public int ck_id { get; set; }
        public string ck_item_name { get; set; }
        public string ck_item_icon { get; set; }
        /// <summary>
        /// Names the sub-items' own item_id as the key that links them to this item.
        /// </summary>
        [ForeignKey("item_id")]
        public ICollection<ck_subitems> subitem { get; set; }
    }
}
