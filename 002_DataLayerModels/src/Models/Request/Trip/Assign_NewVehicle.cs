/*
 * Pairs a trip_id with the vc_id to assign to it.
 */
namespace DataLayer.Models.Request.Trip
{
    public class Assign_NewVehicle
    {
        public int trip_id { get; set; }
        public int vc_id { get; set; }
    }
}
