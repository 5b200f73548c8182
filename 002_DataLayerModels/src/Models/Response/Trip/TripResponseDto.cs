using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Request.User;

namespace DataLayer.Models.Response.Trip
{
    // One company trip with its vehicle, its driver and its latest inspection.
    public class TripResponseDto
    {
        public Trip_Creation Trip { get; set; }
        public Vehicle_Creation Vehicle { get; set; }
        public Get_Users Driver { get; set; }
        public Inspection_Creation Inspection { get; set; }
    }
}
