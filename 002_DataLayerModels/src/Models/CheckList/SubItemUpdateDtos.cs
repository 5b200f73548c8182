namespace DataLayer.Models.CheckList
{
    // An answer and comment for one sub-item of an inspection's checklist.
    public class SubItemUpdateDtos
    {
        public string inspRefId { get; set; }
        public int CkId { get; set; }
        public int itemId { get; set; }
        public int subItemId { get; set; }
        public string answer { get; set; }
        public string comments { get; set; }
    }
}
