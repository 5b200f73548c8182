using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Vehicle
{
    // The catalogue of vehicle types, shared by every company.
    public class vehicle_types
    {
        [Key]
        public int id { get; set; }
        public string type_name { get; set; }
        public Status status { get; set; }
    }
}
