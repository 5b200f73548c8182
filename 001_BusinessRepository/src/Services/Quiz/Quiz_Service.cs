/*
 * Keeps quizzes and their submissions in the database through one EF Core context: creating,
 * editing, changing status, soft-deleting, listing and grading them. Questions are kept as a JSON
 * string on each quiz row. CreateQuiz and UpdateQuiz write that string, and CreateQuizSubmission
 * reads it back to score answers by position. Most read methods skip rows whose Is_deleted flag is
 * set, so DeleteQuiz hides a quiz from them without removing the row. GetAllQuizAsync offers only
 * the categories that no live quiz is using yet.
 */
using BusinessRepository.IServices.IQuiz;
using DataLayer;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Master.Course_Admin;
using DataLayer.Models.Master.Program;
using DataLayer.Models.Master.Quiz_;
using DataLayer.Models.Master.train;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Quiz_Request;
using DataLayer.Models.Request.Tutorial;
using DataLayer.Models.Response.Company;
using DataLayer.Models.Response.Quiz_Response;
using DataLayer.Models.Response.Tutorial;
using EntityFrameworkPaginateCore.Extension;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Quiz
{
    /// <summary>
    /// Each write method commits its own changes with a single SaveChangesAsync call before
    /// returning, so no call depends on another having run first.
    /// </summary>
    public class Quiz_Service : IQuiz_Service
    {
        /// <summary>
        /// The only state the service holds; every query and write in this class goes through this
        /// context.
        /// </summary>
        private readonly TruckDbContext _truckDbContext;

        public Quiz_Service(TruckDbContext truckDbContext)
        {
            _truckDbContext = truckDbContext;
        }

        /// <summary>
        /// The reference id comes from the highest existing quiz_id plus one, so it follows the
        /// table's key order rather than a separate counter.
        /// </summary>
        public async Task<Quiz_Creation> CreateQuiz(Quiz_Create quiz_Create)
        {
            // Get the last created quiz_refid to generate the next one
            var lastQuiz = await _truckDbContext.Quiz_Creations
                .OrderByDescending(t => t.quiz_id)  // Sort by id descending
                .FirstOrDefaultAsync();  // Get the last created quiz

            string newQuizRefId;

            if (lastQuiz == null)
            {
                newQuizRefId = "QZ0-1"; // Start with QZ0-1 if no quizzes exist
            }
            else
            {
                // For example, if the highest quiz_id is 41, newId is 42 and the reference becomes
                // "QZ0-42".
                int newId = lastQuiz.quiz_id + 1; // Increment the last quiz_id
                newQuizRefId = $"QZ0-{newId}"; // Format new quiz reference
            }

            // Serialize the quiz questions list into a JSON string
            string quizQuestionsJson = JsonConvert.SerializeObject(quiz_Create.quiz_questions);

            // Update fields are left at their defaults here and are set only by UpdateQuiz.
            var quiz_creation = new Quiz_Creation
            {
                quiz_refid = newQuizRefId, // Automatically generated quiz_refid
                courseadmin_id = quiz_Create.courseadmin_id,
                course_id = quiz_Create.course_id,
                quiz_categoryid = quiz_Create.quiz_categoryid,
                quiz_title = quiz_Create.quiz_title,
                quiz_desc = quiz_Create.quiz_desc,
                quiz_questions = quizQuestionsJson,  // Store JSON string
                status = quiz_Create.status,
                created_by = quiz_Create.created_by,
                created_at = DateTime.UtcNow
            };

            _truckDbContext.Quiz_Creations.Add(quiz_creation);
            await _truckDbContext.SaveChangesAsync();

            return quiz_creation;
        }

        /// <summary>
        /// The quiz is looked up by quiz_id alone. Only the title, description, questions, status
        /// and the update audit fields change, while the reference id, course, category and creator
        /// stay as created.
        /// </summary>
        public async Task<Quiz_Creation> UpdateQuiz(Quiz_Update quiz_Update)
        {
            // Get the quiz to update
            var existingQuiz = await _truckDbContext.Quiz_Creations
                .FirstOrDefaultAsync(q => q.quiz_id == quiz_Update.quiz_id);
            // A null result tells the caller that no quiz has that id, and nothing is saved.
            if (existingQuiz == null)
                return null;

            // Serialize the quiz_questions into a JSON string
            string quizQuestionsJson = JsonConvert.SerializeObject(quiz_Update.quiz_questions);

            // Update the quiz data
            existingQuiz.quiz_title = quiz_Update.quiz_title;
            existingQuiz.quiz_desc = quiz_Update.quiz_desc;
            // The new question list replaces the stored JSON as a whole; nothing is merged with
            // the old questions.
            existingQuiz.quiz_questions = quizQuestionsJson;  // Store JSON string
            existingQuiz.status = quiz_Update.status;
            existingQuiz.updated_by = quiz_Update.updated_by;
            existingQuiz.updated_at = DateTime.UtcNow;

            // Update the modified quiz
            _truckDbContext.Quiz_Creations.Update(existingQuiz);
            await _truckDbContext.SaveChangesAsync();

            return existingQuiz;
        }

        /// <summary>
        /// The quiz is found by primary key with no Is_deleted check, so a soft-deleted quiz can
        /// still have its status changed.
        /// </summary>
        public async Task<bool> UpdateQuizStatus(Update_Status update_Status)
        {
            var quiz = await _truckDbContext.Quiz_Creations.FindAsync(update_Status.Id);
            if (quiz == null)
            {
                return false;
            }

            // isActive is taken as the numeric value of Status. A number that is not a defined
            // member returns false and nothing is saved.
            if (Enum.IsDefined(typeof(Status), update_Status.isActive))
            {
                quiz.status = (Status)update_Status.isActive;
                await _truckDbContext.SaveChangesAsync();
                return true;
            }

            return false;
        }

        /// <summary>
        /// A soft delete keeps the row and records who deleted it and when. Calling it again on the
        /// same id returns true and overwrites deleted_by and deleted_at.
        /// </summary>
        public async Task<bool> DeleteQuiz(int id, int deleted_by)
        {
            var quiz = await _truckDbContext.Quiz_Creations.FindAsync(id);
            if (quiz == null)
            {
                return false;
            }

            quiz.Is_deleted = true;
            quiz.deleted_by = deleted_by;
            quiz.deleted_at = DateTime.UtcNow;
            _truckDbContext.Quiz_Creations.Update(quiz);
            await _truckDbContext.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// The inner joins drop any quiz whose category, or whose category's course, has no
        /// matching row. The course join goes through the category's course_id, not the quiz's. The
        /// tuple holds the requested page, the count of all filtered rows and the category ids of
        /// all filtered rows.
        /// </summary>
        public async Task<(List<QuizWithCategory> data, int TotalCount, List<int> CourseIds)> GetQuizAsync(Product_pagiingReqeust queryParameters)
        {
            // Base query for active quizzes
            IQueryable<QuizWithCategory> query = from q in _truckDbContext.Quiz_Creations
                                           join qt in _truckDbContext.Quiz_Categories
                                           on q.quiz_categoryid equals qt.quiz_typeid
                                           join cs in _truckDbContext.Course_Creations
                                           on qt.course_id equals cs.course_id
                                           where q.Is_deleted == false
                                           select new QuizWithCategory
                                           {
                                               quiz_id = q.quiz_id,
                                               quiz_refid = q.quiz_refid,
                                               quiz_title = q.quiz_title,
                                               quiz_desc = q.quiz_desc,
                                               quiz_questions = q.quiz_questions,
                                               quiz_categoryid = q.quiz_categoryid,
                                               quiz_type = qt.quiz_type,
                                               courseadmin_id = q.courseadmin_id,
                                               course_id = q.course_id,
                                               status = q.status,
                                               created_by = q.created_by,
                                               created_at = q.created_at
                                           };

            // Apply filters
            if (!String.IsNullOrEmpty(queryParameters.created_date))
            {
                // The date is parsed with invariant culture, and DateDiffDay becomes a SQL day
                // difference, so any time on that calendar day matches. A string that cannot be
                // parsed throws here.
                var createdDate = DateTime.Parse(queryParameters.created_date, System.Globalization.CultureInfo.InvariantCulture);
                query = query.Where(p => EF.Functions.DateDiffDay(createdDate, p.created_at) == 0);
            }
            // Both text filters always run and match case-insensitive substrings, so an empty
            // search string matches every row.
            query = query.Where(p => p.quiz_title.ToLower().Contains(queryParameters.searchName.ToLower()));
            query = query.Where(p => p.quiz_type.ToLower().Contains(queryParameters.searchType.ToLower()));

            // Courseadmin id filtering and enum casting
            query = query.Where(p => p.courseadmin_id == queryParameters.courseadminid);

            if (!String.IsNullOrEmpty(queryParameters.status))
            {
                // Parsing ignores case, so "active" selects Status.Active. A value that cannot be
                // parsed leaves the status filter off instead of failing.
                if (Enum.TryParse<Status>(queryParameters.status, true, out var status))
                {
                    query = query.Where(p => p.status == status);
                }
            }

            // Get quiz category IDs (before pagination)
            var quizIds = await query.Select(p => p.quiz_categoryid).ToListAsync();

            // Calculate total count
            var totalCount = await query.CountAsync();

            // Apply pagination
            query = query.Paginate(queryParameters);

            // Execute and return as list
            var quiz = await query.ToListAsync();
            return (quiz, totalCount, quizIds);
        }

        /// <summary>
        /// All three conditions must hold: the quiz id, the owning course admin and the not-deleted
        /// flag. Otherwise the result is null. course_name is read through the Course_ navigation
        /// inside the projection.
        /// </summary>
        public async Task<Quiz_Listbyid> GetQuizById(int quiz_id, int courseadmin_id)
        {
            var quiz = await _truckDbContext.Quiz_Creations
                        .Where(p => p.quiz_id == quiz_id && p.courseadmin_id == courseadmin_id && p.Is_deleted == false)
                        .Include(q => q.Course_)
                        .Select(q => new Quiz_Listbyid
                        {
                            quiz_id = q.quiz_id,
                            courseadmin_id = q.courseadmin_id,
                            Is_deleted = q.Is_deleted,
                            course_id = q.course_id,
                            quiz_categoryid = q.quiz_categoryid,
                            quiz_refid = q.quiz_refid,
                            quiz_title = q.quiz_title,
                            quiz_desc = q.quiz_desc,
                            quiz_questions = q.quiz_questions,
                            status = q.status,
                            created_by = q.created_by,
                            created_at = q.created_at,
                            course_name = q.Course_.course_title
                        })
                        .FirstOrDefaultAsync();

            return quiz;
        }


        /// <summary>
        /// The used-category list counts non-deleted quizzes from every course admin. A category in
        /// use anywhere is therefore left out, and it becomes available again once its quiz is
        /// soft-deleted.
        /// </summary>
        public async Task<List<Quiz_CategoryDto>> GetAllQuizAsync(int courseAdminId)
        {
            // Get quiz categories already used by a quiz that is not deleted
            var existingQuizTypeIds = await _truckDbContext.Quiz_Creations
                .Where(qc => qc.Is_deleted == false)
                .Select(qc => qc.quiz_categoryid)
                .Distinct()
                .ToListAsync();

            // Filter quiz categories that match the course admin
            var availableQuizCategoriesQuery = _truckDbContext.Quiz_Categories
                .Where(qc => qc.status == Status.Active  // Active categories
                             && qc.Course_Creation.courseadmin_id == courseAdminId
                             && qc.Course_Creation.status == (int)Status.Active
                             && !existingQuizTypeIds.Contains(qc.quiz_typeid));

            // Project the result
            var availableQuizCategories = await availableQuizCategoriesQuery
                .Select(qc => new Quiz_CategoryDto
                {
                    quiz_typeid = qc.quiz_typeid,
                    course_id = qc.course_id,
                    course_name = qc.Course_Creation.course_title,
                    status = qc.status,
                })
                .ToListAsync();

            return availableQuizCategories;
        }

        /// <summary>
        /// The quiz's own category id goes into quiz_typeid. The result is wrapped as
        /// prefilledData.CurrentQuizDetails, and the list is empty when no quiz matches. Deleted
        /// quizzes are not filtered out.
        /// </summary>
        public async Task<object> GetAllQuizEditAsync(int quizId, int courseAdminId)
        {
            var currentQuizDetails = await _truckDbContext.Quiz_Creations.Where(qc => qc.quiz_id == quizId && qc.courseadmin_id == courseAdminId)
                    .Select(qc => new Quiz_CategoryDto
                    {
                        quiz_typeid = qc.quiz_categoryid,
                        course_id = qc.course_id,
                        course_name = qc.Course_.course_title,
                        status = qc.status,
                    }).ToListAsync();

            // Prepare the response
            var response = new
            {
                prefilledData =  new { CurrentQuizDetails = currentQuizDetails }
            };

            return response;

        }

        /// <summary>
        /// The stored company name is the domain plus ".mom", so a domain of "acme" is saved as
        /// "acme.mom".
        /// </summary>
        public async Task<QuizSubmission> CreateQuizSubmission(QuizSubmission_Create quizSubmission_create,string domainname)
        {
            // Fetch Connection String
            string companyName = domainname+".mom";
            var conn = await _truckDbContext.company
            .Where(c => c.domain_name == companyName)
            .Select(c => new  { connection_string = c.connection_string })
            .FirstOrDefaultAsync();

            // Fetch Quiz and validate
            var quiz = await _truckDbContext.Quiz_Creations
                .FirstOrDefaultAsync(q => q.quiz_id == quizSubmission_create.quiz_id);

            // The quiz is read by id alone, with no course admin or deleted check, and a missing
            // quiz throws instead of returning null.
            if (quiz == null)
                throw new KeyNotFoundException("Quiz not found");

            // The stored question JSON must map to a list of QuizQuestion, because each item's
            // CorrectAnswer is compared below.
            var quizQuestions = JsonConvert.DeserializeObject<List<QuizQuestion>>(quiz.quiz_questions);
            int correctCount = 0;

            // Calculate Score
            for (int i = 0; i < quizQuestions.Count; i++)
            {
                // Answers are matched to questions by index. Missing answers count as wrong and
                // extra answers are ignored. With 4 questions and 3 answers of which 2 match,
                // correctCount is 2.
                if (i < quizSubmission_create.Answers.Count && quizQuestions[i].CorrectAnswer == quizSubmission_create.Answers[i])
                    correctCount++;
            }

            // The cast to decimal happens before dividing, so 3 of 4 gives 75 rather than the 0
            // that integer division would give.
            decimal quizSubmission_mark = (decimal)correctCount / quizQuestions.Count * 100;
            // Pass status and badge use separate thresholds. A mark of 50 passes with badge
            // "Beginner", 45 fails but still gets "Beginner", and 30 gets "Fail" for both.
            string status = quizSubmission_mark >= 50 ? "Pass" : "Fail";
            string badge = quizSubmission_mark >= 80 ? "Expert" :
                           quizSubmission_mark >= 60 ? "Intermediate" :
                           quizSubmission_mark >= 40 ? "Beginner" : "Fail";

            // Check if Submission Exists
            var existingSubmission = await _truckDbContext.Quiz_Submissions
                .FirstOrDefaultAsync(qs => qs.user_id == quizSubmission_create.user_id
                                        && qs.quiz_id == quizSubmission_create.quiz_id
                                        && qs.courseadmin_id == quizSubmission_create.courseadmin_id);

            QuizSubmission quizSubmission;

            if (existingSubmission != null)
            {
                // Update existing submission
                existingSubmission.quiz_submission_json = JsonConvert.SerializeObject(quizSubmission_create.Answers);
                existingSubmission.Quiz_Submission_mark = quizSubmission_mark;
                existingSubmission.Quiz_Submission_Status = status;
                existingSubmission.company_name = companyName;
                existingSubmission.Badge = badge;
                existingSubmission.completion_date = DateTime.UtcNow;
                _truckDbContext.Quiz_Submissions.Update(existingSubmission);
                quizSubmission = existingSubmission;
            }
            else
            {
                // Create new submission
                var newQuizSubmission = new QuizSubmission
                {
                    quiz_id = quizSubmission_create.quiz_id,
                    courseadmin_id = quizSubmission_create.courseadmin_id,
                    quiz_submission_json = JsonConvert.SerializeObject(quizSubmission_create.Answers),
                    Quiz_Submission_mark = quizSubmission_mark,
                    user_id = quizSubmission_create.user_id,
                    company_name = companyName,
                    Quiz_Submission_Status = status,
                    Badge = badge,
                    completion_date = DateTime.UtcNow
                };

                _truckDbContext.Quiz_Submissions.Add(newQuizSubmission);
                quizSubmission = newQuizSubmission;
            }

            // Save changes
            await _truckDbContext.SaveChangesAsync();

            return quizSubmission;
        }

        /// <summary>
        /// Only active, non-deleted quizzes for this admin and course are returned. AsNoTracking
        /// means changes made to these entities are not saved unless they are attached to the
        /// context again.
        /// </summary>
        public async Task<List<Quiz_Creation>> GetQuizzesByCourseAdminAndCourseAsync(int courseadminId, int courseId)
        {
            return await _truckDbContext.Quiz_Creations
                    .AsNoTracking()
                    .Where(q => q.courseadmin_id == courseadminId && q.course_id == courseId && q.Is_deleted == false && q.status == Status.Active)
                    .ToListAsync();

        }
    }
}
