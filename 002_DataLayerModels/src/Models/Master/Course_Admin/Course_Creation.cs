/*
 * Maps a course row, with a navigation to its category through course_categoryid.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Master.Course_Admin
{
    // A course of a provider; course_image holds a JSON array of image paths; status 1 is active.
    public class Course_Creation
    {
        [Key]
        public int course_id { get; set; }
        public string course_refid { get; set; }
        /// <summary>
        /// Plain int for the provider's courseadmin_id; there is no navigation, so EF Core sets up
        /// no relationship.
        /// </summary>
        public int courseadmin_id { get; set; }
        public int course_categoryid { get; set; }
        [ForeignKey("course_categoryid")]
        public Course_Category Course_Category { get; set; }
        public string course_title { get; set; }
        public string course_desc { get; set; }
        public string course_image { get; set; }
        public string contact_email { get; set; }
        public string contact_number { get; set; }
        public string contact_address { get; set; }
        /// <summary>
        /// Plain int, unlike the Status enum used on most other master rows.
        /// </summary>
        public int status { get; set; }
        public bool Is_deleted { get; set; }
    }
}
