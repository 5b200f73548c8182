using DataLayer.Models.Enum;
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
        public string profile_signature { get; set; }
        public UserType? user_logintype { get; set; }
    }
}
