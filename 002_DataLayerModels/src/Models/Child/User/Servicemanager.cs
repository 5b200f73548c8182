/*
 * Stores a service or fleet manager as an EF Core entity keyed by id. It has the same profile
 * columns as Driver, plus goal and a role navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Child.User
{
    // A service or fleet manager in the older user tables (set "servicemangers").
    public class Servicemanager
    {
        [Key]
        public int id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public int role_id { get; set; }
        public DateTime? joining_date { get; set; }
        public DateTime? last_login { get; set; }
        public int status { get; set; }
        public string unit_number { get; set; }
        public string street_address { get; set; }
        public string country { get; set; }
        public string state { get; set; }
        public string city { get; set; }
        public int? zipcode { get; set; }
        public string days_off { get; set; }
        public string department { get; set; }
        public decimal? salary { get; set; }
        public string user_id { get; set; }
        public string password { get; set; }
        public string profile_url { get; set; }
        public DateTime? created_at { get; set; }
        public int? created_by { get; set; }
        public DateTime? updated_at { get; set; }
        public int? updated_by { get; set; }
        public int? goal { get; set; }
        /// <summary>
        /// Makes role_id the key into driverroles, so role loads that row's role_name. Because
        /// role_id is non-nullable, the relationship is required and each row must name an existing
        /// role.
        /// </summary>
        [ForeignKey("role_id")]
        public driverroles role { get; set; }
    }
}
