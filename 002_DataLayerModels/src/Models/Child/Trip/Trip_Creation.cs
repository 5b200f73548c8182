/*
 * Stores one trip as an EF Core entity keyed by trip_id. vc_id and driver_id are the nullable
 * foreign keys that Vehicle_Creation and User_Creation use for their trip_Creations collections,
 * so a trip may have no vehicle or driver yet.
 */
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Enum;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Child.Trip
{
    // A trip of a company's vehicle; a vehicle a trip references cannot be deleted.
    public class Trip_Creation
    {
        [Key]
        public int trip_id { get; set; }
        public string trip_refid { get; set; }
        public string trip_name { get; set; }
        public int? vc_id { get; set; }
        public string trip_status { get; set; }
        public bool breakdown_status { get; set; }
        public OrderStatus? order_status { get; set; }
        public int? inspectionid { get; set; }
        public string vehicle_type { get; set; }
        public string remarks { get; set; }
        public int? driver_id { get; set; }
        /// <summary>
        /// On a collection, [ForeignKey("trip_id")] names the property on Inspection_Creation, so
        /// each inspection points back to its trip through its own trip_id; this class's trip_id is
        /// the principal key.
        /// </summary>
        [ForeignKey("trip_id")]
        public ICollection<Inspection_Creation> Inspection_Creations { get; set; }
        public string trip_description { get; set; }
        public InspectionStatus? inspection_status { get; set; }
        public bool overcomments_terms { get; set; }
        public string modified_by { get; set; }
        public DateTime? last_modified_date { get; set; }
        public DateTime? trip_start { get; set; }
        public DateTime? trip_end { get; set; }
        public DateTime? drivertrip_start { get; set; }
        public DateTime? drivertrip_end { get; set; }
        public bool drivertripends_terms { get; set; }
        public bool continue_trip { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
    }
}
