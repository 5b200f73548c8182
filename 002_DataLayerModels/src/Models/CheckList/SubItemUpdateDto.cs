using Microsoft.AspNetCore.Http;

namespace DataLayer.Models.CheckList
{
    // An answer, comment and media for one sub-item of an inspection's checklist.
    public class SubItemUpdateDto
    {
        public string inspRefId { get; set; }
        public int CkId { get; set; }
        public int itemId { get; set; }
        public int subItemId { get; set; }
        public string answer { get; set; }
        public string comments { get; set; }
        public IFormFile images { get; set; }
        public IFormFile video { get; set; }
    }
}
