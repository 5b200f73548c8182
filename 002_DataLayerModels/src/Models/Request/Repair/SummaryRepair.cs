/*
 * Carries a completion message, an int status, a note, a uint creator and the FcmDevice_Create
 * devices for push messages; repair_id and id are two separate properties.
 */
using DataLayer.Models.Request.Fcm;

namespace DataLayer.Models.Request.Repair
{
    // A repair's completion or acknowledgement.
    public class SummaryRepair
    {
        public int repair_id { get; set; }
        public string completed_message { get; set; }
        public int id { get; set; }
        public int status { get; set; }
        public string note { get; set; }
        public uint createdby { get; set; }
        public List<FcmDevice_Create> fcmDevice { get; set; }
    }
}
