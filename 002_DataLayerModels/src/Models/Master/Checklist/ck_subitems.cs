/*
 * A sub-item of a checklist item, tied to it through item_id.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Checklist
{
    public class ck_subitems
    {
        [Key]
        public int sub_item_id { get; set; }
        /// <summary>
        /// Matches ck_items.item_id; the relationship is declared on ck_items.
        /// </summary>
        public int item_id { get; set; }
        public string ck_subitem_name { get; set; }
        public string ck_subitem_description { get; set; }
    }
}
