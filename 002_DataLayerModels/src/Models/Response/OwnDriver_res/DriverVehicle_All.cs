using DataLayer.Models.Enums;

namespace DataLayer.Models.Response.OwnDriver_res
{
    // An owner-driver as listed, with the state of the plan and of the latest KYC.
    public class DriverVehicle_All
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public long userrole { get; set; }
        public bool Is_Phone_verify { get; set; }
        public bool Is_Email_verify { get; set; }
        public DateTime? created_at { get; set; }
        public int? Noof_services_used { get; set; }
        public Kyc_Status? kyc_Status { get; set; }
        public bool subscription_status { get; set; }
        public string start_plan_at { get; set; }
        public string end_plan_at { get; set; }
    }
}
