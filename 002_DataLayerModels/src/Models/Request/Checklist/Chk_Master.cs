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
    }
}
