/*
 * Holds a driver's profile, address and licence with a nested ServiceManagerDetailsDTO under
 * Service, which is null until assigned.
 */
namespace DataLayer.Models.Response.OwnDriver_res
{
    // An own driver with the service manager they work with.
    public class CaraiUserServiceDetails
    {
        public int user_id { get; set; }
        public string user_refid { get; set; }
        public string firstname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        /// <summary>
        /// zipcode is int?, so a missing code stays null.
        /// </summary>
        public int? zipcode { get; set; }
        public string profile_Image { get; set; }
        public string driving_licenceno { get; set; }
        /// <summary>
        /// white_list defaults to false when not set.
        /// </summary>
        public bool white_list { get; set; }
        public ServiceManagerDetailsDTO Service { get; set; }
    }
}
