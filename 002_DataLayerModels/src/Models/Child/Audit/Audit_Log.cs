using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Audit
{
    // What was done to a record, by whom and when (company database).
    public class Audit_Log
    {
        [Key]
        public int id { get; set; }
        public string action { get; set; }
        public string entity_name { get; set; }
        public int entity_id { get; set; }
        public int? performed_by { get; set; }
        public DateTime performed_at { get; set; }
        public string trip_serial_number { get; set; }
        public string entity_data { get; set; }
    }
}
