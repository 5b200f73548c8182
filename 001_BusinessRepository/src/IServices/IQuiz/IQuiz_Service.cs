/*
 * Declares quiz operations that Quiz_Service implements. Only CreateQuizSubmission takes a domain
 * name; the rest are keyed by quiz, course admin or course ids. GetQuizAsync returns a third tuple
 * element, a list of course ids, besides the rows and their count.
 */
using DataLayer.Models.Master.Quiz_;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Quiz_Request;
using DataLayer.Models.Response.Quiz_Response;

namespace BusinessRepository.IServices.IQuiz
{
    public interface IQuiz_Service
    {
        Task<Quiz_Creation> CreateQuiz(Quiz_Create quiz_Create);
        Task<Quiz_Creation> UpdateQuiz(Quiz_Update quiz_Update);
        Task<bool> UpdateQuizStatus(Update_Status update_Status);
        Task<bool> DeleteQuiz(int id, int deleted_by);
        Task<(List<QuizWithCategory> data, int TotalCount, List<int> CourseIds)> GetQuizAsync(Product_pagiingReqeust queryParameters);
        Task<Quiz_Listbyid> GetQuizById(int quiz_id, int courseadmin_id);
        Task<List<Quiz_CategoryDto>> GetAllQuizAsync(int courseAdminId);
        Task<object> GetAllQuizEditAsync(int quizId, int courseAdminId);
        Task<QuizSubmission> CreateQuizSubmission(QuizSubmission_Create quizSubmission_create, string domainname);
        Task<List<Quiz_Creation>> GetQuizzesByCourseAdminAndCourseAsync(int courseadminId, int courseId);
    }
}
