using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Quiz_
{
    // A user's answers to a quiz with the mark, Pass/Fail and badge they earned.
    public class QuizSubmission
    {
        [Key]
        public int id { get; set; }
        public int quiz_id { get; set; }
        public int courseadmin_id { get; set; }
        public int user_id { get; set; }
        public string company_name { get; set; }
        public string quiz_submission_json { get; set; }
        public decimal Quiz_Submission_mark { get; set; }
        public string Quiz_Submission_Status { get; set; }
        public string Badge { get; set; }
        public DateTime? completion_date { get; set; }
    }
}
