/*
 * Maps an own driver's vehicle with its identification, make, model, year, image path and audit
 * stamps.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Vehicle_Master
{
    // An own driver's vehicle (master database).
    public class Vehicle_CreationCarai
    {
        [Key]
        public int vc_id { get; set; }
        public string vc_refid { get; set; }
        /// <summary>
        /// carai_userid and vehicle_typeid are plain ints; EF Core sets up no relationship for
        /// either.
        /// </summary>
        public int carai_userid { get; set; }
        public string vehicle_name { get; set; }
        public int vehicle_typeid { get; set; }
        public string vin_number { get; set; }
        public string license_plate { get; set; }
        public string trailer_number { get; set; }
        public string vehicle_description { get; set; }
        /// <summary>
        /// year is a non-nullable int, so it is 0 on a new object until set.
        /// </summary>
        public int year { get; set; }
        public string make { get; set; }
        public string model { get; set; }
        /// <summary>
        /// Path text; Vehicle_CreateCarai carries the image as an IFormFile.
        /// </summary>
        public string vehicle_image { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }
    }
}
