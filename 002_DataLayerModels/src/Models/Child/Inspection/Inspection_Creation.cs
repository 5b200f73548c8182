using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Inspection
{
    // An inspection in the company database.
    public class Inspection_Creation
    {
        [Key]
        public int Inspec_Id { get; set; }
    }
}
