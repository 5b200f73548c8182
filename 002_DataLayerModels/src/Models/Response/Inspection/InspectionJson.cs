using DataLayer.Models.Request.Checklist;

namespace DataLayer.Models.Response.Inspection
{
    // The ck_json of an inspection: its checklists.
    public class InspectionJson
    {
        public List<Chk_Master> Inspection { get; set; }
    }
}
