using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Course_Admin
{
    // A course of a training provider.
    public class Course_Creation
    {
        [Key]
        public int course_id { get; set; }
        public string course_refid { get; set; }
        public string course_title { get; set; }
        public int courseadmin_id { get; set; }
        public int status { get; set; }
        public bool Is_deleted { get; set; }
    }
}
