using DataLayer.Models.Response.Inspection;

namespace DataLayer.Models.Response.Trip
{
    // A driver's dashboard: the latest trip, its vehicle and inspection, and trip counts.
    public class TripDriverResponseDto
    {
        public TripDetailsDto TripDetails { get; set; }
        public Get_VehicleDash Vehicle { get; set; }
        public DailyTripCountDto DailyTripCount { get; set; }
        public string inspection_status { get; set; }
        public List<InspectionDto_Dash> InspectionCounts { get; set; }
        public string ck_json { get; set; }
    }
}
