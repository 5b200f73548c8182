using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.User
{
    // An assignment of an older-table user (1 available, 2 and 3 assigned).
    public class direct_asign_driver
    {
        [Key]
        public int id { get; set; }
        public int driver_id { get; set; }
        public int RoleId { get; set; }
        public int AssignDriver { get; set; }
        public DateTime? date { get; set; }
    }
}
