namespace DataLayer.Models.Request.Checklist
{
    // The ck_json of an inspection: its checklists.
    public class InspectionJson
    {
        public List<Chk_Master> Inspection { get; set; }
    }
}
