/*
 * A plain data holder for a checklist's id, title, description, icon, ItemDto items with their
 * SubItemDto questions, answer tallies and a completion flag; no property computes or checks
 * another.
 */
namespace DataLayer.Models.Request.Checklist
{
    // One checklist of an inspection's ck_json.
    public class Chk_Master
    {
        public int ck_id { get; set; }
        public string ck_title { get; set; }
        public string ck_description { get; set; }
        public string ck_icon { get; set; }
        public List<ItemDto> items { get; set; }
        public int NoIssuesCount { get; set; }
        public int MajorCount { get; set; }
        public int MinorCount { get; set; }
        public int NonEmptyAnswerCount { get; set; }
        public bool checklist_completed { get; set; }
    }
}
