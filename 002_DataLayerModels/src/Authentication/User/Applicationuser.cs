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
        public string Roles { get; set; }
        public bool User_Status { get; set; }


    }
}
