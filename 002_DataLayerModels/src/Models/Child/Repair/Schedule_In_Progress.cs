using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Repair
{
    // The progress schedule a repair reports (company database).
    public class Schedule_In_Progress
    {
        [Key]
        public int id { get; set; }
        public int repair_id { get; set; }
        public string repair_schedule_progress { get; set; }
    }
}
