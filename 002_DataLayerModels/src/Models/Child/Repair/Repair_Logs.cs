/*
 * Records one entry in a repair's history as an EF Core entity keyed by repairlogs_Id. Beside the
 * label and icon, it holds a nullable timestamp for each stage and an integer fromstatus/tostatus
 * pair that records a status change.
 */
using System.ComponentModel.DataAnnotations;
using DataLayer.Models.Enums;

namespace DataLayer.Models.Child.Repair
{
    // A step in a repair's history (company database).
    public class Repair_Logs
    {
        [Key]
        public int repairlogs_Id { get; set; }
        public string repairlogs_refid { get; set; }
        public int repair_id { get; set; }
        public string label { get; set; }
        public string description { get; set; }
        public Icons icons { get; set; }
        public bool is_Completed { get; set; }
        public DateTime? created_at { get; set; }
        public int? created_by { get; set; }
        public DateTime? troubleshoot_started_at { get; set; }
        public DateTime? open_at { get; set; }
        public DateTime? started_at { get; set; }
        public DateTime? spareparts_ordered_at { get; set; }
        public DateTime? spareparts_received_at { get; set; }
        public DateTime? testrun_started_at { get; set; }
        public DateTime? finished_at { get; set; }
        public DateTime? downtime_end_at { get; set; }
        public int repairid { get; set; }
        public int fromstatus { get; set; }
        public int tostatus { get; set; }
        public int userid { get; set; }
        public DateTime? logdate { get; set; }
        /// <summary>
        /// New instances start as true, so a row inserted without setting this field is active;
        /// rows read back by EF take the stored value instead.
        /// </summary>
        public bool is_active { get; set; } = true;
    }
}
