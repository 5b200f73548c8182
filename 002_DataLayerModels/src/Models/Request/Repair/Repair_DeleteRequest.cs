/*
 * Carries the repair id, the is_deleted flag, and the optional who and when of the deletion.
 */
namespace DataLayer.Models.Request.Repair
{
    // A repair to soft-delete.
    public class Repair_DeleteRequest
    {
        public int repair_id { get; set; }
        public bool is_deleted { get; set; }
        public int? deleted_by { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
