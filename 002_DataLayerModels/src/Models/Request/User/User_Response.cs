/*
 * Carries a new driver's data: a nested User_Data block, role_id, contact fields, status, date of
 * birth, licence number and uploads for the profile image and signature.
 */
using Microsoft.AspNetCore.Http;
using DataLayer.Models.Enums;

namespace DataLayer.Models.Request.User
{
    // Create a driver.
    public class User_Response
    {
        public User_Data data { get; set; }
        public int role_id { get; set; }
        public string firstname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public IFormFile profile_Image { get; set; }
        public IFormFile profile_signature { get; set; }
        public Status status { get; set; }
        public int? created_by { get; set; }
        /// <summary>
        /// dateofbirth is nullable, so it may be omitted.
        /// </summary>
        public DateTime? dateofbirth { get; set; }
        public string driving_licenceno { get; set; }
    }
}
