/*
 * Stores one timed entry in a trip's log as an EF Core entity keyed by triplogs_Id. trip_id is
 * nullable and has no navigation, so an entry can be stored without a trip. Coordinates are
 * strings, so no numeric range is enforced here.
 */
using System.ComponentModel.DataAnnotations;
using DataLayer.Models.Enums;

namespace DataLayer.Models.Child.Logs
{
    // A step in a trip's log (company database): inspection started, checklist, inspection end, breakdown ...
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
        public string event_type { get; set; }
        public DateTime? event_time { get; set; }
        public TripLogStatus? status { get; set; }
        public string remarks { get; set; }
        public string current_latitude { get; set; }
        public string current_longitude { get; set; }
    }
}
