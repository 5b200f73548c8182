using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Vehicle
{
    // A vehicle in the company's database.
    public class Vehicle_Creation
    {
        [Key]
        public int id { get; set; }
        public int vc_id { get; set; }
        public string vc_refid { get; set; }
        public string vehicle_name { get; set; }
        public string vehicle_image { get; set; }
        public string vin_number { get; set; }
        public string license_plate { get; set; }
        public string vehicle_description { get; set; }
        public int? year { get; set; }
        public string model { get; set; }
        public string make { get; set; }
        public int? vehicle_typeid { get; set; }
    }
}
