/*
 * Holds a repair for listing in two field sets: inspection, trip, vehicle, service manager and
 * creator details with a nested Repair_all, and id, repairno, job_id, cost, dates, times and note
 * fields.
 */
namespace DataLayer.Models.Response.Repair
{
    // A repair in a list.
    public class Repair_GetAll
    {
        public int Inspec_Id { get; set; }
        /// <summary>
        /// vehicle_Id and vehicle_id are separate ints, since C# names are case-sensitive.
        /// </summary>
        public int vehicle_Id { get; set; }
        public string inspection_refid { get; set; }
        public string trip_refid { get; set; }
        public string trip_title { get; set; }
        public string vehicle_refid { get; set; }
        public string vehicle_name { get; set; }
        public string vehicle_image { get; set; }
        public string service_managername { get; set; }
        public string service_managerimage { get; set; }
        /// <summary>
        /// created_by and createdby are separate ints, and each reads 0 until set.
        /// </summary>
        public int created_by { get; set; }
        public string created_by_name { get; set; }
        public string created_by_image { get; set; }
        public string created_by_address { get; set; }
        public string InspectionStatus { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Repair_System is null until assigned.
        /// </summary>
        public Repair_all Repair_System { get; set; }
        public int id { get; set; }
        public string repairno { get; set; }
        public string job_id { get; set; }
        public int vehicle_id { get; set; }
        public string vehicle_number { get; set; }
        public int? privider_id { get; set; }
        /// <summary>
        /// cost is decimal?, so an unset cost stays null.
        /// </summary>
        public decimal? cost { get; set; }
        public DateTime? createDate { get; set; }
        /// <summary>
        /// startDate, startTime and endTime are strings, so their format is whatever the code that
        /// fills them writes.
        /// </summary>
        public string startDate { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        public int createdby { get; set; }
        public int repair_officer { get; set; }
        public string note { get; set; }
        public string image { get; set; }
        public string failed_Reason { get; set; }
    }
}
