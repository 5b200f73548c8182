/*
 * Holds a repair's own columns as plain properties. repair_status is text here, not the
 * RepairStatus enum that Repair_GetById uses, and both dates are null when unset.
 */
namespace DataLayer.Models.Response.Repair
{
    // A repair's own values in a list.
    public class Repair_all
    {
        public int repair_Id { get; set; }
        public string repair_refid { get; set; }
        public string repair_name { get; set; }
        public string complaint { get; set; }
        public string components { get; set; }
        public string completed_message { get; set; }
        public string type_of_repair { get; set; }
        public DateOnly? repair_startdate { get; set; }
        public DateOnly? repair_enddate { get; set; }
        public string repair_status { get; set; }
    }
}
