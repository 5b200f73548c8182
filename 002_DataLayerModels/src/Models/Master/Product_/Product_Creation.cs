using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Product_
{
    // A product of a training provider.
    public class Product_Creation
    {
        [Key]
        public int prod_id { get; set; }
        public int courseadmin_id { get; set; }
        public Status status { get; set; }
        public bool Is_deleted { get; set; }
    }
}
