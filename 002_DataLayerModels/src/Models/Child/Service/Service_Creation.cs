/*
 * Stores a service request as an EF Core entity keyed by id; type is a required int, while
 * maintenanceStatus and both dates are nullable and may stay unset.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Service
{
    // A service request (company database).
    public class Service_Creation
    {
        [Key]
        public int id { get; set; }
        public string Servicename { get; set; }
        public int type { get; set; }
        public int? maintenanceStatus { get; set; }
        public DateTime? scheduleDate { get; set; }
        public DateTime? completedDate { get; set; }
    }
}
