/*
 * Wraps a single TruckId for requests that target one truck.
 */
namespace DataLayer.Models.Request.Truck
{
    public class Truck_Request
    {
        public int TruckId { get; set; }
    }
}
