namespace DataLayer.Models.Request.Quiz_Request
{
    // A user's answers to a quiz, one per question in order.
    public class QuizSubmission_Create
    {
        public int quiz_id { get; set; }
        public int courseadmin_id { get; set; }
        public int user_id { get; set; }
        public List<string> Answers { get; set; }
    }
}
