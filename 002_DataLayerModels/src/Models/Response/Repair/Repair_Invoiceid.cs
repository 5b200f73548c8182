/*
 * Holds one repair row for the invoice list as plain properties. Dates and times are strings
 * except createDate, status is a plain int rather than an enum, and cost and privider_id are null
 * when no value is set.
 */
namespace DataLayer.Models.Response.Repair
{
    // A repair in the list for invoicing.
    public class Repair_Invoiceid
    {
        public int repairpoid { get; set; }
        public string repairno { get; set; }
        public string job_id { get; set; }
        public int vehicle_id { get; set; }
        public string vehicle_number { get; set; }
        public int? privider_id { get; set; }
        public decimal? cost { get; set; }
        public DateTime? createDate { get; set; }
        public string startDate { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        public int createdby { get; set; }
        public int repair_officer { get; set; }
        public int status { get; set; }
        public string note { get; set; }
        public string image { get; set; }
        public string failed_Reason { get; set; }
    }
}
