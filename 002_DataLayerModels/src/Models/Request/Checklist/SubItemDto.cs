namespace DataLayer.Models.Request.Checklist
{
    // A question of a checklist item; answer "-1" empty, "0" no issues, "1" minor, "2" major.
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
