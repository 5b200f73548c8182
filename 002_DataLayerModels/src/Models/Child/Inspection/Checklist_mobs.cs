using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Inspection
{
    // A checklist answered from the mobile app (categ_answered / items / subchecklist_answered JSON).
    public class Checklist_mobs
    {
        [Key]
        public int id { get; set; }
        public string inspection_refid { get; set; }
        public string checklist_jsonanswer { get; set; }
    }
}
