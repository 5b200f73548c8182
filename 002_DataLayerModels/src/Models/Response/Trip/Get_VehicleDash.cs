/*
 * Carries a vehicle's name and image, both null when unset.
 */
namespace DataLayer.Models.Response.Trip
{
    public class Get_VehicleDash
    {
        public string vehicle_name { get; set; }
        public string vehicle_image { get; set; }
    }
}
