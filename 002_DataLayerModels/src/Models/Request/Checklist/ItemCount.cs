/*
 * Holds an item's identifiers, name, icon, completion flag and several integer tallies; itemId is
 * nullable while item_id is a plain int, and the two are independent, with neither derived from
 * the other.
 */
namespace DataLayer.Models.Request.Checklist
{
    // Answer counts of one checklist item.
    public class ItemCount
    {
        public int? itemId { get; set; }
        public int counta { get; set; }
        public int countb { get; set; }
        public int countc { get; set; }
        public int item_id { get; set; }
        public int ck_id { get; set; }
        public string ck_item_name { get; set; }
        public string ck_item_icon { get; set; }
        public bool item_completed { get; set; }
        public int NonEmptyAnswerCount { get; set; }
        public int NoIssuesCount { get; set; }
        public int MinorCount { get; set; }
        public int MajorCount { get; set; }
    }
}
