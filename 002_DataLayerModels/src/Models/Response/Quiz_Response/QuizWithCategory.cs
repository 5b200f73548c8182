/*
 * Holds a quiz for listing with its category id, type, course and provider ids, status and
 * creator.
 */
using DataLayer.Models.Enums;

namespace DataLayer.Models.Response.Quiz_Response
{
    // A quiz as listed, with the name of its category.
    public class QuizWithCategory
    {
        public int quiz_id { get; set; }
        public string quiz_refid { get; set; }
        public string quiz_title { get; set; }
        public string quiz_desc { get; set; }
        /// <summary>
        /// quiz_questions holds all the questions as one string, not as a list.
        /// </summary>
        public string quiz_questions { get; set; }
        public int quiz_categoryid { get; set; }
        public string quiz_type { get; set; }
        public int courseadmin_id { get; set; }
        public int course_id { get; set; }
        public Status status { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
    }
}
