using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Vehicle
{
    // A vehicle in the company's database.
    public class Vehicle_Creation
    {
        [Key]
        public int id { get; set; }
    }
}
