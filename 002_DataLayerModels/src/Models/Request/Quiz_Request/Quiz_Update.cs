/*
 * Replaces a quiz's title, description, questions and status by quiz_id; owner, course and
 * category are not among its fields.
 */
using DataLayer.Models.Enums;

namespace DataLayer.Models.Request.Quiz_Request
{
    public class Quiz_Update
    {
        public int quiz_id { get; set; }
        public string quiz_title { get; set; }
        public string quiz_desc { get; set; }
        public List<QuizQuestion> quiz_questions { get; set; }
        public Status status { get; set; }
        public int? updated_by { get; set; }
    }
}
