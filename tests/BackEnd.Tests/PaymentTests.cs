/*
 * Exercises the subscriber and Stripe payment services against a Stripe endpoint that declines
 * every payment until a token or payment intent is flagged paid. Most subscription tests follow
 * one order: seed the key table through EnsureKeysAsync, try with an unpaid card token and expect
 * a StripeException and no saved row, then retry with a paid token and check the saved row, its
 * prefixed reference id and the charge. Other tests seed providers, courses and subscriptions
 * straight into the master database to check listings, badge counts, paging and deletion. The key
 * test changes the key table and shared configuration and rebuilds the key row in a finally block.
 */
using BusinessRepository.IServices.IQuiz;
using BusinessRepository.IServices.ISubscribers;
using BusinessRepository.Services.IPayment;
using BusinessRepository.Services.Payment;
using DataLayer;
using DataLayer.Models.Child.User;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Course_Admin;
using DataLayer.Models.Master.Plans;
using DataLayer.Models.Master.Product_;
using DataLayer.Models.Master.Quiz_;
using DataLayer.Models.Master.Subscription_table;
using DataLayer.Models.Master.User_Master;
using DataLayer.Models.Request.Quiz_Request;
using DataLayer.Models.Request.Subscriber;
using Microsoft.EntityFrameworkCore;
using Stripe;
using Xunit;

namespace BackEnd.Tests
{
    // Subscriptions and Stripe payments, against the Stripe stand-in (stubs/StripeStandIn), which declines every
    // payment until a test sets a token or payment intent to paid.
    public class PaymentTests : IClassFixture<BackEndFixture>
    {
        /// <summary>
        /// Live keys seeded into the key table: the publishable key creates card tokens as a front
        /// end would, and the secret key reads charges back.
        /// </summary>
        private const string SecretKey = "sk_live_payments0001", PublishableKey = "pk_live_payments0001";
        private readonly BackEndFixture _fx;
        /// <summary>
        /// xUnit creates a new class instance for each test, so this 8-character value differs per
        /// test and keeps emails built from it from matching customers or accounts made earlier.
        /// </summary>
        private readonly string _run = Guid.NewGuid().ToString("N")[..8];
        public PaymentTests(BackEndFixture fx) => _fx = fx;

        private async Task EnsureKeysAsync()
        {
            var master = _fx.Get<TruckDbContext>();
            // Seeds only when the table is empty, so the many tests calling this share one key
            // row; an existing row is left as it is, whatever keys it holds.
            if (!await master.payment_Keylives.AnyAsync())
            {
                master.payment_Keylives.Add(new Payment_Keylive
                {
                    stripe_keylive = SecretKey, client_keylive = PublishableKey,
                    stripe_keytest = "sk_test_payments0001", client_keytest = "pk_test_payments0001",
                });
                await master.SaveChangesAsync();
            }
        }

        // A card token, as the front end gets one from Stripe with the publishable key.
        private static async Task<string> CardTokenAsync(bool paid)
        {
            // The token is made through Stripe's token API with only the publishable key; when
            // paid is true it is then flagged paid, so a charge made with it succeeds.
            var token = await new TokenService().CreateAsync(new TokenCreateOptions
            {
                Card = new TokenCardOptions { Number = "4242424242424242", ExpMonth = "12", ExpYear = "2031", Cvc = "123" },
            }, new RequestOptions { ApiKey = PublishableKey });
            if (paid) await SetPaidAsync(token.Id);
            return token.Id;
        }

