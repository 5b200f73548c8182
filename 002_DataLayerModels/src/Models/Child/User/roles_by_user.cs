using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.User
{
    // The role a company user holds (set "Roles_By_Users").
    public class roles_by_user
    {
        [Key]
        public int id { get; set; }
        public int user_id { get; set; }
        public int role_id { get; set; }
    }
}
