using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Vehicle
{
    // A vehicle type (master database).
    public class vehicle_types
    {
        [Key]
        public int id { get; set; }
        public string type_name { get; set; }
    }
}
