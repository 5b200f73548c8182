namespace DataLayer.Models.Request.Quiz_Request
{
    // One question of a quiz as stored in Quiz_Creation.quiz_questions.
    public class QuizQuestion
    {
        public string Question { get; set; }
        public List<string> Options { get; set; }
        public string CorrectAnswer { get; set; }
    }
}
