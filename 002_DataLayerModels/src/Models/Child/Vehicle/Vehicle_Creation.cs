using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Vehicle
{
    // A vehicle in the company's database.
    public class Vehicle_Creation
    {
        [Key]
        public int id { get; set; }
        public Status status { get; set; }
        public bool assigned_status { get; set; }
        public bool outofservice { get; set; }
    }
}
