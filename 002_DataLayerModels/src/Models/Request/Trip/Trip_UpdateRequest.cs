/*
 * Carries a new name, description and nullable dates for the trip named by trip_id, with
 * modified_by held as a string.
 */
namespace DataLayer.Models.Request.Trip
{
    public class Trip_UpdateRequest
    {
        public int trip_id { get; set; }
        public string trip_name { get; set; }
        public string trip_description { get; set; }
        public DateTime? trip_start { get; set; }
        public DateTime? trip_end { get; set; }
        public string modified_by { get; set; }
    }
}
