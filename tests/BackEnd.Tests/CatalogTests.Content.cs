/*
 * Exercises the product, quiz and tutorial services against the database and the wwwroot folder
 * reached through the shared fixture. Owners and categories are seeded directly on the
 * TruckDbContext, and the services are then driven against them. Seeding helpers save in stages
 * because later rows need the ids generated by earlier saves. Each test checks a round trip:
 * create and read back, update, status switch, soft delete, and paging with search. Reflection
 * reads fields from results whose static type the test does not use. Quiz tests also trace how
 * submitted answers become a mark, a pass or fail status and a badge.
 */
using BusinessRepository.IServices.IProduct;
using BusinessRepository.IServices.IQuiz;
using BusinessRepository.IServices.ITutorial;
using DataLayer;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Course_Admin;
using DataLayer.Models.Master.Product_;
using DataLayer.Models.Master.Quiz_;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Product_Details;
using DataLayer.Models.Request.Quiz_Request;
using DataLayer.Models.Request.Tutorial;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace BackEnd.Tests
{
    public partial class CatalogTests
    {
        /// <summary>
        /// Looks up a public instance property by name and returns its boxed value. GetProperty
        /// returns null for an unknown name, so a misspelt name surfaces as a
        /// NullReferenceException rather than as an assertion failure.
        /// </summary>
        private static object Prop(object item, string name) => item.GetType().GetProperty(name).GetValue(item);

        /// <summary>
        /// Seeds a seller (cour_type 2), an active category and an inactive one. The inactive
        /// category gives the active-category listing a row it must drop. The method returns only
        /// after saving, so both returned entities carry their generated ids.
        /// </summary>
        private async Task<(courseadmin Seller, Product_Catagory Kind)> SeedSellerAsync()
        {
            var master = _fx.Get<TruckDbContext>();
            var seller = new courseadmin { cour_type = 2, cour_companyname = "Seller", status = Status.Active };
            var kind = new Product_Catagory { prod_type = "Tools", status = Status.Active };
            master.AddRange(seller, kind, new Product_Catagory { prod_type = "Retired", status = Status.Inactive });
            await master.SaveChangesAsync();
            return (seller, kind);
        }

        private static Product_Create NewProduct(int seller, int kind, string title) => new Product_Create
        {
            courseadmin_id = seller, prod_categoryid = kind, prod_title = title, ProductDesc = "desc", contact_email = title + "@shop.test",
            contact_number = "555", ProductImages = new List<string> { "/Images/a.png" }, status = Status.Active, created_by = 1,
        };

        [Fact]
        public async Task Uploads_a_product_image_under_wwwroot()
        {
            // Three arbitrary bytes let the test compare the stored file with the upload byte for
            // byte.
            var bytes = new byte[] { 9, 8, 7 };
            var path = await _fx.Get<IProduct_Service>().UploadImages(new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", "chain.png"));
            // The returned value is a web path: "/Images/", a 36-character GUID, then the upload's
            // extension.
            Assert.Matches("^/Images/[0-9a-f-]{36}\\.png$", path);
            // The web path is resolved under wwwroot in the current directory, so the test and the
            // service must share a working directory.
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot" + path)));
            // A null file yields an empty string instead of an exception.
            Assert.Equal("", await _fx.Get<IProduct_Service>().UploadImages(null));
            // An .html upload is refused with InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _fx.Get<IProduct_Service>().UploadImages(new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", "page.html")));
        }

        [Fact]
        public async Task Creates_a_product_and_reads_it_with_its_category()
        {
            var (seller, kind) = await SeedSellerAsync();
            var created = await _fx.Get<IProduct_Service>().CreateProduct(NewProduct(seller.courseadmin_id, kind.prod_typeid, "Jack"));
            // The reference id is built from the generated key: "PR0-" followed by prod_id.
            Assert.Equal($"PR0-{created.prod_id}", created.prod_refid);
            // The image list is stored as a JSON array string.
            Assert.Equal("[\"/Images/a.png\"]", created.product_image);

            // Reading takes the owning seller's id. Under any other seller id the same product
            // reads as null.
            var read = await _fx.Get<IProduct_Service>().GetProductById(created.prod_id, seller.courseadmin_id);
            // prod_typename is joined from the category row, so "Tools" comes from the seeded
            // category.
            Assert.Equal(("Jack", "Tools"), ((string)Prop(read, "prod_title"), (string)Prop(read, "prod_typename")));
            Assert.Null(await _fx.Get<IProduct_Service>().GetProductById(created.prod_id, seller.courseadmin_id + 1));
        }

        [Fact]
        public async Task Updates_a_product_sets_its_status_and_soft_deletes_it()
        {
            var (seller, kind) = await SeedSellerAsync();
            var created = await _fx.Get<IProduct_Service>().CreateProduct(NewProduct(seller.courseadmin_id, kind.prod_typeid, "Lamp"));
            var products = _fx.Get<IProduct_Service>();
            // The update replaces the title and the whole image list, and the stored JSON reflects
            // the new two-element list.
            var updated = await products.UpdateProduct(new Update_Product
            {
                productId = created.prod_id, prod_title = "Lamp 2", prod_categoryid = kind.prod_typeid, ProductImages = new List<string> { "/x.png", "/y.png" },
                status = Status.Active, updated_by = 4,
            });
            Assert.Equal(("Lamp 2", "[\"/x.png\",\"/y.png\"]"), (updated.prod_title, updated.product_image));
            // An unknown product id makes UpdateProduct throw a plain Exception. ThrowsAsync
            // matches the exact type, so a derived exception type would fail this assertion.
            await Assert.ThrowsAsync<Exception>(() => products.UpdateProduct(new Update_Product { productId = -1 }));

            // isActive 2 is accepted and stores Status.Inactive, as the read below confirms.
            // isActive 0 is refused with false.
            Assert.True(await products.UpdateProductStatus(new Update_Status { Id = created.prod_id, isActive = 2 }));
            Assert.False(await products.UpdateProductStatus(new Update_Status { Id = created.prod_id, isActive = 0 }));
            Assert.Equal(Status.Inactive, (Status)Prop(await _fx.Get<IProduct_Service>().GetProductById(created.prod_id, seller.courseadmin_id), "status"));

            // The delete is soft: it returns true for an existing id and false for an unknown one,
            // and afterwards GetProductById no longer finds the row.
            Assert.True(await products.Deleteproduct(created.prod_id, 4));
            Assert.False(await products.Deleteproduct(-1, 4));
            Assert.Null(await _fx.Get<IProduct_Service>().GetProductById(created.prod_id, seller.courseadmin_id));
        }

        [Fact]
        public async Task Pages_a_providers_products_with_their_categories_and_lists_active_categories()
        {
            var (seller, kind) = await SeedSellerAsync();
            // The titles sort as Axe, Bolt, Clamp, so a descending sort puts Clamp and Bolt on a
            // first page of two.
            foreach (var title in new[] { "Axe", "Bolt", "Clamp" })
                await _fx.Get<IProduct_Service>().CreateProduct(NewProduct(seller.courseadmin_id, kind.prod_typeid, title));
            var products = _fx.Get<IProduct_Service>();
            // total counts every match (3), while the page holds only PageSize rows.
            var (page, total) = await products.GetProductsAsync(new Product_pagiingReqeust { courseadminid = seller.courseadmin_id, SortBy = "prod_title", SortDescending = true, PageNumber = 1, PageSize = 2 });
            Assert.Equal(3, total);
            Assert.Equal(new[] { "Clamp", "Bolt" }, page.Select(p => p.prod_title));
            Assert.Equal("Tools", page[0].prod_typename);
            // "Bolt@" can only match a contact email, which shows the search covers that field.
            // PageSize -1 with no page number still returns the match.
            var (found, one) = await products.GetProductsAsync(new Product_pagiingReqeust { courseadminid = seller.courseadmin_id, SearchTerm = "Bolt@", PageSize = -1 });
            Assert.Equal((1, "Bolt"), (one, found.Single().prod_title));
            // Sorting by courseadmin_id is accepted and still returns all three of this seller's
            // products.
            var (byAdmin, _) = await products.GetProductsAsync(new Product_pagiingReqeust { courseadminid = seller.courseadmin_id, SortBy = "courseadmin_id", PageSize = -1 });
            Assert.Equal(3, byAdmin.Count(p => p.courseadmin_id == seller.courseadmin_id));

            // GetAllProductAsync returns categories, not products, and the seeded inactive
            // category must be absent.
            var categories = await products.GetAllProductAsync();
            Assert.Contains(categories, c => c.prod_typeid == kind.prod_typeid);
            Assert.DoesNotContain(categories, c => c.status != Status.Active);
        }

        /// <summary>
        /// Bundles the rows SeedSchoolAsync creates so tests can reach the admin, the course and
        /// both quiz categories.
        /// </summary>
        private sealed record School(courseadmin Admin, Course_Creation Course, Quiz_Category First, Quiz_Category Second);

        /// <summary>
        /// Seeds a course admin (cour_type 1), a course category, one course and two active quiz
        /// categories for that course.
        /// </summary>
        private async Task<School> SeedSchoolAsync()
        {
            var master = _fx.Get<TruckDbContext>();
            var admin = new courseadmin { cour_type = 1, cour_companyname = "School", status = Status.Active };
            var category = new Course_Category { category_name = "Driving" };
            master.AddRange(admin, category);
            // The admin and category are saved first because the course needs their generated ids.
            await master.SaveChangesAsync();
            var course = new Course_Creation { courseadmin_id = admin.courseadmin_id, course_categoryid = category.cour_categoryid, course_title = "Hazmat", status = 1 };
            master.Add(course);
            // Saved again so course_id exists before the quiz categories reference it.
            await master.SaveChangesAsync();
            var first = new Quiz_Category { quiz_type = "Final exam", course_id = course.course_id, status = Status.Active };
            var second = new Quiz_Category { quiz_type = "Warm-up", course_id = course.course_id, status = Status.Active };
            master.AddRange(first, second);
            await master.SaveChangesAsync();
            return new School(admin, course, first, second);
        }

        /// <summary>
        /// Questions are numbered from 1 and alternate their correct answer: odd questions expect
        /// "a" and even ones "b". With five questions the key is a, b, a, b, a.
        /// </summary>
        private static List<QuizQuestion> Questions(int count) => Enumerable.Range(1, count)
            .Select(i => new QuizQuestion { Question = "Q" + i, Options = new List<string> { "a", "b" }, CorrectAnswer = i % 2 == 0 ? "b" : "a" }).ToList();

        /// <summary>
        /// Builds a quiz in the given quiz category (slot), with five questions unless told
        /// otherwise.
        /// </summary>
        private static Quiz_Create NewQuiz(School s, Quiz_Category slot, string title, int questions = 5) => new Quiz_Create
        {
            courseadmin_id = s.Admin.courseadmin_id, course_id = s.Course.course_id, quiz_categoryid = slot.quiz_typeid, quiz_title = title,
            quiz_desc = "desc", quiz_questions = Questions(questions), status = Status.Active, created_by = 1,
        };

        [Fact]
        public async Task Creates_updates_and_reads_a_quiz_with_its_course()
        {
            var s = await SeedSchoolAsync();
            var created = await _fx.Get<IQuiz_Service>().CreateQuiz(NewQuiz(s, s.First, "Placards"));
            // Quiz reference ids are "QZ0-" followed by the generated quiz_id.
            Assert.Equal($"QZ0-{created.quiz_id}", created.quiz_refid);
            // The update replaces the title and the question list, here cutting five questions
            // down to two.
            var updated = await _fx.Get<IQuiz_Service>().UpdateQuiz(new Quiz_Update { quiz_id = created.quiz_id, quiz_title = "Placards 2", quiz_questions = Questions(2), status = Status.Active });
            Assert.Equal("Placards 2", updated.quiz_title);
            // An unknown quiz id makes UpdateQuiz return null instead of throwing, unlike the
            // product service.
            Assert.Null(await _fx.Get<IQuiz_Service>().UpdateQuiz(new Quiz_Update { quiz_id = -1, quiz_title = "None", quiz_questions = Questions(1) }));

            var read = await _fx.Get<IQuiz_Service>().GetQuizById(created.quiz_id, s.Admin.courseadmin_id);
            Assert.Equal(("Placards 2", "Hazmat"), (read.quiz_title, read.course_name));
            // Questions are stored as JSON text that includes each CorrectAnswer. Question 2 of
            // the updated list expects "b".
            Assert.Contains("\"CorrectAnswer\":\"b\"", read.quiz_questions);
            // Reading is scoped to the owning admin, so another admin id returns null.
            Assert.Null(await _fx.Get<IQuiz_Service>().GetQuizById(created.quiz_id, s.Admin.courseadmin_id + 1));
        }

        [Fact]
        public async Task Sets_a_quiz_status_and_soft_deletes_it()
        {
            var s = await SeedSchoolAsync();
            var created = await _fx.Get<IQuiz_Service>().CreateQuiz(NewQuiz(s, s.First, "Signs"));
            var quizzes = _fx.Get<IQuiz_Service>();
            // isActive 2 sets Inactive and 9 is refused.
            Assert.True(await quizzes.UpdateQuizStatus(new Update_Status { Id = created.quiz_id, isActive = 2 }));
            Assert.False(await quizzes.UpdateQuizStatus(new Update_Status { Id = created.quiz_id, isActive = 9 }));
            Assert.Equal(Status.Inactive, (await _fx.Get<IQuiz_Service>().GetQuizById(created.quiz_id, s.Admin.courseadmin_id)).status);
            // After the soft delete the quiz can no longer be read, and its category appears again
            // in GetAllQuizAsync. Deleting therefore frees the category for a new quiz.
            Assert.True(await quizzes.DeleteQuiz(created.quiz_id, 1));
            Assert.False(await quizzes.DeleteQuiz(-1, 1));
            Assert.Null(await _fx.Get<IQuiz_Service>().GetQuizById(created.quiz_id, s.Admin.courseadmin_id));
            Assert.Contains(await _fx.Get<IQuiz_Service>().GetAllQuizAsync(s.Admin.courseadmin_id), c => c.quiz_typeid == s.First.quiz_typeid);
        }

        [Fact]
        public async Task Pages_a_course_admins_quizzes_with_their_category()
        {
            var s = await SeedSchoolAsync();
            // A second school adds another admin whose quiz also matches "Tyre" and must be
            // filtered out by courseadminid.
            var other = await SeedSchoolAsync();
            await _fx.Get<IQuiz_Service>().CreateQuiz(NewQuiz(s, s.First, "Tyres"));
            await _fx.Get<IQuiz_Service>().CreateQuiz(NewQuiz(s, s.Second, "Tyre pressure"));
            await _fx.Get<IQuiz_Service>().CreateQuiz(NewQuiz(other, other.First, "Tyres elsewhere"));

            // searchName matches titles case-insensitively, so "TYRE" finds "Tyres" and "Tyre
            // pressure". Status and created_date narrow the result further. The date is today in
            // UTC because the quizzes were just created.
            var (page, total, categoryIds) = await _fx.Get<IQuiz_Service>().GetQuizAsync(new Product_pagiingReqeust
            {
                courseadminid = s.Admin.courseadmin_id, searchName = "TYRE", status = "active", created_date = DateTime.UtcNow.ToString("yyyy-MM-dd"), PageNumber = 1, PageSize = 1,
            });
            // total and categoryIds describe both matches even though PageSize 1 returns a single
            // row.
            Assert.Equal(2, total);
            Assert.Equal(new[] { s.First.quiz_typeid, s.Second.quiz_typeid }, categoryIds.OrderBy(i => i));
            Assert.Equal(s.Admin.courseadmin_id, page.Single().courseadmin_id);
            // searchType matches the quiz category name, so "warm" finds only "Warm-up".
            var (warmUp, one, _) = await _fx.Get<IQuiz_Service>().GetQuizAsync(new Product_pagiingReqeust { courseadminid = s.Admin.courseadmin_id, searchType = "warm", PageSize = -1 });
            Assert.Equal((1, "Warm-up"), (one, warmUp.Single().quiz_type));
        }

        [Fact]
        public async Task Lists_free_quiz_categories_the_edit_view_and_the_quizzes_of_a_course()
        {
            // Both categories get a quiz, and the second quiz is then made inactive.
            var s = await SeedSchoolAsync();
            var taken = await _fx.Get<IQuiz_Service>().CreateQuiz(NewQuiz(s, s.First, "Taken"));
            var asleep = await _fx.Get<IQuiz_Service>().CreateQuiz(NewQuiz(s, s.Second, "Asleep"));
            await _fx.Get<IQuiz_Service>().UpdateQuizStatus(new Update_Status { Id = asleep.quiz_id, isActive = 2 });

            // No free category is left: the inactive quiz still occupies its category.
            Assert.Empty(await _fx.Get<IQuiz_Service>().GetAllQuizAsync(s.Admin.courseadmin_id));
            var master = _fx.Get<TruckDbContext>();
            var spare = new Quiz_Category { quiz_type = "Spare", course_id = s.Course.course_id, status = Status.Active };
            master.Add(spare);
            await master.SaveChangesAsync();
            // A category added afterwards is the only free one and carries its course's title as
            // course_name.
            var stillFree = (await _fx.Get<IQuiz_Service>().GetAllQuizAsync(s.Admin.courseadmin_id)).Single();
            Assert.Equal((spare.quiz_typeid, "Hazmat"), (stillFree.quiz_typeid, stillFree.course_name));

            // The edit view prefills the quiz's own category, which the free-category list leaves
            // out.
            var edit = await _fx.Get<IQuiz_Service>().GetAllQuizEditAsync(taken.quiz_id, s.Admin.courseadmin_id);
            // The prefilled data is reached through reflection and then cast to the DTO sequence.
            var details = (IEnumerable<DataLayer.Models.Response.Quiz_Response.Quiz_CategoryDto>)Prop(Prop(edit, "prefilledData"), "CurrentQuizDetails");
            Assert.Equal((s.First.quiz_typeid, "Hazmat"), (details.Single().quiz_typeid, details.Single().course_name));

            var ofCourse = await _fx.Get<IQuiz_Service>().GetQuizzesByCourseAdminAndCourseAsync(s.Admin.courseadmin_id, s.Course.course_id);
            // Only the still-active quiz comes back for the course, and the quiz set inactive
            // above is not among them.
            Assert.Equal(taken.quiz_id, ofCourse.Single().quiz_id);
        }

        [Fact]
        public async Task Takes_a_quiz_and_gets_its_mark_status_and_badge()
        {
            var s = await SeedSchoolAsync();
            var quiz = await _fx.Get<IQuiz_Service>().CreateQuiz(NewQuiz(s, s.First, "Brakes", questions: 5));
            // Local builder for one submission from user 501 to this quiz, with the answers given
            // in question order.
            QuizSubmission_Create Answers(params string[] answers) => new QuizSubmission_Create
            {
                quiz_id = quiz.quiz_id, courseadmin_id = s.Admin.courseadmin_id, user_id = 501, Answers = answers.ToList(),
            };

            // Against the key a, b, a, b, a, four of five answers match: 4/5 = 80, a pass with
            // badge "Expert". The company name comes back as "acme.mom" for the "acme" argument.
            var expert = await _fx.Get<IQuiz_Service>().CreateQuizSubmission(Answers("a", "b", "a", "b", "b"), "acme");
            Assert.Equal((80m, "Pass", "Expert", "acme.mom"), (expert.Quiz_Submission_mark, expert.Quiz_Submission_Status, expert.Badge, expert.company_name));
            // A second submission by the same user overwrites the first, so the id stays the same.
            // Two correct out of five give 40, a fail with badge "Beginner".
            var retake = await _fx.Get<IQuiz_Service>().CreateQuizSubmission(Answers("a", "b"), "acme");
            Assert.Equal((expert.id, 40m, "Fail", "Beginner"), (retake.id, retake.Quiz_Submission_mark, retake.Quiz_Submission_Status, retake.Badge));
            // Three correct out of five give 60, which passes with "Intermediate". So 60 passes
            // where 40 failed, and 80 reaches Expert where 60 did not.
            var middle = await _fx.Get<IQuiz_Service>().CreateQuizSubmission(Answers("a", "b", "a"), "acme");
            Assert.Equal(("Pass", "Intermediate"), (middle.Quiz_Submission_Status, middle.Badge));
            // Three submissions by one user left a single row for this quiz.
            Assert.Equal(1, _fx.Get<TruckDbContext>().Quiz_Submissions.Count(q => q.quiz_id == quiz.quiz_id));
            // An empty answer list scores 0 and gets "Fail" as both status and badge.
            var none = await _fx.Get<IQuiz_Service>().CreateQuizSubmission(new QuizSubmission_Create { quiz_id = quiz.quiz_id, courseadmin_id = 1, user_id = 502, Answers = new List<string>() }, "acme");
            Assert.Equal((0m, "Fail", "Fail"), (none.Quiz_Submission_mark, none.Quiz_Submission_Status, none.Badge));
            // An unknown quiz id throws KeyNotFoundException.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => _fx.Get<IQuiz_Service>().CreateQuizSubmission(new QuizSubmission_Create { quiz_id = -1 }, "acme"));
        }

        /// <summary>
        /// The stream always holds four bytes, and length only sets the declared Length. This lets
        /// the size limit be tested with a claimed large file without allocating it.
        /// </summary>
        private static IFormFile Video(string name, long length = 4) => new FormFile(new MemoryStream(new byte[] { 1, 2, 3, 4 }), 0, length, "tutorial_video", name);

        /// <summary>
        /// Maps a returned web path to its file on disk under wwwroot in the current directory.
        /// </summary>
        private static string Saved(string path) => Path.Combine(Directory.GetCurrentDirectory(), "wwwroot" + path);

        [Fact]
        public async Task Creates_a_tutorial_with_its_video_and_refuses_a_too_large_or_refused_file()
        {
            // The extension is kept but lower-cased, so "Intro.MP4" is stored as ".mp4" under
            // "/Tutorial_Videos/".
            var created = await _fx.Get<ITutorial_Service>().CreateTutorialAsync(new Tutorial_Request { title = "Start", description = "first steps", tutorial_video = Video("Intro.MP4"), status = Status.Active, created_by = 1 });
            Assert.Matches("^/Tutorial_Videos/[0-9a-f-]{36}\\.mp4$", created.tutorial_video);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(Saved(created.tutorial_video)));
            // Tutorial reference ids start with "TUO-".
            Assert.StartsWith("TUO-", created.tutorial_refid);
            Assert.Equal("Start", (await _fx.Get<ITutorial_Service>().GetTutorial()).Single(t => t.tutorial_id == created.tutorial_id).title);
            // A tutorial may be created without a video, in which case tutorial_video is null.
            await _fx.Get<ITutorial_Service>().CreateTutorialAsync(new Tutorial_Request { title = "No video", status = Status.Active });
            Assert.Null((await _fx.Get<ITutorial_Service>().GetTutorial()).Single(t => t.title == "No video").tutorial_video);

            var tutorials = _fx.Get<ITutorial_Service>();
            // One byte over 100 MiB (104,857,601 bytes) is refused, and so is a .exe file. Both
            // throw InvalidOperationException, and neither leaves a tutorial behind.
            await Assert.ThrowsAsync<InvalidOperationException>(() => tutorials.CreateTutorialAsync(new Tutorial_Request { title = "Big", tutorial_video = Video("big.mp4", 100L * 1024 * 1024 + 1) }));
            await Assert.ThrowsAsync<InvalidOperationException>(() => tutorials.CreateTutorialAsync(new Tutorial_Request { title = "Exe", tutorial_video = Video("clip.exe") }));
            Assert.DoesNotContain(await _fx.Get<ITutorial_Service>().GetTutorial(), t => t.title == "Big" || t.title == "Exe");
        }

        [Fact]
        public async Task Lists_pages_and_reads_tutorials()
        {
            // The descriptions "paged alpha", "paged beta" and "paged gamma" are what the search
            // and sort below work on.
            foreach (var name in new[] { "alpha", "beta", "gamma" })
                await _fx.Get<ITutorial_Service>().CreateTutorialAsync(new Tutorial_Request { title = name, description = "paged " + name, tutorial_video = Video(name + ".webm"), status = Status.Active });
            var tutorials = _fx.Get<ITutorial_Service>();
            var gamma = (await tutorials.GetTutorial()).Single(t => t.title == "gamma");

            // The search is case-insensitive, so "PAGED " matches all three. Descending by
            // description orders gamma, beta, alpha, so page 2 of size 2 holds only alpha.
            var (page, total) = await tutorials.GettutorialAsync(new CompanyRequest { SearchTerm = "PAGED ", SortBy = "description", SortDescending = true, PageNumber = 2, PageSize = 2 });
            Assert.Equal((3, "paged alpha"), (total, page.Single().description));
            // Today's date in yyyy-MM-dd form also works as a search term and finds a tutorial
            // created today in UTC.
            var (today, _) = await tutorials.GettutorialAsync(new CompanyRequest { SearchTerm = DateTime.UtcNow.ToString("yyyy-MM-dd"), PageSize = -1 });
            Assert.Contains(today, t => t.tutorial_id == gamma.tutorial_id);

            // GetByTutorialId takes a request object and GetByTutorialIdNormal a plain id. The
            // latter returns null for an unknown id.
            Assert.Equal("gamma", (await _fx.Get<ITutorial_Service>().GetByTutorialId(new TutorialId { tutorial_Id = gamma.tutorial_id })).title);
            Assert.Equal($"TUO-{gamma.tutorial_id}", (await _fx.Get<ITutorial_Service>().GetByTutorialIdNormal(gamma.tutorial_id)).tutorial_refid);
            Assert.Null(await _fx.Get<ITutorial_Service>().GetByTutorialIdNormal(-1));
        }

        [Fact]
        public async Task Updates_a_tutorial_sets_its_status_and_deletes_it()
        {
            await _fx.Get<ITutorial_Service>().CreateTutorialAsync(new Tutorial_Request { title = "Edit me", tutorial_video = Video("a.avi"), status = Status.Active });
            var id = (await _fx.Get<ITutorial_Service>().GetTutorial()).Single(t => t.title == "Edit me").tutorial_id;
            var tutorials = _fx.Get<ITutorial_Service>();
            // An update without a video keeps the stored .avi path.
            var kept = await tutorials.UpdateTutorialAsync(new Tutorial_Update { Id = id, title = "Edited", status = Status.Active, updated_at = new DateTime(2025, 5, 1) });
            Assert.EndsWith(".avi", kept.tutorial_video);
            // A new video replaces the path and is written to disk with its own extension.
            var replaced = await _fx.Get<ITutorial_Service>().UpdateTutorialAsync(new Tutorial_Update { Id = id, title = "Edited", tutorial_video = Video("b.wmv"), status = Status.Active });
            Assert.True(File.Exists(Saved(replaced.tutorial_video)) && replaced.tutorial_video.EndsWith(".wmv"));
            // A .gif is refused on update as on create, and an unknown id throws
            // ArgumentException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _fx.Get<ITutorial_Service>().UpdateTutorialAsync(new Tutorial_Update { Id = id, tutorial_video = Video("c.gif") }));
            await Assert.ThrowsAsync<ArgumentException>(() => tutorials.UpdateTutorialAsync(new Tutorial_Update { Id = -1 }));

            // isActive 2 sets Inactive and 7 is refused.
            Assert.True(await tutorials.UpdateTutorialStatus(new Update_Status { Id = id, isActive = 2 }));
            Assert.False(await tutorials.UpdateTutorialStatus(new Update_Status { Id = id, isActive = 7 }));
            Assert.Equal(Status.Inactive, (await _fx.Get<ITutorial_Service>().GetByTutorialIdNormal(id)).status);
            // The first delete succeeds and the second returns false, after which the tutorial can
            // no longer be read.
            Assert.True(await tutorials.DeleteTutorialAsync(id));
            Assert.False(await tutorials.DeleteTutorialAsync(id));
            Assert.Null(await _fx.Get<ITutorial_Service>().GetByTutorialIdNormal(id));
        }
    }
}
