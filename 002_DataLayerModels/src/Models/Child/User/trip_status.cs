using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.User
{
    // A trip state of the older tables.
    public class trip_status
    {
        [Key]
        public int id { get; set; }
    }
}
