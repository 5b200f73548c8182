/*
 * Maps a quiz of a provider's course, with its category slot and its audit stamps.
 */
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Course_Admin;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Master.Quiz_
{
    // A quiz of a course; quiz_questions holds the questions as JSON.
    public class Quiz_Creation
    {
        [Key]
        public int quiz_id { get; set; }
        public string quiz_refid { get; set; }
        /// <summary>
        /// Plain int for the provider; only course_id gets a navigation.
        /// </summary>
        public int courseadmin_id { get; set; }
        public int course_id { get; set; }
        /// <summary>
        /// Loads the course through course_id; the property is named Course_, not Course_Creation
        /// as on Quiz_Category.
        /// </summary>
        [ForeignKey("course_id")]
        public Course_Creation Course_ { get; set; }
        /// <summary>
        /// Holds a Quiz_Category.quiz_typeid as a plain int, with no navigation.
        /// </summary>
        public int quiz_categoryid { get; set; }
        public string quiz_title { get; set; }
        public string quiz_desc { get; set; }
        public string quiz_questions { get; set; }
        public Status status { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }
        public bool Is_deleted { get; set; }
        public int? deleted_by { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
