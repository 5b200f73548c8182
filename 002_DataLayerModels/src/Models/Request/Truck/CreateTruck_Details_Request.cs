/*
 * Carries the details of a new truck, including an uploaded vehicle_image; because of that
 * IFormFile it binds from multipart form data rather than a plain JSON body.
 */
using DataLayer.Models.Enums;
using Microsoft.AspNetCore.Http;

namespace DataLayer.Models.Request.Truck
{
    public class CreateTruck_Details_Request
    {
        public string vehicle_name { get; set; }
        public int vehicle_typeid { get; set; }
        public string license_plate { get; set; }
        public string vin_number { get; set; }
        public int year { get; set; }
        public string make { get; set; }
        public string model { get; set; }
        public string vehicle_description { get; set; }
        /// <summary>
        /// The image arrives as an uploaded file stream with its metadata, not as a path or string.
        /// </summary>
        public IFormFile vehicle_image { get; set; }
        public Status status { get; set; }
        public int? created_by { get; set; }
        /// <summary>
        /// created_at is nullable, so a caller may leave the creation time unset.
        /// </summary>
        public DateTime? created_at { get; set; }
    }
}
