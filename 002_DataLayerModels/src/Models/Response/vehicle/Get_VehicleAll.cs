namespace DataLayer.Models.Response.vehicle
{
    // A vehicle free for a new trip, with its trip and on-road status.
    public class Get_VehicleAll
    {
        public int vc_id { get; set; }
        public string vc_refid { get; set; }
        public string vehicle_name { get; set; }
        public string vehicle_description { get; set; }
        public string vin_number { get; set; }
        public string license_plate { get; set; }
        public string trip_status { get; set; }
        public string vehicle_status { get; set; }
    }
}
