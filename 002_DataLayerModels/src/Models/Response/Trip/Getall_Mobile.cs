/*
 * Holds one trip as plain properties. trip_start and trip_end are kept alongside drivertrip_start
 * and drivertrip_end, all nullable. Vehicle is a nested VehicleDetails that stays null unless set,
 * and the four counts read 0 when unset.
 */
namespace DataLayer.Models.Response.Trip
{
    // A driver's trip on the phone, with its vehicle and the latest inspection's counts.
    public class Getall_Mobile
    {
        public int trip_id { get; set; }
        public string trip_refid { get; set; }
        public string trip_name { get; set; }
        public DateTime? trip_start { get; set; }
        public DateTime? trip_end { get; set; }
        public DateTime? drivertrip_start { get; set; }
        public DateTime? drivertrip_end { get; set; }
        public string trip_status { get; set; }
        public bool breakdown_status { get; set; }
        public VehicleDetails Vehicle { get; set; }
        public string Insp_refid { get; set; }
        public string inspection_status { get; set; }
        public string status { get; set; }
        public int NoIssuesCount { get; set; }
        public int MajorCount { get; set; }
        public int MinorCount { get; set; }
        public int EmptyCount { get; set; }
    }
}
