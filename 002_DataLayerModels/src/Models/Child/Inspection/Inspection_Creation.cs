using DataLayer.Models.Enum;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Inspection
{
    // An inspection of a trip's vehicle in the company's database.
    public class Inspection_Creation
    {
        [Key]
        public int Inspec_Id { get; set; }
        public string inspection_refid { get; set; }
        public int user_id { get; set; }
        public int vc_id { get; set; }
        public int? trip_id { get; set; }
        public bool breakdown_status { get; set; }
        public InspectionStatus? inspection_status { get; set; }
        public VehicleOnroadStatus? vehicleonroad_status { get; set; }
        public string ck_json { get; set; }
        public DateTime? inspection_date { get; set; }
        public string inspection_start_time { get; set; }
        public string inspection_end_time { get; set; }
        public DateTime? createDate { get; set; }
        public int? triplog { get; set; }
        public string failedreason { get; set; }
    }
}
