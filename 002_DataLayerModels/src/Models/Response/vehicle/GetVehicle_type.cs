/*
 * Pairs a vehicle type's id with its name.
 */
namespace DataLayer.Models.Response.vehicle
{
    public class GetVehicle_type
    {
        public int id { get; set; }
        public string type_name { get; set; }
    }
}
