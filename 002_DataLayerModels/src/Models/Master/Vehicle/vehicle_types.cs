using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Vehicle
{
    // A type of vehicle (master list).
    public class vehicle_types
    {
        [Key]
        public int id { get; set; }
        public string type_name { get; set; }
    }
}
