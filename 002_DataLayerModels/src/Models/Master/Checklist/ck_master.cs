using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Master.Checklist
{
    // A checklist template: its items and their sub-items make an own driver's inspection.
    public class ck_master
    {
        [Key]
        public int ck_id { get; set; }
        public string ck_title { get; set; }
        public string ck_description { get; set; }
        public string ck_master_icon { get; set; }
        [ForeignKey("ck_id")]
        public ICollection<ck_items> items { get; set; }
    }
}
