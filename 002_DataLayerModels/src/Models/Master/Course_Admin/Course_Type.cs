using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Course_Admin
{
    // A kind of training provider (courseadmin.cour_type).
    public class Course_Type
    {
        [Key]
        public int cour_typeid { get; set; }
        public string type_name { get; set; }
    }
}
