using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.User
{
    // A repair of the older tables (status 1-5 pending, 6 completed).
    public class mobilerepairs
    {
        [Key]
        public int id { get; set; }
        public int status { get; set; }
    }
}
