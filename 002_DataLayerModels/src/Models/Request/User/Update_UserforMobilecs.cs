/*
 * Carries a mobile user's profile edit: contact and address fields, licence data, lastUpdatedById
 * and four file uploads for the profile and proof images.
 */
using Microsoft.AspNetCore.Http;

namespace DataLayer.Models.Request.User
{
    // A mobile user updates their own profile.
    public class Update_UserforMobilecs
    {
        public int id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public string country { get; set; }
        public string state { get; set; }
        public string city { get; set; }
        public int? zipcode { get; set; }
        /// <summary>
        /// driving_licenceno and drivingLicense are separate strings, each bound on its own.
        /// </summary>
        public string driving_licenceno { get; set; }
        public IFormFile profile_image { get; set; }
        public string drivingLicense { get; set; }
        public int? lastUpdatedById { get; set; }
        /// <summary>
        /// Despite its name, imagestring is an IFormFile, so it carries an uploaded file rather
        /// than text.
        /// </summary>
        public IFormFile imagestring { get; set; }
        public IFormFile proofimage { get; set; }
        public IFormFile proofimage2 { get; set; }
    }
}
