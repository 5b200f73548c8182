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
        public string license_plate { get; set; }
        public bool outofservice { get; set; }
        public bool is_assigned { get; set; }
        public bool assigned_status { get; set; }
        public bool breakdown_status { get; set; }
        public string vehicle_number { get; set; }
        public int? vehicletype_id { get; set; }
        public int status { get; set; }
    }
}
