namespace DataLayer.Models.Request.Checklist
{
    // A sub-item of a checklist item, as kept in ck_json.
    public class SubItemDto
    {
        public int item_id { get; set; }
        public int sub_item_id { get; set; }
        public string ck_subitem_name { get; set; }
        public string ck_subitem_description { get; set; }
        public string answer { get; set; }
        public string[] images { get; set; }
        public string video { get; set; }
        public string comments { get; set; }
        public bool subitem_complete { get; set; }
    }
}
