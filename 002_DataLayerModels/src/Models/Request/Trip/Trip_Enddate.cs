/*
 * Pairs a tripId with a nullable drivertrip_end time.
 */
namespace DataLayer.Models.Request.Trip
{
    public class Trip_Enddate
    {
        public int tripId { get; set; }
        public DateTime? drivertrip_end { get; set; }
    }
}
