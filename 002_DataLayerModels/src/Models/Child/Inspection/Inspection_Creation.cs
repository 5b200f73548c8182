/*
 * Maps one inspection row of a company database. It holds ids, reference strings, enum states,
 * coordinates and several nullable timestamps.
 */
using DataLayer.Models.Enum;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Inspection
{
    // An inspection of a trip's vehicle in the company's database; its checklists and answers are kept as JSON in ck_json.
    public class Inspection_Creation
    {
        /// <summary>
        /// Inspec_Id does not follow EF Core's Id or &lt;Type&gt;Id naming, so [Key] is what marks
        /// it as the primary key.
        /// </summary>
        [Key]
        public int Inspec_Id { get; set; }
        public string inspection_refid { get; set; }
        public int user_id { get; set; }
        public int vc_id { get; set; }
        /// <summary>
        /// Nullable, so an inspection row can exist without a trip id.
        /// </summary>
        public int? trip_id { get; set; }
        public bool breakdown_status { get; set; }
        /// <summary>
        /// Both enum columns are nullable, so a row may have no status yet; by EF Core default an
        /// enum is stored as its integer value.
        /// </summary>
        public InspectionStatus? inspection_status { get; set; }
        public VehicleOnroadStatus? vehicleonroad_status { get; set; }
        public string ck_json { get; set; }
        public DateTime? inspection_date { get; set; }
        public string inspection_start_time { get; set; }
        public string inspection_end_time { get; set; }
        public DateTime? createDate { get; set; }
        public int? triplog { get; set; }
        public string failedreason { get; set; }
        public string trip_refid { get; set; }
        public string user_refid { get; set; }
        public string user_name { get; set; }
        public int? inspection_status_id { get; set; }
        public int? insp_check_id { get; set; }
        public string insp_check_name { get; set; }
        public string insp_odo_reading { get; set; }
        public string check_version_id { get; set; }
        public int? inspplace_id { get; set; }
        public string inspplace_name { get; set; }
        public double? l_lat { get; set; }
        public double? l_lng { get; set; }
        public int? Checklist_id { get; set; }
        public string overall_comment { get; set; }
        public int? crt_by { get; set; }
        public DateTime? crt_ts { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_date { get; set; }
        public DateTime? updated_at { get; set; }
        public DateTime? created_date { get; set; }
    }
}
