/*
 * A truck entity owned by one ApplicationUser through UserId. TruckDbContext exposes it as
 * Truck_Details, and Checklist_Transaction points to it through TruckId.
 */
using DataLayer.Models.Authentication.User;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Truck
{
    public class Truck_Details
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Truck_Id { get; set; }

        /// <summary>
        /// ForeignKey names UserId as the column, so the int below holds the owner's Identity user
        /// id.
        /// </summary>
        [ForeignKey("UserId")]
        public ApplicationUser ApplicationUser { get; set; }
        public int UserId { get; set; }
        public string Vin_Number { get; set; }
        public string Model{ get; set; }
        /// <summary>
        /// Year is a string here, whereas the update request's snake_case year is an int.
        /// </summary>
        public string Year { get; set; }

        public string License_Plate { get; set; }
        public int OdoMeter { get; set; }
        public string Truck_Image { get; set; }
        public DateTime Created_On { get; set; }
        public string Created_By { get; set; }
        public bool Truck_Status { get; set; }
    }
}
