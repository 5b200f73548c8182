/*
 * Carries the fields needed to create a trip: name, description, nullable start and end times, and
 * the vc_id and driver_id it uses.
 */
namespace DataLayer.Models.Request.Trip
{
    public class TripCreate_Request
    {
        public string trip_name { get; set; }
        public string trip_description { get; set; }
        public DateTime? trip_start { get; set; }
        public DateTime? trip_end { get; set; }
        public int vc_id { get; set; }
        public int driver_id { get; set; }
        public int? created_by { get; set; }
    }
}
