/*
 * Stores one vehicle as an EF Core entity keyed by vc_id. Its trip_Creations collection is the
 * principal side of Trip_Creation.vc_id; because that key is nullable, the relationship is
 * optional.
 */
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Child.Vehicle
{
    // A vehicle in the company's database.
    public class Vehicle_Creation
    {
        [Key]
        public int vc_id { get; set; }
        public string vc_refid { get; set; }
        public string vehicle_name { get; set; }
        public int vehicle_typeid { get; set; }
        public string license_plate { get; set; }
        public string vin_number { get; set; }
        /// <summary>
        /// A required int, so it holds 0 when never set.
        /// </summary>
        public int year { get; set; }
        public string make { get; set; }
        public string model { get; set; }
        public string vehicle_description { get; set; }
        public string vehicle_image { get; set; }
        public Status status { get; set; }
        public bool assigned_status { get; set; }
        public bool outofservice { get; set; }
        public bool breakdown_status { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }
        /// <summary>
        /// On the collection, [ForeignKey("vc_id")] names the property on Trip_Creation, not this
        /// class's own vc_id.
        /// </summary>
        [ForeignKey("vc_id")]
        public ICollection<Trip_Creation> trip_Creations { get; set; }
    }
}
