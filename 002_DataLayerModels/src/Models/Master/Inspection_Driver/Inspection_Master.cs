using DataLayer.Models.Enum;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Inspection_Driver
{
    // The inspection of an own driver's trip; ck_json holds the checklist with its answers.
    public class Inspection_Master
    {
        [Key]
        public int Inspec_Id { get; set; }
        public string inspection_refid { get; set; }
        public DateTime? inspection_date { get; set; }
        public int vc_id { get; set; }
        public int user_id { get; set; }
        public int trip_id { get; set; }
        public InspectionStatus? inspection_status { get; set; }
        public VehicleOnroadStatus? vehicleonroad_status { get; set; }
        public string ck_json { get; set; }
    }
}
