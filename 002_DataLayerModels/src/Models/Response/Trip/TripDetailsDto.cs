/*
 * Holds a trip with planned and driver-recorded start and end times, all nullable. It also carries
 * its status text and two flags, breakdown_status and continue_trip, both false when unset.
 */
namespace DataLayer.Models.Response.Trip
{
    public class TripDetailsDto
    {
        public int trip_id { get; set; }
        public string trip_name { get; set; }
        public string trip_description { get; set; }
        public DateTime? trip_start { get; set; }
        public DateTime? trip_end { get; set; }
        public DateTime? drivertrip_start { get; set; }
        public DateTime? drivertrip_end { get; set; }
        public string trip_status { get; set; }
        public bool breakdown_status { get; set; }
        public bool continue_trip { get; set; }
    }
}
