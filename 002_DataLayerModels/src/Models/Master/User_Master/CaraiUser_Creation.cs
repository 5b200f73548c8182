/*
 * Maps an own driver's profile: names, contact, address, licence number and company details.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.User_Master
{
    // An own driver (master database).
    public class CaraiUser_Creation
    {
        [Key]
        public int user_id { get; set; }
        public string user_refid { get; set; }
        /// <summary>
        /// firstname and lastname are separate columns, while Update_CaraiUser sends a single name.
        /// </summary>
        public string firstname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public int? zipcode { get; set; }
        /// <summary>
        /// Holds the image path as text; the request class Update_CaraiUser carries the same field
        /// as an IFormFile.
        /// </summary>
        public string profile_Image { get; set; }
        public string driving_licenceno { get; set; }
        public string company_name { get; set; }
        public string company_address { get; set; }
        /// <summary>
        /// Nullable, so white_list can be true, false or unset.
        /// </summary>
        public bool? white_list { get; set; }
        public bool Is_deleted { get; set; }
        public DateTime? updated_at { get; set; }
        public string lastname { get; set; }
    }
}
