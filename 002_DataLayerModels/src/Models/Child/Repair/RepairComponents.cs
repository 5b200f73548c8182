/*
 * Holds one component of a repair as an EF Core entity keyed by repair_component_id. It is tied to
 * repair_id and trip_id by value only, with no navigation.
 */
using System.ComponentModel.DataAnnotations;
using DataLayer.Models.Enum;

namespace DataLayer.Models.Child.Repair
{
    // A component of a repair (company database).
    public class RepairComponents
    {
        [Key]
        public int repair_component_id { get; set; }
        public string repair_component_Refid { get; set; }
        public string component { get; set; }
        public string issue { get; set; }
        public int repair_id { get; set; }
        /// <summary>
        /// Non-nullable, so a row whose status is never set holds 0, which RepairComponentStatus
        /// defines as OPEN.
        /// </summary>
        public RepairComponentStatus status { get; set; }
        public int? componentid { get; set; }
        public int? partId { get; set; }
        public int? serviceid { get; set; }
        public int trip_id { get; set; }
        public DateTime? startTime { get; set; }
        public string image { get; set; }
        public int createby { get; set; }
        public DateTime? createDate { get; set; }
        public int repcomponent_Id { get; set; }
        public string repcomponent_refid { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public bool Isdeleted { get; set; }
    }
}
