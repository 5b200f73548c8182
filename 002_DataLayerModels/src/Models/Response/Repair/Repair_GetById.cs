/*
 * Holds one repair as flat properties with no logic: the repair's ids, name, status and dates, and
 * the matching details of its vehicle, inspection, driver and service manager. It also carries
 * four issue counts and two component lists of different shapes. Nothing is initialised, so unset
 * strings and lists stay null, not empty, and unset numbers stay 0.
 */
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Enum;

namespace DataLayer.Models.Response.Repair
{
    // One repair with its vehicle, inspection and components.
    public class Repair_GetById
    {
        public int Inspec_Id { get; set; }
        public string repair_refid { get; set; }
        /// <summary>
        /// vehicle_Id and vehicle_id further down are two separate properties, because C# names are
        /// case-sensitive. Each one must be set on its own; filling one leaves the other at 0.
        /// </summary>
        public int vehicle_Id { get; set; }
        public string inspection_refid { get; set; }
        public string vehicle_refid { get; set; }
        public string vehicle_number { get; set; }
        public string vehicle_name { get; set; }
        public string vehicle_image { get; set; }
        public string service_managername { get; set; }
        public string service_managerimage { get; set; }
        public string service_managersignature { get; set; }
        public string InspectionStatus { get; set; }
        public string status { get; set; }
        public string repair_name { get; set; }
        public string repair_description { get; set; }
        /// <summary>
        /// Null, not the enum's first member, when no repair status is set. The start and end dates
        /// below are likewise null when absent.
        /// </summary>
        public RepairStatus? repair_status { get; set; }
        public DateOnly? repair_startdate { get; set; }
        public DateOnly? repair_enddate { get; set; }
        public bool is_acknowledged { get; set; }
        public string completed_message { get; set; }
        public List<RepairComponents> repairComponents { get; set; }
        public int NoIssuesCount { get; set; }
        public int MinorCount { get; set; }
        public int MajorCount { get; set; }
        public int EmptyCount { get; set; }
        public int id { get; set; }
        public string image { get; set; }
        public int vehicle_id { get; set; }
        public string vehiclename { get; set; }
        public int driver_id { get; set; }
        public string drivername { get; set; }
        public int inspection_id { get; set; }
        public int? service_id { get; set; }
        public string service_name { get; set; }
        public int? componentname_id { get; set; }
        public string failed_Reason { get; set; }
        public DateTime? createDate { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        public DateTime startDate { get; set; }
        public int createdby { get; set; }
        public int repair_officer { get; set; }
        public List<Repair_catgorylist> repair_Components { get; set; }
    }
}
