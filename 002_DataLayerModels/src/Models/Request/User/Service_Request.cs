/*
 * Carries a new manager's profile: a nested User_Data block, flat contact and address fields, a
 * Status value, and two uploads for the profile image and signature.
 */
using Microsoft.AspNetCore.Http;
using DataLayer.Models.Enums;

namespace DataLayer.Models.Request.User
{
    // Create a fleet manager or a service manager.
    public class Service_Request
    {
        /// <summary>
        /// data is a nested object, so when it binds from a form its fields are read under the data
        /// prefix.
        /// </summary>
        public User_Data data { get; set; }
        public string firstname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public IFormFile profile_Image { get; set; }
        public IFormFile profile_signature { get; set; }
        public Status status { get; set; }
        public int? created_by { get; set; }
        public string address2 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        /// <summary>
        /// zipcode is a nullable int, so a code such as 01234 is held as 1234.
        /// </summary>
        public int? zipcode { get; set; }
    }
}
