using DataLayer.Models.Enums;

namespace DataLayer.Models.Child.Repair
{
    // A log step to add to a repair.
    public class Add_Repair
    {
        public int repair_id { get; set; }
        public string label { get; set; }
        public string description { get; set; }
        public Icons icons { get; set; }
        public bool is_Completed { get; set; }
        public int? created_by { get; set; }
    }
}
