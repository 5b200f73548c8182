/*
 * Holds one vehicle's details as plain properties. year and vehical_typeid are nullable ints, so
 * they read null, not 0, when unknown, and vehical_typename carries the type's name beside its id.
 */
namespace DataLayer.Models.Response.Trip
{
    public class VehicleDetails
    {
        public int vc_id { get; set; }
        public string vehicle_name { get; set; }
        public string vehicle_image { get; set; }
        public string vc_refid { get; set; }
        public string vin_number { get; set; }
        public string vehical_number { get; set; }
        public string vehicle_description { get; set; }
        public int? year { get; set; }
        public string model { get; set; }
        public string make { get; set; }
        public int? vehical_typeid { get; set; }
        public string vehical_typename { get; set; }
    }
}
