/*
 * A new quiz for courseadmin_id and course_id with a category, title, description and questions,
 * each a QuizQuestion with options and a correct answer, plus a Status and the creator.
 */
using DataLayer.Models.Enums;

namespace DataLayer.Models.Request.Quiz_Request
{
    public class Quiz_Create
    {
        public int courseadmin_id { get; set; }
        public int course_id { get; set; }
        public int quiz_categoryid { get; set; }
        public string quiz_title { get; set; }
        public string quiz_desc { get; set; }
        public List<QuizQuestion> quiz_questions { get; set; }
        public Status status { get; set; }
        public int? created_by { get; set; }
    }
}
