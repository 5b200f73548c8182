using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.User
{
    // A user role of the older user tables.
    public class driverroles
    {
        [Key]
        public int id { get; set; }
        public string role_name { get; set; }
    }
}
