/*
 * Maps an own driver's trip with its vehicle, two pairs of start and end times, and several status
 * fields drawn from both enum namespaces.
 */
using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Vehicle_Master;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Master.Trip_Driver
{
    // A trip of an own driver (master database).
    public class Trip_Master
    {
        [Key]
        public int trip_id { get; set; }
        public string trip_refid { get; set; }
        public string trip_name { get; set; }
        public string trip_description { get; set; }
        public DateTime? trip_start { get; set; }
        public DateTime? trip_end { get; set; }
        /// <summary>
        /// drivertrip_start and drivertrip_end are stored apart from trip_start and trip_end; all
        /// four are nullable.
        /// </summary>
        public DateTime? drivertrip_start { get; set; }
        public DateTime? drivertrip_end { get; set; }
        public bool? drivertripends_terms { get; set; }
        public int vc_id { get; set; }
        /// <summary>
        /// Loads the own driver's vehicle by vc_id.
        /// </summary>
        [ForeignKey("vc_id")]
        public Vehicle_CreationCarai Vehicle_Creation { get; set; }
        public int user_id { get; set; }
        /// <summary>
        /// status uses the shared Status enum, while the inspection and trip states use their own
        /// nullable enums.
        /// </summary>
        public Status status { get; set; }
        public InspectionStatus? inspection_status { get; set; }
        public OrderStatus? trip_status { get; set; }
        /// <summary>
        /// Nullable bools, so each can be true, false or unset.
        /// </summary>
        public bool? breakdown_status { get; set; }
        public bool? continue_trip { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
    }
}
