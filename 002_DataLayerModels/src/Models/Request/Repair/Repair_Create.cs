/*
 * Gathers what opening a repair needs: name, type, complaint, the RepairComponents_Create parts,
 * Repair_Checklist results, odometer, driver and officer comments and signatures, vehicle,
 * service, schedule and repair officer, plus FcmDevice_Create entries. Some facts have two
 * independent properties: user_id and userId, created_by (int?) and createdby (uint), failedreason
 * and failed_Reason. startTime and endTime are strings beside DateTime? dates, so no time parsing
 * happens here.
 */
using DataLayer.Models.Request.Fcm;

namespace DataLayer.Models.Request.Repair
{
    // A repair to open.
    public class Repair_Create
    {
        public string repair_name { get; set; }
        public int? type_of_repair { get; set; }
        public string complaint { get; set; }
        public int user_id { get; set; }
        public int inspection_id { get; set; }
        public List<RepairComponents_Create> components { get; set; }
        public int? created_by { get; set; }
        public int repairid { get; set; }
        public bool breakdown { get; set; }
        public int? tripid { get; set; }
        public List<Repair_Checklist> checklistcomponent { get; set; }
        public string odometer { get; set; }
        public string drivercomment { get; set; }
        public string driversign { get; set; }
        public string officercomment { get; set; }
        public string officersign { get; set; }
        public string failedreason { get; set; }
        public int userId { get; set; }
        public uint createdby { get; set; }
        public List<FcmDevice_Create> fcmDevice { get; set; }
        public string image { get; set; }
        public int vehicle_id { get; set; }
        public int? service_id { get; set; }
        public int? componentname_id { get; set; }
        public string failed_Reason { get; set; }
        public DateTime? createDate { get; set; }
        public DateTime? startDate { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        public int repair_officer { get; set; }
        public string note { get; set; }
    }
}
