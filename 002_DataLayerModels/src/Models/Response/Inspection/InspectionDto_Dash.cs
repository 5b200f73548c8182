/*
 * Holds the answer counts of one checklist, keyed by Inspec_Id and ck_id; each count is a plain
 * int and reads 0 when unset.
 */
namespace DataLayer.Models.Response.Inspection
{
    // The answer counts of one checklist of an inspection.
    public class InspectionDto_Dash
    {
        public int Inspec_Id { get; set; }
        public string inspection_refid { get; set; }
        public int ck_id { get; set; }
        public int NoIssuesCount { get; set; }
        public int MajorCount { get; set; }
        public int MinorCount { get; set; }
        public int EmptyAnswerCount { get; set; }
        /// <summary>
        /// checklist_completed defaults to false when not set.
        /// </summary>
        public bool checklist_completed { get; set; }
    }
}
