using System.ComponentModel.DataAnnotations;
using DataLayer.Models.Enum;

namespace DataLayer.Models.Child.Repair
{
    // A repair in the company database.
    public class Repair_System
    {
        [Key]
        public int repair_id { get; set; }
        public RepairStatus repair_status { get; set; }
        public DateTime? created_at { get; set; }
    }
}
