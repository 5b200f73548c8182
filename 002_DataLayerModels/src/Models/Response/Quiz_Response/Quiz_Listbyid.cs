/*
 * Holds one quiz with its ids, deletion flag, texts, status and creator.
 */
using DataLayer.Models.Enums;

namespace DataLayer.Models.Response.Quiz_Response
{
    // One quiz with the title of its course.
    public class Quiz_Listbyid
    {
        public int quiz_id { get; set; }
        public int courseadmin_id { get; set; }
        /// <summary>
        /// Is_deleted defaults to false when not set.
        /// </summary>
        public bool Is_deleted { get; set; }
        public int course_id { get; set; }
        public int quiz_categoryid { get; set; }
        public string quiz_refid { get; set; }
        public string quiz_title { get; set; }
        public string quiz_desc { get; set; }
        /// <summary>
        /// quiz_questions is one string rather than a list.
        /// </summary>
        public string quiz_questions { get; set; }
        public Status status { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
        public string course_name { get; set; }
    }
}
