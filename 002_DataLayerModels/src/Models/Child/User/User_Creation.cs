using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.User
{
    // A company user (driver, fleet manager, service manager) in the company's database.
    public class User_Creation
    {
        [Key]
        public int id { get; set; }
        public int roles { get; set; }
        public int user_id { get; set; }
        public string firstname { get; set; }
        public string profile_Image { get; set; }
        public Status status { get; set; }
        public bool assigned_status { get; set; }
        public string user_refid { get; set; }
        public string lastname { get; set; }
        public string email { get; set; }
        public string profile_signature { get; set; }
        public UserType? user_logintype { get; set; }
    }
}
