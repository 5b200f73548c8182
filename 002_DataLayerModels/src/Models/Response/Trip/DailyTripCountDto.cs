/*
 * Carries completed and incomplete trip counts, each 0 when unset.
 */
namespace DataLayer.Models.Response.Trip
{
    public class DailyTripCountDto
    {
        public int CompletedCount { get; set; }
        public int IncompleteCount { get; set; }
    }
}
