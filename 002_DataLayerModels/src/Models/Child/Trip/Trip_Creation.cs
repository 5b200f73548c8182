using DataLayer.Models.Enum;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Trip
{
    // A trip in the company's database.
    public class Trip_Creation
    {
        [Key]
        public int trip_id { get; set; }
        public string trip_refid { get; set; }
        public string trip_description { get; set; }
        public InspectionStatus? inspection_status { get; set; }
        public bool overcomments_terms { get; set; }
        public string modified_by { get; set; }
        public DateTime? last_modified_date { get; set; }
    }
}
