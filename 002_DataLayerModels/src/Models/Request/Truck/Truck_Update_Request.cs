/*
 * Collects truck update input in two naming sets. PascalCase fields match Truck_Details, and
 * snake_case vehicle fields add a name, type, make, description, status, uploaded image and audit
 * values.
 */
using DataLayer.Models.Authentication.User;
using DataLayer.Models.Truck;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Request.Truck
{
    public class Truck_Update_Request
    {
    
        public int Truck_Id { get; set; }
        public string Vin_Number { get; set; }
        public string License_Plate { get; set; }
        public int OdoMeter { get; set; }
        public string Model { get; set; }
        public string Year { get; set; }
        public string Truck_Image { get; set; }

        /// <summary>
        /// The snake_case set uses different types from its PascalCase partners. For example, year
        /// is an int while Year is a string, and vehicle_image is an uploaded IFormFile while
        /// Truck_Image is a string.
        /// </summary>
        public int vc_id { get; set; }
        public string vehicle_name { get; set; }
        public int vehicle_typeid { get; set; }
        public string license_plate { get; set; }
        public string vin_number { get; set; }
        public int year { get; set; }
        public string make { get; set; }
        public string model { get; set; }
        public string vehicle_description { get; set; }
        public Microsoft.AspNetCore.Http.IFormFile vehicle_image { get; set; }
        public DataLayer.Models.Enums.Status status { get; set; }
        /// <summary>
        /// updated_by and updated_at are nullable, so null means the caller supplied no value.
        /// </summary>
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }

    }
}