        private static async Task SetPaidAsync(string id)
        {
            using var http = new HttpClient();
            // Posts the id form-encoded to the endpoint that flags it paid;
            // EnsureSuccessStatusCode throws here if flagging fails, instead of the failure
            // showing up later as an unexpected decline.
            var response = await http.PostAsync("https://api.stripe.com/test/paid",
                new FormUrlEncodedContent(new Dictionary<string, string> { ["id"] = id }));
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Stripe lists charges newest first, so Limit 1 with Single gives the most recent charge
        /// and throws if there is none.
        /// </summary>
        private static async Task<Charge> LastChargeAsync() =>
            (await new ChargeService().ListAsync(new ChargeListOptions { Limit = 1 }, new RequestOptions { ApiKey = SecretKey })).Data.Single();

        /// <summary>
        /// Creates the company for the domain and one user in it with reference USR- plus the user
        /// id, which the subscription row later copies.
        /// </summary>
        private async Task<int> AddChildUserAsync(string domain, int userId, string email)
        {
            await _fx.AddCompanyAsync(domain);
            using var child = _fx.Company(domain);
            child.user_creations.Add(new User_Creation { user_id = userId, user_refid = "USR-" + userId, firstname = "Dan", lastname = "Driver", email = email });
            await child.SaveChangesAsync();
            return userId;
        }

        [Fact]
        public async Task Subscribes_a_company_user_to_a_course_provider_only_once_paid()
        {
            await EnsureKeysAsync();
            var userId = await AddChildUserAsync("subuser", 41, "dan@subuser.test");
            var service = _fx.Get<ISubscribers_Service>();
            var request = new PaymentCompleteRequest { userId = userId, email = "dan@subuser.test", fees = 49.99m, course_admin_id = 7 };

            request.token = await CardTokenAsync(paid: false);
            // The unpaid token is declined with code card_declined and no row exists for the
            // domain, so the subscription is written only after a successful charge.
            var declined = await Assert.ThrowsAsync<StripeException>(() => service.CreateSubscriptionUser(request, "subuser"));
            Assert.Equal("card_declined", declined.StripeError.Code);
            Assert.False(await _fx.Get<TruckDbContext>().Subscription_Systems.AnyAsync(s => s.domain_name == "subuser"));

            request.token = await CardTokenAsync(paid: true);
            var created = await service.CreateSubscriptionUser(request, "subuser");
            var row = await _fx.Get<TruckDbContext>().Subscription_Systems.SingleAsync(s => s.domain_name == "subuser");
            Assert.Equal(created.id, row.id);
            // The reference is SUB- followed by the new row's id, and the user's reference, email
            // and names are copied from the company user rather than the request.
            Assert.Equal("SUB-" + row.id, row.ref_id);
            Assert.Equal((userId, "USR-41", "dan@subuser.test", "Dan", "Driver"), (row.user_id, row.user_refid, row.user_email, row.user_firstname, row.user_lastname));
            Assert.Equal((49.99m, 7, true, Status.Approved), (row.fees, row.course_admin_id, row.course_subscribed, row.status));
            var charge = await LastChargeAsync();
            // 49.99 is charged as 4999 cents in usd, with the receipt sent to the request email.
            Assert.Equal((4999L, "usd", "dan@subuser.test", true), (charge.Amount, charge.Currency, charge.ReceiptEmail, charge.Paid));
            // The request still holds a paid token, so the KeyNotFoundException comes from the
            // unknown domain, not from a decline.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => service.CreateSubscriptionUser(request, "nobody"));
        }

        [Fact]
        public async Task Subscribes_an_owner_driver_without_a_domain_from_the_master_users()
        {
            await EnsureKeysAsync();
            var master = _fx.Get<TruckDbContext>();
            master.LannobexUser_Creations.Add(new CaraiUser_Creation { user_id = 9001, user_refid = "OD-9001", firstname = "Olive", lastname = "Owner", email = "olive@own.test" });
            await master.SaveChangesAsync();
            // With a null domain the user is read from the master user table instead of a company
            // database, and the row is saved with no domain name.
            var created = await _fx.Get<ISubscribers_Service>().CreateSubscriptionUser(new PaymentCompleteRequest
            {
                userId = 9001, email = "olive@own.test", fees = 20m, course_admin_id = 8, token = await CardTokenAsync(paid: true),
            }, null);
            var row = await _fx.Get<TruckDbContext>().Subscription_Systems.SingleAsync(s => s.id == created.id);
            Assert.Equal(("OD-9001", "Olive", 8), (row.user_refid, row.user_firstname, row.course_admin_id));
            Assert.Null(row.domain_name);
        }

        [Fact]
        public async Task Registers_an_owner_driver_to_a_plan_and_then_to_the_marketplace()
        {
            await EnsureKeysAsync();
            var service = _fx.Get<ISubscribers_Service>();
            var owner = new Subscription_Request
            {
                user_email = "rita@roads.test", user_firstname = "Rita", user_phone = "555-0101", company_name = "Rita Roads",
                fees = 15m, sub_planid = 1, sub_plantype = "monthly",
            };
            owner.token = await CardTokenAsync(paid: false);
            // The failed attempt leaves no registration row for the email.
            await Assert.ThrowsAsync<StripeException>(() => service.CreateSubscriptionowner(owner, "roads"));
            Assert.False(await _fx.Get<TruckDbContext>().OwnRegistration_Subscriptions.AnyAsync(s => s.user_email == "rita@roads.test"));

            owner.token = await CardTokenAsync(paid: true);
            var registered = await service.CreateSubscriptionowner(owner, "roads");
            // A paid registration gets reference OWN- plus its id, keeps plan, plan type and phone
            // from the request, and is course-subscribed but not yet marketplace-subscribed.
            Assert.Equal(("OWN-" + registered.id, 1, "monthly", "555-0101", true, false),
                (registered.ref_id, registered.sub_planid, registered.sub_plantype, registered.user_phone, registered.course_subscribed, registered.marketplace_subscribed));

            var master = _fx.Get<TruckDbContext>();
            // The marketplace purchase needs the owner as master user 9002 and an owner-driver
            // plan row at plan 1, which the purchase then changes.
            master.LannobexUser_Creations.Add(new CaraiUser_Creation { user_id = 9002, firstname = "Rita", email = "rita@roads.test", company_name = "Rita Roads" });
            master.OwnerDriver_SubscriptionPlans.Add(new OwnerDriver_SubscriptionPlan { opdriver_id = 9002, subplan_id = 1 });
            await master.SaveChangesAsync();
            var market = new Subscription_Requestmarket { user_id = 9002, user_email = "rita@roads.test", fees = 30m, sub_planid = 2 };
            market.token = await CardTokenAsync(paid: false);
            await Assert.ThrowsAsync<StripeException>(() => service.CreateSubscriptionmarket(market, "roads"));
            Assert.False(await _fx.Get<TruckDbContext>().Marketplace_Subscriptions.AnyAsync(s => s.user_id == 9002));

            market.token = await CardTokenAsync(paid: true);
            var bought = await service.CreateSubscriptionmarket(market, "roads");
            var check = _fx.Get<TruckDbContext>();
            var row = await check.Marketplace_Subscriptions.SingleAsync(s => s.user_id == 9002);
            // The marketplace row gets reference MAR- plus its id and takes its company name from
            // master user 9002, since the request carries none.
            Assert.Equal(("MAR-" + bought.id, "Rita Roads", 2, true, 30m), (row.ref_id, row.company_name, row.sub_planid, row.market_subscribed, row.fees));
            // A paid marketplace purchase changes three tables: the new marketplace row, the
            // owner-driver plan row moved from plan 1 to 2, and the earlier registration row, now
            // at plan 2 with the marketplace flag set.
            Assert.Equal(2, (await check.OwnerDriver_SubscriptionPlans.SingleAsync(p => p.opdriver_id == 9002)).subplan_id);
            var plan = await check.OwnRegistration_Subscriptions.SingleAsync(s => s.id == registered.id);
            Assert.Equal((2, true), (plan.sub_planid, plan.marketplace_subscribed));
        }

        [Fact]
        public async Task Registers_a_company_to_a_pricing_plan_only_once_paid()
        {
            await EnsureKeysAsync();
            var service = _fx.Get<ISubscribers_Service>();
            var request = new Subscription_Requestcompany
            {
                user_email = "cara@haul.test", user_firstname = "Cara", company_name = "Haul Co", domain_name = "haul.mom",
                fees = 99.5m, price_planid = 3, price_plantype = "yearly", token = await CardTokenAsync(paid: false),
            };
            // Company registration takes no domain argument; the domain comes from the request and
            // is what the row is looked up by.
            await Assert.ThrowsAsync<StripeException>(() => service.CreateSubscriptioncompany(request));
            Assert.False(await _fx.Get<TruckDbContext>().CompanyRegistration_Subscription.AnyAsync(s => s.domain_name == "haul.mom"));

            request.token = await CardTokenAsync(paid: true);
            var created = await service.CreateSubscriptioncompany(request);
            var row = await _fx.Get<TruckDbContext>().CompanyRegistration_Subscription.SingleAsync(s => s.domain_name == "haul.mom");
            Assert.Equal(("COM-" + created.id, "Haul Co", 3, "yearly", true, 99.5m),
                (row.ref_id, row.company_name, row.price_planid, row.price_plantype, row.company_subscribed, row.fees));
            // 99.5 becomes 9950 cents on the most recent charge.
            Assert.Equal(9950L, (await LastChargeAsync()).Amount);
        }

        [Fact]
        public async Task Subscribes_a_fleet_driver_to_the_marketplace_for_a_month_or_a_year()
        {
            await EnsureKeysAsync();
            var userId = await AddChildUserAsync("fleet", 52, "finn@fleet.test");
            var service = _fx.Get<ISubscribers_Service>();
            // plan_type 1 buys a month and 2 a year; 3 is rejected further down.
            var request = new Subscription_Requestmarketfleet { user_id = userId, user_email = "finn@fleet.test", fees = 12m, plan_type = 1 };

            request.token = await CardTokenAsync(paid: false);
            await Assert.ThrowsAsync<StripeException>(() => service.CreateSubscriptionmarketfleet(request, "fleet"));
            Assert.False(await _fx.Get<TruckDbContext>().Fleetdriver_Marketsubscriptions.AnyAsync(s => s.domain_name == "fleet"));

            request.token = await CardTokenAsync(paid: true);
            var month = await service.CreateSubscriptionmarketfleet(request, "fleet");
            request.plan_type = 2;
            request.token = await CardTokenAsync(paid: true);
            var year = await service.CreateSubscriptionmarketfleet(request, "fleet");
            var rows = await _fx.Get<TruckDbContext>().Fleetdriver_Marketsubscriptions.Where(s => s.domain_name == "fleet").OrderBy(s => s.id).ToListAsync();
            Assert.Equal(new[] { month.id, year.id }, rows.Select(r => r.id));
            // Company name and plan name are not set on the request; the service fills them in,
            // and the reference is FMAR- plus the row id.
            Assert.Equal(("FMAR-" + month.id, "fleet Haulage", "Platinum Plan", 1, true), (rows[0].ref_id, rows[0].company_name, rows[0].plan_name, rows[0].plan_type, rows[0].market_subscribed));
            // Expiry is the subscription time plus one month for plan 1 and one year for plan 2,
            // compared within one second.
            Assert.Equal(rows[0].subscribed_date.Value.AddMonths(1), rows[0].expired_date.Value, TimeSpan.FromSeconds(1));
            Assert.Equal(rows[1].subscribed_date.Value.AddYears(1), rows[1].expired_date.Value, TimeSpan.FromSeconds(1));

            request.plan_type = 3;
            // A paid token is supplied so any charge attempt would succeed; the unchanged latest
            // charge id and a row count still at two show plan 3 throws ArgumentException before
            // charging or saving.
            request.token = await CardTokenAsync(paid: true);
            var lastCharge = (await LastChargeAsync()).Id;
            await Assert.ThrowsAsync<ArgumentException>(() => service.CreateSubscriptionmarketfleet(request, "fleet"));
            Assert.Equal(2, await _fx.Get<TruckDbContext>().Fleetdriver_Marketsubscriptions.CountAsync(s => s.domain_name == "fleet"));
            Assert.Equal(lastCharge, (await LastChargeAsync()).Id);
        }

        // A provider with two active courses (one inactive, one deleted), one active product, and subscriptions.
        private async Task<(int adminId, int courseId)> AddProviderAsync(int adminId)
        {
            // adminId also serves as the course type id, so each call needs an unused id (301,
            // 501, 601 and 602 below). Listings count only active, undeleted courses and active
            // products, giving CourseCount 2 and ProductCount 1; the returned course id is the
            // first course's, filled in on save.
            var master = _fx.Get<TruckDbContext>();
            master.Course_Types.Add(new Course_Type { cour_typeid = adminId, type_name = "Driving school" });
            master.courseadmin.Add(new courseadmin
            {
                courseadmin_id = adminId, courseadmin_refid = "CA-" + adminId, cour_companyname = "Wheels Academy", contact_personname = "Pat",
                contact_personemail = "pat@wheels.test", company_logo = "/Images/logo.png", subscription_fee = 49.99m, cour_type = adminId,
            });
            var category = new Course_Category { category_name = "Brakes" };
            var course = new Course_Creation { courseadmin_id = adminId, course_refid = "CO-1", course_title = "Air brakes", status = 1, Course_Category = category };
            master.Course_Creations.AddRange(course,
                new Course_Creation { courseadmin_id = adminId, course_title = "Hazmat", status = 1, Course_Category = category },
                new Course_Creation { courseadmin_id = adminId, course_title = "Old", status = 2, Course_Category = category },
                new Course_Creation { courseadmin_id = adminId, course_title = "Gone", status = 1, Is_deleted = true, Course_Category = category });
            master.Product_Creations.AddRange(new Product_Creation { courseadmin_id = adminId, status = Status.Active },
                new Product_Creation { courseadmin_id = adminId, status = Status.Inactive });
            await master.SaveChangesAsync();
            return (adminId, course.course_id);
        }

        [Fact]
        public async Task Lists_a_users_own_subscriptions_with_the_providers_details_and_badge_counts()
        {
            var (adminId, _) = await AddProviderAsync(301);
            var master = _fx.Get<TruckDbContext>();
            // Of user 61's rows only SUB-A passes every filter: SUB-B is not course-subscribed and
            // SUB-D is in another domain; SUB-C belongs to user 62.
            master.Subscription_Systems.AddRange(
                new Subscription_System { user_id = 61, course_admin_id = adminId, domain_name = "badges", course_subscribed = true, ref_id = "SUB-A" },
                new Subscription_System { user_id = 61, course_admin_id = adminId, domain_name = "badges", course_subscribed = false, ref_id = "SUB-B" },
                new Subscription_System { user_id = 62, course_admin_id = adminId, domain_name = "badges", course_subscribed = true, ref_id = "SUB-C" },
                new Subscription_System { user_id = 61, course_admin_id = adminId, domain_name = "other", course_subscribed = true, ref_id = "SUB-D" });
            // Badges count for user 61 alone: two Expert and one Fail give (2, 0, 0, 1), and user
            // 62's Beginner is left out.
            master.Quiz_Submissions.AddRange(new QuizSubmission { user_id = 61, Badge = "Expert" }, new QuizSubmission { user_id = 61, Badge = "Expert" },
                new QuizSubmission { user_id = 61, Badge = "Fail" }, new QuizSubmission { user_id = 62, Badge = "Beginner" });
            await master.SaveChangesAsync();

            var item = Assert.Single(await _fx.Get<ISubscribers_Service>().GetSubscriptionsByUser(61, "badges"));
            Assert.Equal("SUB-A", item.Subscription.ref_id);
            var admin = item.CourseAdminDetails;
            Assert.Equal(("CA-301", "Wheels Academy", "Driving school", 49.99m), (admin.CourseadminRefId, admin.CourCompanyName, admin.CourTypename, admin.SubscriptionFee));
            // The logo path comes back prefixed with the service's base address; no profile image
            // was set, so ProfileImage stays null.
            Assert.Equal("https://backend.example/Images/logo.png", admin.CompanyLogo);
            Assert.Null(admin.ProfileImage);
            Assert.Equal((2, 1), (admin.CourseCount, admin.ProductCount));
            Assert.Equal((2, 0, 0, 1), (item.ExpertBadgeCount, item.IntermediateBadgeCount, item.BeginnerBadgeCount, item.FailBadgeCount));
        }

        [Fact]
        public async Task Gives_a_users_subscription_to_one_provider_with_the_badges_of_its_quizzes()
        {
            await EnsureKeysAsync();
            var userId = await AddChildUserAsync("quizsub", 81, "quinn@quizsub.test");
            var (mine, myCourse) = await AddProviderAsync(601);
            var (other, otherCourse) = await AddProviderAsync(602);
            var subscription = await _fx.Get<ISubscribers_Service>().CreateSubscriptionUser(new PaymentCompleteRequest
            {
                userId = userId, email = "quinn@quizsub.test", fees = 49.99m, course_admin_id = mine, token = await CardTokenAsync(paid: true),
            }, "quizsub");
            var quizzes = _fx.Get<IQuiz_Service>();
            // Five questions, each with "a" correct; a submission below answers "a" right times,
            // so right is the number correct out of five, and zero gives an empty answer list.
            var questions = Enumerable.Range(1, 5).Select(i => new QuizQuestion { Question = "Q" + i, Options = new List<string> { "a", "b" }, CorrectAnswer = "a" }).ToList();
            // Creates an active quiz with the shared questions for the given provider and course
            // and returns its id; the tuple's awaits run one after another, left to right.
            async Task<int> Quiz(int admin, int course) => (await quizzes.CreateQuiz(new Quiz_Create { courseadmin_id = admin, course_id = course, quiz_title = "Q", quiz_questions = questions, status = Status.Active })).quiz_id;
            var (first, second, elsewhere) = (await Quiz(mine, myCourse), await Quiz(mine, myCourse), await Quiz(other, otherCourse));
            // Submissions: 5/5 and 0/5 by the user on this provider's two quizzes, 5/5 on the
            // other provider's quiz, and 2/5 by user 82 on the second quiz.
            foreach (var (quiz, admin, user, right) in new[] { (first, mine, userId, 5), (second, mine, userId, 0), (elsewhere, other, userId, 5), (second, mine, 82, 2) })
                await quizzes.CreateQuizSubmission(new QuizSubmission_Create { quiz_id = quiz, courseadmin_id = admin, user_id = user, Answers = Enumerable.Repeat("a", right).ToList() }, "quizsub");

            var service = _fx.Get<ISubscribers_Service>();
            var found = await service.GetCourseAdminSubscriptionsAsync(mine, userId);
            Assert.Equal((subscription.id, "SUB-" + subscription.id, mine), (found.Subscription.id, found.Subscription.ref_id, found.Subscription.course_admin_id));
            // Only this user's submissions to this provider's quizzes count: the 5/5 gives one
            // Expert and the 0/5 one Fail, while the other provider's quiz and user 82's 2/5 add
            // nothing.
            Assert.Equal((1, 0, 0, 1), (found.ExpertBadgeCount, found.IntermediateBadgeCount, found.BeginnerBadgeCount, found.FailBadgeCount));
            // The user has no subscription to the other provider, so the result is null even
            // though the user has a submission there.
            Assert.Null(await service.GetCourseAdminSubscriptionsAsync(other, userId));
        }

        [Fact]
        public async Task Pages_and_searches_a_providers_subscribers()
        {
            var master = _fx.Get<TruckDbContext>();
            foreach (var (id, name) in new[] { (9101, "Amy"), (9102, "Bob"), (9103, "Cid") })
            {
                master.LannobexUser_Creations.Add(new CaraiUser_Creation { user_id = id, firstname = name, lastname = "Lane", email = name.ToLower() + "@subs.test", phone = "555-" + id });
                // All three users subscribe to provider 401 with the same fee and status; the
                // extra row for provider 402 must not show up in 401's results.
                master.Subscription_Systems.Add(new Subscription_System { user_id = id, course_admin_id = 401, ref_id = "SUB-" + name, fees = 10m, status = Status.Approved });
            }
            master.Subscription_Systems.Add(new Subscription_System { user_id = 9101, course_admin_id = 402, ref_id = "SUB-other" });
            await master.SaveChangesAsync();
            var service = _fx.Get<ISubscribers_Service>();

            // Three matches at page size 2 leave one on page 2, which under the default ordering
            // is user 9101.
            var (page, total) = await service.GetUsersWithSubscriptionAsync(new UserQueryParameters { CourseAdminId = 401, PageNumber = 2, PageSize = 2 });
            Assert.Equal(3, total);
            Assert.Equal(new[] { "Amy" }, page.Select(u => u.FirstName));
            // SortBy firstname orders by first name ascending, and PageSize -1 returns every match
            // on one page.
            var (sorted, _) = await service.GetUsersWithSubscriptionAsync(new UserQueryParameters { CourseAdminId = 401, SortBy = "firstname", PageSize = -1 });
            Assert.Equal(new[] { "Amy", "Bob", "Cid" }, sorted.Select(u => u.FirstName));
            // The term matches after trimming and regardless of case: " BOB@" finds only user
            // 9102's email, and the result carries that subscription's reference, fee and status.
            var (found, count) = await service.GetUsersWithSubscriptionAsync(new UserQueryParameters { CourseAdminId = 401, SearchTerm = " BOB@" });
            Assert.Equal(1, count);
            Assert.Equal(("SUB-Bob", 9102, "555-9102", 10m, Status.Approved), (found[0].sub_refid, found[0].UserId, found[0].Phone, found[0].Fees, found[0].status));
        }

        [Fact]
        public async Task Lists_the_courses_behind_a_subscription_and_deletes_a_subscription()
        {
            var (adminId, courseId) = await AddProviderAsync(501);
            var master = _fx.Get<TruckDbContext>();
            var subscription = new Subscription_System { user_id = 71, course_admin_id = adminId, course_id = courseId, course_subscribed = true };
            master.Subscription_Systems.AddRange(subscription, new Subscription_System { user_id = 72, course_admin_id = adminId, course_id = courseId, course_subscribed = true });
            await master.SaveChangesAsync();
            var service = _fx.Get<ISubscribers_Service>();

            // Courses are found through user 71's subscription to the provider, giving the one
            // linked course with its reference and title.
            var course = Assert.Single(await service.GetFormattedCourseDetailsAsync(adminId, 71));
            Assert.Equal((courseId, adminId, "CO-1", "Air brakes"), (course.CourseId, course.AdminId, course.CourseRefId, course.CourseTitle));

            // Deleting by subscription id returns true once and false once the row is gone; user
            // 72's subscription to the same course is untouched.
            Assert.True(await service.DeleteSubscriber(subscription.id));
            Assert.Empty(await service.GetFormattedCourseDetailsAsync(adminId, 71));
            Assert.False(await service.DeleteSubscriber(subscription.id));
            Assert.Single(await service.GetFormattedCourseDetailsAsync(adminId, 72));
        }

        [Fact]
        public async Task Finds_or_creates_customers_and_connected_accounts()
        {
            await EnsureKeysAsync();
            // Sets the global StripeConfiguration.ApiKey, which Stripe.net uses for any call made
            // without its own RequestOptions.
            await _fx.Get<StripeService>().InitializeStripeApiKeyAsync(true);
            var stripe = _fx.Get<IStripePayment_Service>();

            var customer = await stripe.FindOrCreateCustomerAsync($"cleo-{_run}@cust.test");
            Assert.Equal($"cleo-{_run}@cust.test", customer.Email);
            // The per-test email makes the first call create the customer; a second lookup with
            // the same email returns that customer instead of another.
            Assert.Equal(customer.Id, (await stripe.FindOrCreateCustomerAsync($"cleo-{_run}@cust.test")).Id);

            var first = await stripe.FindOrCreateAdminAccountAsync($"ada-{_run}@acct.test");
            // Connected accounts are created as express and individual with metadata Source set to
            // App; a different email gives a new account and a repeated email returns the existing
            // one.
            Assert.Equal(("express", "individual", "App"), (first.Type, first.BusinessType, first.Metadata["Source"]));
            var second = await stripe.FindOrCreateAdminAccountAsync($"ben-{_run}@acct.test");
            Assert.NotEqual(first.Id, second.Id);
            Assert.Equal(first.Id, (await stripe.FindOrCreateAdminAccountAsync($"ada-{_run}@acct.test")).Id);
        }

        [Fact]
        public async Task Creates_a_checkout_session_and_a_setup_intent_and_saves_a_card()
        {
            await EnsureKeysAsync();
            await _fx.Get<StripeService>().InitializeStripeApiKeyAsync(true);
            var stripe = _fx.Get<IStripePayment_Service>();

            // The amount is already in cents and comes back unchanged as AmountTotal 2500; a new
            // session is unpaid.
            var session = await stripe.CreateCheckoutSession(2500, "usd", "Air brakes course");
            Assert.Equal(("payment", 2500L, "usd", "unpaid"), (session.Mode, session.AmountTotal, session.Currency, session.PaymentStatus));
            // {CHECKOUT_SESSION_ID} stays literal in the success address; Stripe replaces it with
            // the session id when it redirects.
            Assert.Equal("http://localhost:4200/payment-success?session_id={CHECKOUT_SESSION_ID}", session.SuccessUrl);

            var setup = await stripe.CreateSetupIntent();
            Assert.Equal("requires_payment_method", setup.Status);
            // The client secret is the intent id followed by _secret_ and more characters.
            Assert.StartsWith(setup.Id + "_secret_", setup.ClientSecret);

            var token = await CardTokenAsync(paid: false);
            // Returns an empty string, and the token's card, even from an unpaid token, becomes
            // the customer's default source.
            Assert.Equal("", await stripe.SaveCustomerPayments(new PaymentCompleteRequest { email = $"sam-{_run}@card.test", token = token }, "cards"));
            var saved = await stripe.FindOrCreateCustomerAsync($"sam-{_run}@card.test");
            Assert.NotNull(saved.DefaultSourceId);
        }

        [Fact]
        public async Task Confirms_a_payment_intent_only_once_paid()
        {
            await EnsureKeysAsync();
            await _fx.Get<StripeService>().InitializeStripeApiKeyAsync(true);
            // Created without RequestOptions, so it uses the global key set just above.
            var method = await new PaymentMethodService().CreateAsync(new PaymentMethodCreateOptions
            {
                Type = "card", Card = new PaymentMethodCardOptions { Number = "4242424242424242", ExpMonth = 12, ExpYear = 2031, Cvc = "123" },
            });
            var intent = await new PaymentIntentService().CreateAsync(new PaymentIntentCreateOptions { Amount = 4999, Currency = "usd", PaymentMethod = method.Id });
            var stripe = _fx.Get<IStripePayment_Service>();

            // CompletePaymentWithIntentId is synchronous; while the intent is unpaid it returns an
            // empty string and the intent stays in requires_payment_method.
            Assert.Equal("", stripe.CompletePaymentWithIntentId(intent.Id));
            Assert.Equal("requires_payment_method", (await new PaymentIntentService().GetAsync(intent.Id)).Status);
            await SetPaidAsync(intent.Id);
            // Once flagged paid, the same call returns the intent's client secret and the intent
            // reaches succeeded.
            Assert.Equal(intent.ClientSecret, stripe.CompletePaymentWithIntentId(intent.Id));
            Assert.Equal("succeeded", (await new PaymentIntentService().GetAsync(intent.Id)).Status);
        }

        [Fact]
        public async Task Reads_the_keys_and_sets_the_key_from_the_database_or_the_settings()
        {
            await EnsureKeysAsync();
            var stripe = _fx.Get<IStripePayment_Service>();
            // The flag picks the pair: true gives the live keys, false the test keys, each as
            // (publishable, secret).
            Assert.Equal((PublishableKey, SecretKey), await stripe.GetStripeKeysAsync(true));
            Assert.Equal(("pk_test_payments0001", "sk_test_payments0001"), await stripe.GetStripeKeysAsync(false));

            var master = _fx.Get<TruckDbContext>();
            // Loaded so the try block can clear the live secret and then delete the rows; the
            // finally block rebuilds the key row for later tests.
            var keys = await master.payment_Keylives.ToListAsync();
            try
            {
                // With the row intact, initialising with false still sets the live secret as the
                // global key and copies the live pair into configuration.
                await _fx.Get<StripeService>().InitializeStripeApiKeyAsync(false);
                Assert.Equal(SecretKey, StripeConfiguration.ApiKey);
                Assert.Equal((SecretKey, PublishableKey), (_fx.Configuration["Stripe:SecretKey"], _fx.Configuration["Stripe:ApiKey"]));

                // With the live secret cleared, initialising with true falls back to the row's
                // test secret.
                keys[0].stripe_keylive = null;
                await master.SaveChangesAsync();
                await _fx.Get<StripeService>().InitializeStripeApiKeyAsync(true);
                Assert.Equal("sk_test_payments0001", StripeConfiguration.ApiKey);

                master.payment_Keylives.RemoveRange(keys);
                await master.SaveChangesAsync();
                // ThrowsAsync matches the exact type, so with no key rows GetStripeKeysAsync
                // throws a plain Exception.
                await Assert.ThrowsAsync<Exception>(() => stripe.GetStripeKeysAsync(true));
                _fx.Configuration["Stripe:TestSecretKey"] = null;
                // With no rows the key comes from configuration: a missing TestSecretKey throws
                // InvalidOperationException, and once TestSecretKey and TestClientKey are set they
                // become the global key and the configured ApiKey.
                await Assert.ThrowsAsync<InvalidOperationException>(() => _fx.Get<StripeService>().InitializeStripeApiKeyAsync(false));
                _fx.Configuration["Stripe:TestSecretKey"] = "sk_test_settings0001";
                _fx.Configuration["Stripe:TestClientKey"] = "pk_test_settings0001";
                await _fx.Get<StripeService>().InitializeStripeApiKeyAsync(false);
                Assert.Equal("sk_test_settings0001", StripeConfiguration.ApiKey);
                Assert.Equal("pk_test_settings0001", _fx.Configuration["Stripe:ApiKey"]);
            }
            finally
            {
                // Re-reads the table so cleanup works whatever state the try block left, then
                // reseeds the standard row and resets the global key.
                var again = _fx.Get<TruckDbContext>();
                again.payment_Keylives.RemoveRange(again.payment_Keylives);
                await again.SaveChangesAsync();
                await EnsureKeysAsync();
                await _fx.Get<StripeService>().InitializeStripeApiKeyAsync(true);
            }
        }
    }
}
