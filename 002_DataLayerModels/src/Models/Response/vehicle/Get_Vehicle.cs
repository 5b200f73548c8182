/*
 * Holds one vehicle with its type id and name, plate, VIN, year, make, model, description, image
 * and status. year and vehicle_typeid are not nullable, so unset ones read 0.
 */
using DataLayer.Models.Enums;

namespace DataLayer.Models.Response.vehicle
{
    public class Get_Vehicle
    {
        public int vc_id { get; set; }
        public string vc_refid { get; set; }
        public string vehicle_name { get; set; }
        public int vehicle_typeid { get; set; }
        public string vehical_typename { get; set; }
        public string license_plate { get; set; }
        public string vin_number { get; set; }
        public int year { get; set; }
        public string make { get; set; }
        public string model { get; set; }
        public string vehicle_description { get; set; }
        public string vehicle_image { get; set; }
        public Status status { get; set; }
    }
}
