/*
 * Holds a vehicle for listing, with its vehicle_typeid and TypeName, identification fields, image
 * path, creator, an inspection status string and a list of InspectionDto_Dash counts.
 */
using DataLayer.Models.Response.Inspection;

namespace DataLayer.Models.Response.OwnDriver_res
{
    // An own driver's vehicle with its type name and the latest inspection's counts.
    public class Vehicle_All
    {
        public int vc_id { get; set; }
        public string vc_refid { get; set; }
        public int carai_userid { get; set; }
        public string vehicle_name { get; set; }
        public int vehicle_typeid { get; set; }
        public string TypeName { get; set; }
        public string license_plate { get; set; }
        public string vin_number { get; set; }
        public string trailer_number { get; set; }
        public string vehicle_description { get; set; }
        /// <summary>
        /// year is a plain int and reads 0 when unset.
        /// </summary>
        public int year { get; set; }
        public string make { get; set; }
        public string model { get; set; }
        public string vehicle_image { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
        public string inspection_status { get; set; }
        /// <summary>
        /// Inspections is null until assigned, so readers should allow for a missing list.
        /// </summary>
        public List<InspectionDto_Dash> Inspections { get; set; }
    }
}
