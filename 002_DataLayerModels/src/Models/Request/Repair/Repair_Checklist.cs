namespace DataLayer.Models.Request.Repair
{
    // A checklist item sent with a repair.
    public class Repair_Checklist
    {
        public int ok_not_ok { get; set; }
        public bool breakdown { get; set; }
        public string image { get; set; }
        public int? componentid { get; set; }
        public int? partId { get; set; }
    }
}
