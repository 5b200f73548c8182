/*
 * Holds a breakdown report as an EF Core entity keyed by id: where and when it happened, its
 * urgency, the issue, and driver and officer remarks and signatures. Pairs of columns with
 * near-identical names sit side by side: nullable trip_id, vc_id, user_id, created_by and
 * created_at beside tripid, vehicleid, driverid, createdby and createdate.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Repair
{
    // A breakdown reported for a trip or a vehicle (company database).
    public class Breakdown_Reason
    {
        [Key]
        public int id { get; set; }
        public int? trip_id { get; set; }
        public int? vc_id { get; set; }
        public int? user_id { get; set; }
        public DateTime? datetime { get; set; }
        public string location { get; set; }
        public string type_of_repair { get; set; }
        public string urgency { get; set; }
        public string impact_on_operation { get; set; }
        public string special_instruction { get; set; }
        public string issue_description { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string reason_Comments { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
        /// <summary>
        /// vehicleid, driverid, status, createdby and createdate have no '?', so when they are not
        /// set they hold 0 or DateTime.MinValue.
        /// </summary>
        public int vehicleid { get; set; }
        public int driverid { get; set; }
        public int? tripid { get; set; }
        public string odometer { get; set; }
        public string drivercomment { get; set; }
        public string driversign { get; set; }
        public string officercomment { get; set; }
        public string officersign { get; set; }
        public string failedreason { get; set; }
        public int status { get; set; }
        public int createdby { get; set; }
        public DateTime createdate { get; set; }
    }
}
