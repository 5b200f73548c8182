/*
 * Holds an inspection for listing: ids, date, Trip_Id as a string, comments, a VehicleDetails
 * object, driver name and signature image, two status strings and per-checklist counts.
 */
using DataLayer.Models.Response.Trip;

namespace DataLayer.Models.Response.Inspection
{
    // One inspection in a list, with its vehicle, driver and counts.
    public class inspectionList
    {
        public int Insp_Id { get; set; }
        public string Inspection_refid { get; set; }
        /// <summary>
        /// Inspection_Date is a non-nullable DateTime, so an unset value reads DateTime.MinValue.
        /// </summary>
        public DateTime Inspection_Date { get; set; }
        public string Trip_Id { get; set; }
        public string Comments { get; set; }
        public VehicleDetails Vehicle { get; set; }
        public string Driver { get; set; }
        public string Driver_signatureImage { get; set; }
        public string Inspection_Status { get; set; }
        public string Status { get; set; }
        public List<InspectionDto_Dash> InspectionCounts { get; set; }
    }
}
