using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Logs
{
    // One step of a trip's log (inspection started, checklist, inspection end ...).
    public class Trip_Logs
    {
        [Key]
        public int triplogs_Id { get; set; }
        public int? trip_id { get; set; }
        public string label { get; set; }
        public string description { get; set; }
        public Icons icons { get; set; }
        public bool is_Completed { get; set; }
        public DateTime? created_at { get; set; }
        public DateTime? updated_at { get; set; }
    }
}
