/*
 * Maps a super-admin's profile and contact details with created, updated and deleted audit stamps.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Super_admin
{
    // A super-admin of the platform (master set "superadmin").
    public class superadmins
    {
        [Key]
        public int id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string phone_number { get; set; }
        /// <summary>
        /// phon_country is stored apart from country.
        /// </summary>
        public string phon_country { get; set; }
        public string country { get; set; }
        public string zipcode { get; set; }
        public string profile_url { get; set; }
        public string profile_image { get; set; }
        public DateTime? created_at { get; set; }
        public DateTime? updated_at { get; set; }
        /// <summary>
        /// The audit times and user ids are all nullable and stay null until code sets them.
        /// </summary>
        public DateTime? deleted_at { get; set; }
        public int? created_by { get; set; }
        public int? updated_by { get; set; }
        public int? deleted_by { get; set; }
    }
}
