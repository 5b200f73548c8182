namespace DataLayer.Models.Request.Checklist
{
    // Answer counts of one checklist of an inspection, for lists and dashboards.
    public class InspectionDto_Dash
    {
        public int Inspec_Id { get; set; }
        public string inspection_refid { get; set; }
        public int ck_id { get; set; }
        public int NoIssuesCount { get; set; }
        public int MajorCount { get; set; }
        public int MinorCount { get; set; }
        public int EmptyAnswerCount { get; set; }
        public bool checklist_completed { get; set; }
    }
}
