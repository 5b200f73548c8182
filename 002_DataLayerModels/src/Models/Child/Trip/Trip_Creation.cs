using System.ComponentModel.DataAnnotations;
using DataLayer.Models.Enum;

namespace DataLayer.Models.Child.Trip
{
    // A trip (company database).
    public class Trip_Creation
    {
        [Key]
        public int trip_id { get; set; }
        public string trip_refid { get; set; }
        public string trip_name { get; set; }
        public int vc_id { get; set; }
        public string trip_status { get; set; }
        public bool breakdown_status { get; set; }
        public OrderStatus? order_status { get; set; }
        public int id { get; set; }
        public int? inspectionid { get; set; }
        public int vehicleid { get; set; }
        public string vehicle_type { get; set; }
        public string remarks { get; set; }
    }
}
