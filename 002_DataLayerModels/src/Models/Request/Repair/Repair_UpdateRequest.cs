/*
 * Carries a repair's replacement values: name, complaint, RepairStatus, completion message and
 * acknowledgement, vehicle, privider_id and inspection ids, cost, dates with string start and end
 * times, service, failure reason, note and officer. repair_id, repairid and id are three unrelated
 * int properties, each 0 when not sent, so a reader must pick which one identifies the repair.
 */
using DataLayer.Models.Enum;

namespace DataLayer.Models.Request.Repair
{
    // A repair's new values.
    public class Repair_UpdateRequest
    {
        public int repair_id { get; set; }
        public string repair_name { get; set; }
        public string complaint { get; set; }
        public RepairStatus status { get; set; }
        public string completed_message { get; set; }
        public bool is_acknowledged { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }
        public int id { get; set; }
        public int repairid { get; set; }
        public int vehicle_id { get; set; }
        public int? privider_id { get; set; }
        public int inspection_id { get; set; }
        public decimal? cost { get; set; }
        public DateTime? createDate { get; set; }
        public DateTime? startDate { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        public int? service_id { get; set; }
        public string failed_Reason { get; set; }
        public string note { get; set; }
        public int userId { get; set; }
        public int repair_officer { get; set; }
    }
}
