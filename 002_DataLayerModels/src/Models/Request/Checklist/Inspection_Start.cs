/*
 * Holds the references, trip, check, version, place, creator, odometer text and position for
 * starting a checklist, and validates nothing itself.
 */
namespace DataLayer.Models.Request.Checklist
{
    // Starting an inspection's checklist for a trip.
    public class Inspection_Start
    {
        /// <summary>
        /// insp_refid and inspection_refid are two independent properties; nothing copies one into
        /// the other.
        /// </summary>
        public string insp_refid { get; set; }
        public string inspection_refid { get; set; }
        public string trip_refid { get; set; }
        /// <summary>
        /// The nullable numbers (tripid, the check, version, place and creator ids, latitude,
        /// longitude and checklist_id) let a caller leave them out, so readers must handle null.
        /// </summary>
        public int? tripid { get; set; }
        public int? insp_check_id { get; set; }
        public string insp_check_name { get; set; }
        /// <summary>
        /// The odometer reading is text, so no numeric check happens here.
        /// </summary>
        public string insp_odo_reading { get; set; }
        public int? check_version_id { get; set; }
        public string user_refid { get; set; }
        public int? insp_place_id { get; set; }
        public string insp_place_name { get; set; }
        public int? crt_by { get; set; }
        public string username { get; set; }
        public double? latitude { get; set; }
        public double? longitude { get; set; }
        public int? checklist_id { get; set; }
    }
}
