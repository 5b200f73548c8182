namespace DataLayer.Models.Response.Trip
{
    public class VehicleDetails
    {
        public int vc_id { get; set; }
        public string vehicle_name { get; set; }
        public string vehicle_image { get; set; }
    }
}
