using System.ComponentModel.DataAnnotations;
using DataLayer.Models.Child.Inspection;

namespace DataLayer.Models.Child.Trip
{
    // A trip in the company database.
    public class Trip_Creation
    {
        [Key]
        public int trip_id { get; set; }
        public int driver_id { get; set; }
        public ICollection<Inspection_Creation> Inspection_Creations { get; set; }
    }
}
