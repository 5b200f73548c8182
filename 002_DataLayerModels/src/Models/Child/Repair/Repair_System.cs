/*
 * Describes a vehicle repair as an EF Core entity keyed by repair_Id. A nullable RepairStatus
 * tracks its stage. Each stage from troubleshooting through test run has a message string and a
 * nullable acknowledge flag. Invoice_Creation points here through its repair_Id foreign key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataLayer.Models.Enum;

namespace DataLayer.Models.Child.Repair
{
    // A repair of a vehicle (company database): its stages, messages and soft-delete marks.
    public class Repair_System
    {
        [Key]
        public int repair_Id { get; set; }
        public string repair_refid { get; set; }
        public string repair_name { get; set; }
        public int? type_of_repair { get; set; }
        public string complaint { get; set; }
        public int user_id { get; set; }
        public int Inspec_Id { get; set; }
        /// <summary>
        /// Nullable, so a repair saved without a stage holds null, which differs from 0 (pending).
        /// </summary>
        public RepairStatus? repair_status { get; set; }
        public string components { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }
        public string completed_message { get; set; }
        public bool is_acknowledged { get; set; }
        public DateOnly? repair_startdate { get; set; }
        public DateOnly? repair_enddate { get; set; }
        public bool is_deleted { get; set; }
        /// <summary>
        /// deleted_by and deleted_at are nullable and stay null until a deletion is recorded.
        /// </summary>
        public int? deleted_by { get; set; }
        public DateTime? deleted_at { get; set; }
        public string troubleshoot_message { get; set; }
        public bool? troubleshoot_acknowledge { get; set; }
        public string troubleshoot_step { get; set; }
        public string order_message { get; set; }
        public bool? order_acknowledge { get; set; }
        public string arrival_message { get; set; }
        public bool? arrival_acknowledge { get; set; }
        public string testrun_message { get; set; }
        public bool? testrun_acknowledge { get; set; }
        public int id { get; set; }
        /// <summary>
        /// Maps repair_id to the column "repairid". Without this attribute, repair_Id and repair_id
        /// would map to columns whose names differ only in case, and case-insensitive databases
        /// treat those as the same name.
        /// </summary>
        [Column("repairid")]
        public int repair_id { get; set; }
        public string image { get; set; }
        public int vehicle_id { get; set; }
        public int? service_id { get; set; }
        public int? componentname_id { get; set; }
        public int inspection_id { get; set; }
        public string failed_Reason { get; set; }
        public DateTime? createDate { get; set; }
        public DateTime? startDate { get; set; }
        /// <summary>
        /// startTime and endTime are strings, so no time format is enforced here.
        /// </summary>
        public string startTime { get; set; }
        public string endTime { get; set; }
        public int createdby { get; set; }
        public int repair_officer { get; set; }
        public int status { get; set; }
        public string note { get; set; }
        public int? privider_id { get; set; }
        public decimal? cost { get; set; }
    }
}
