using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Service
{
    // A maintenance status name (company database).
    public class Status_formaintain
    {
        [Key]
        public int id { get; set; }
        public string statusname { get; set; }
    }
}
