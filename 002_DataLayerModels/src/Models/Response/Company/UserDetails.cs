using DataLayer.Models.Enums;

namespace DataLayer.Models.Response.Company
{
    /// <summary>
    /// Holds a user's profile for reading back: contact, licence and role data, with the profile
    /// image and signature held as strings rather than uploads.
    /// </summary>
    public class UserDetails
    {
        public int UserId { get; set; }
        public string FirstName { get; set; }
        public string Email { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public DateTime? dateofbirth { get; set; }
        public string driving_licenceno { get; set; }
        public string profile_Image { get; set; }
        public string profile_signature { get; set; }
        public int roles { get; set; }
        /// <summary>
        /// status uses the Status enum, while roles is a plain int.
        /// </summary>
        public Status status { get; set; }
        public DateTime? created_at { get; set; }
    }
}
