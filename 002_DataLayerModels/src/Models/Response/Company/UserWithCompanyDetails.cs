/*
 * Combines nested User, Company and Subscription objects with a flat set of id, contact and
 * address fields; the nested objects are null until assigned.
 */
using DataLayer.Models.Master.Plans;

namespace DataLayer.Models.Response.Company
{
    // A mobile user's profile with their company and marketplace subscription.
    public class UserWithCompanyDetails
    {
        public UserDetails User { get; set; }
        public CompanyDetail Company { get; set; }
        public Fleetdriver_Marketsubscription Subscription { get; set; }
        public int id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string street_address { get; set; }
        public string state { get; set; }
        public string city { get; set; }
        /// <summary>
        /// zipcode is nullable, so a missing code stays null.
        /// </summary>
        public int? zipcode { get; set; }
        public string country { get; set; }
        public string profile_url { get; set; }
    }
}
