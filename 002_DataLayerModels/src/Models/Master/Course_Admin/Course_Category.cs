/*
 * A course category, referenced by Course_Creation.course_categoryid.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Course_Admin
{
    public class Course_Category
    {
        [Key]
        public int cour_categoryid { get; set; }
        public string category_name { get; set; }
    }
}
