/*
 * One checklist item with its name, icon, completion flag and its SubItemDto questions in subitem.
 */
namespace DataLayer.Models.Request.Checklist
{
    public class ItemDto
    {
        public int item_id { get; set; }
        public string ck_item_name { get; set; }
        public string ck_item_icon { get; set; }
        public bool item_completed { get; set; }
        public List<SubItemDto> subitem { get; set; }
    }
}
