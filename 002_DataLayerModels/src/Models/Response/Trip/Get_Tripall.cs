/*
 * Holds one trip for a list: ids, name, description, nullable start and end times, order and
 * inspection status as nullable enums, and vehicle and driver ids with names, null when unset.
 */
using DataLayer.Models.Enum;

namespace DataLayer.Models.Response.Trip
{
    public class Get_Tripall
    {
        public int trip_id { get; set; }
        public string trip_refid { get; set; }
        public string trip_name { get; set; }
        public string trip_description { get; set; }
        public DateTime? trip_start { get; set; }
        public DateTime? trip_end { get; set; }
        public OrderStatus? order_status { get; set; }
        public InspectionStatus? inspection_status { get; set; }
        public int? vc_id { get; set; }
        public string vehicle_name { get; set; }
        public int? driver_id { get; set; }
        public string driver_name { get; set; }
    }
}
