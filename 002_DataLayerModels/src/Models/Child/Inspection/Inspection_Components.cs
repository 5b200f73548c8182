/*
 * One checklist component row of a company database, with its category, name and a numeric
 * Repair_Status.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Inspection
{
    // A checklist component of an inspection (company database).
    public class Inspection_Components
    {
        [Key]
        public int id { get; set; }
        public int Inspection_id { get; set; }
        public string Category { get; set; }
        public string ComponentName { get; set; }
        public int Repair_Status { get; set; }
    }
}
