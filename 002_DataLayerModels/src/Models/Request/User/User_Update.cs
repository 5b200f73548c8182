/*
 * Carries an admin's edit of a driver account, using the same two naming sets as
 * Update_ServiceFleet plus Role, Token, date of birth and licence number.
 */
using Microsoft.AspNetCore.Http;
using DataLayer.Models.Enums;

namespace DataLayer.Models.Request.User
{
    // An admin updates a driver.
    public class User_Update
    {
        public int Id { get; set; }
        /// <summary>
        /// Role and roles are separate int properties, since C# names are case-sensitive; each
        /// binds on its own.
        /// </summary>
        public int Role { get; set; }
        public string Token { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string phone_code { get; set; }
        /// <summary>
        /// date_joining is nullable, so an absent date stays null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? date_joining { get; set; }
        public int user_status { get; set; }
        public string country { get; set; }
        public string city { get; set; }
        public string unit_number { get; set; }
        public decimal? salary { get; set; }
        public int? created_by { get; set; }
        public int user_id { get; set; }
        public int roles { get; set; }
        public string firstname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public IFormFile profile_Image { get; set; }
        public IFormFile profile_signature { get; set; }
        public Status status { get; set; }
        public int? updated_by { get; set; }
        public string state { get; set; }
        /// <summary>
        /// zipcode is an int?, so a code such as 01234 is held as 1234.
        /// </summary>
        public int? zipcode { get; set; }
        public DateTime? dateofbirth { get; set; }
        public string driving_licenceno { get; set; }
    }
}
