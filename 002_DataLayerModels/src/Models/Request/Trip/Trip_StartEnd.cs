/*
 * Pairs a tripId with a nullable drivertrip_start time.
 */
namespace DataLayer.Models.Request.Trip
{
    public class Trip_StartEnd
    {
        public int tripId { get; set; }
        public DateTime? drivertrip_start { get; set; }
    }
}
