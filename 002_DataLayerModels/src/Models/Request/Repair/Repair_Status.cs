/*
 * Carries a stage change: the target RepairStatus, a message and a nullable acknowledgement for
 * each of the troubleshoot, order, arrival and test-start steps, a completion message whose
 * is_acknowledged is a plain bool, schedule progress text, who and when, and the devices for push
 * messages. repair_id, repairid and id are three separate properties, and repair_status sits
 * beside an int status; nothing links them.
 */
using DataLayer.Models.Enum;
using DataLayer.Models.Request.Fcm;

namespace DataLayer.Models.Request.Repair
{
    // A repair's move to another stage.
    public class Repair_Status
    {
        public int repair_id { get; set; }
        public int repairid { get; set; }
        public int? id { get; set; }
        public RepairStatus repair_status { get; set; }
        public string troubleshoot_message { get; set; }
        public bool? troubleshoot_acknowledge { get; set; }
        public string troubleshoot_step { get; set; }
        public string order_message { get; set; }
        public bool? order_acknowledge { get; set; }
        public string arrival_message { get; set; }
        public bool? arrival_acknowledge { get; set; }
        public string teststart_message { get; set; }
        public bool? teststart_acknowledge { get; set; }
        public string completed_message { get; set; }
        public bool is_acknowledged { get; set; }
        public string repair_schedule_progress { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }
        public int vehicle_id { get; set; }
        public int? service_id { get; set; }
        public int status { get; set; }
        public string note { get; set; }
        public uint createdby { get; set; }
        public List<FcmDevice_Create> fcmDevice { get; set; }
    }
}
