/*
 * Extends the ASP.NET Core Identity user with an int key, adding profile, licence, company and
 * audit fields. TruckDbContext stores these fields in the Identity user table.
 */
using DataLayer.Models.Truck;
using Microsoft.AspNetCore.Identity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Authentication.User
{
    public class ApplicationUser :IdentityUser<int>
    {

        public string LicenseNumber { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// Roles is a plain string column, separate from the Identity role tables seeded in
        /// TruckDbContext.
        /// </summary>
        public string Roles { get; set; }
        public bool User_Status { get; set; }
        public string lastname { get; set; }
        public string Name { get; set; }
        public string ProfileImageUrl { get; set; }
        public string Driver_num { get; set; }
        public string phon_country { get; set; }
        /// <summary>
        /// UpdatedAt and UpdatedById are nullable, so null means the user has not been updated.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public int? UpdatedById { get; set; }


    }
}
