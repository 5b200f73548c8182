/*
 * A combined user-and-truck request that carries Register_User's capitalized fields plus Truck_Id,
 * so one object describes both an account and its truck. Required and EmailAddress apply only when
 * it is validated.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Request.Truck
{
    public class Truck_User_Request
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int ID { get; set; }
        [Required(ErrorMessage = "UserName is required")]
        public string User_Name { get; set; }
        [EmailAddress]
        [Required(ErrorMessage = "Email is required")]
        public string Email { get; set; }

        [Required(ErrorMessage = "Password is required")]
        public string Password { get; set; }
        public string Phone_Number { get; set; }
        public string License_Number { get; set; }
        public string License_Plate { get; set; }
        public int OdoMeter { get; set; }
        public string Company_Name { get; set; }
        public string Roles { get; set; }
        public string Model { get; set; }
        public string Year { get; set; }
        public string Truck_Image { get; set; }
        /// <summary>
        /// Created_On is non-nullable, so an omitted value becomes DateTime.MinValue.
        /// </summary>
        public DateTime Created_On { get; set; }
        public string Created_By { get; set; }
        public bool Truck_Status { get; set; }
        public bool User_Status { get; set; }
        public string Vin_Number { get; set; }
        /// <summary>
        /// Truck_Id is an int, so it is 0 when the caller leaves it out.
        /// </summary>
        public int Truck_Id { get; set; }
    }
}
