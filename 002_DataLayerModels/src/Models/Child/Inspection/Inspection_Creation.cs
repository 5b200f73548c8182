using DataLayer.Models.Enum;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Inspection
{
    // An inspection of a trip's vehicle in the company's database.
    public class Inspection_Creation
    {
        [Key]
        public int Inspec_Id { get; set; }
        public int? trip_id { get; set; }
        public VehicleOnroadStatus? vehicleonroad_status { get; set; }
    }
}
