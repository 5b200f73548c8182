/*
 * Pairs a vehicle's id with its name and nothing more.
 */
namespace DataLayer.Models.Response.vehicle
{
    public class Get_Vehicletrip
    {
        public int vc_id { get; set; }
        public string vehicle_name { get; set; }
    }
}
