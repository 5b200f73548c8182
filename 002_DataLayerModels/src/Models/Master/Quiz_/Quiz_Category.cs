/*
 * Maps a quiz category tied to one course.
 */
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Course_Admin;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Master.Quiz_
{
    // A quiz slot of a course (Quiz_Creation.quiz_categoryid); one quiz takes it.
    public class Quiz_Category
    {
        [Key]
        public int quiz_typeid { get; set; }
        public string quiz_type { get; set; }
        public int course_id { get; set; }
        /// <summary>
        /// Navigation to the course, joined on course_id against Course_Creation.course_id.
        /// </summary>
        [ForeignKey("course_id")]
        public Course_Creation Course_Creation { get; set; }
        /// <summary>
        /// Shared Status enum; a default 0 names no member.
        /// </summary>
        public Status status { get; set; }
    }
}
