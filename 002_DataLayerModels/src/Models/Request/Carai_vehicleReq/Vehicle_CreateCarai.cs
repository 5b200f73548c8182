/*
 * Request body for a vehicle; vc_id names the row and the picture comes as an IFormFile. The
 * carai_userid and vc_refid of Vehicle_CreationCarai are not included.
 */
using Microsoft.AspNetCore.Http;

namespace DataLayer.Models.Request.Carai_vehicleReq
{
    public class Vehicle_CreateCarai
    {
        public int vc_id { get; set; }
        public string vehicle_name { get; set; }
        public int vehicle_typeid { get; set; }
        public string vin_number { get; set; }
        public string license_plate { get; set; }
        public string trailer_number { get; set; }
        public string vehicle_description { get; set; }
        public int year { get; set; }
        public string make { get; set; }
        public string model { get; set; }
        public IFormFile vehicle_image { get; set; }
        public int? updated_by { get; set; }
    }
}
