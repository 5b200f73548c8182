using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Quiz_
{
    // A user's graded answers to a quiz, with the badge earned.
    public class QuizSubmission
    {
        [Key]
        public int id { get; set; }
        public int user_id { get; set; }
        public string Badge { get; set; }
    }
}
