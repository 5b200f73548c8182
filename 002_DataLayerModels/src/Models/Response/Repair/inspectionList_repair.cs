namespace DataLayer.Models.Response.Repair
{
    // The inspection of a trip, for a repair.
    public class inspectionList_repair
    {
        public DateTime? createDate { get; set; }
        public string vehicleType { get; set; }
        public int inspectionId { get; set; }
        public int? tripLogId { get; set; }
        public string remarks { get; set; }
    }
}
