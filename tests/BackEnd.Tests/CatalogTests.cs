/*
 * Tests the company pricing-plan, owner-driver plan and marketplace services through the shared
 * class fixture. Rows are mostly created through one service instance and read back through a
 * newly resolved one. Plan tests trace how a discount, either a percentage or a flat amount,
 * applies only to the period it is set for. The owner-driver test seeds drivers and KYC rows
 * directly to check filtering, the latest KYC status and paging. Marketplace tests seed two
 * providers under a per-test tag, so their search terms match only that test's rows even if others
 * are present.
 */
using BusinessRepository;
using BusinessRepository.IServices.IEmailNotification;
using BusinessRepository.IServices.IMarketplace;
using BusinessRepository.IServices.IPricingPlan_Service;
using BusinessRepository.IServices.ISubscription_Plan;
using DataLayer;
using DataLayer.Models.Email;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Course_Admin;
using DataLayer.Models.Master.OwnDriver;
using DataLayer.Models.Master.Product_;
using DataLayer.Models.Master.Quiz_;
using DataLayer.Models.Master.Subscription_table;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Price;
using DataLayer.Models.Request.Subscriber;
using DataLayer.Models.Request.Subscription_PlanReq;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BackEnd.Tests
{
    // Plans, owner-driver plans and the marketplace (this file); products, quizzes and tutorials (CatalogTests.Content.cs).
    public partial class CatalogTests : IClassFixture<BackEndFixture>
    {
        /// <summary>
        /// xUnit shares one BackEndFixture instance among all tests of this class, so a test may
        /// see rows left by another.
        /// </summary>
        private readonly BackEndFixture _fx;
        public CatalogTests(BackEndFixture fx) => _fx = fx;

        /// <summary>
        /// Builds a company plan request. Discount, discount type and period are optional, and
        /// without them the plan has no discount.
        /// </summary>
        private static Create_Priceplan Plan(string name, decimal month, decimal year, decimal? discount = null,
            discount_type? type = null, discount_for? period = null, Status status = Status.Active) => new Create_Priceplan
        {
            plan_name = name, plan_description = "for fleets", plan_availablefeature = new List<string> { "GPS", "Reports" },
            plan_notavailablefeature = new List<string> { "API" }, amount_month = month, amount_year = year, currency = "USD",
            status = status, discount_amount = discount, discount_type = type, discount_for = period,
            drivers = 5, fleet_manager = 1, service_manager = 1, vehicle = 5, created_by = 1,
        };

        [Fact]
        public async Task Creates_a_company_plan_and_lists_it_with_the_discounted_price_of_its_period()
        {
            var plans = _fx.Get<IPricePlan>();
            // The first plan takes 20 percent off the monthly 100, giving 80. The second takes a
            // flat 50 off the yearly 1000, giving 950.
            var percent = await plans.CreatePricePlan(Plan("Silver", 100, 1000, 20, discount_type.percentage, discount_for.monthly_basis));
            var flat = await plans.CreatePricePlan(Plan("Bronze", 100, 1000, 50, discount_type.flat_amount, discount_for.year_basis));
            Assert.True(percent.plan_id > 0);
            // Feature lists are stored joined with ", ".
            Assert.Equal("GPS, Reports", percent.plan_availablefeature);

            var listed = (await _fx.Get<IPricePlan>().GetPricePlan()).ToList();
            var p = listed.Single(x => x.plan_id == percent.plan_id);
            // The percentage discount fills only the monthly discounted field. The yearly one
            // stays null because the discount is for the monthly period.
            Assert.Equal((80, (int?)null), (p.discounted_amountmonth, p.discounted_amountyear));
            var f = listed.Single(x => x.plan_id == flat.plan_id);
            // A flat discount fills the flat_amount fields instead: the yearly 1000 minus 50 gives
            // 950, and the monthly field stays null.
            Assert.Equal(((int?)null, 950), (f.flat_amount_month, f.flat_amount_year));
        }

        [Fact]
        public async Task Reads_a_company_plan_with_the_discount_of_its_period_only()
        {
            // A flat 50 off the monthly price of 100.
            var created = await _fx.Get<IPricePlan>().CreatePricePlan(Plan("Read", 100, 1000, 50, discount_type.flat_amount, discount_for.monthly_basis));
            var plans = _fx.Get<IPricePlan>();
            var read = await plans.GetByPlanId(new Price_GetId { Plan_Id = created.plan_id });
            // Read by id, the monthly flat price is 100 - 50 = 50 and the yearly one is null.
            Assert.Equal((50, (int?)null), (read.flat_amount_month, read.flat_amount_year));
            Assert.Equal("Read", (await plans.GetByPlanIdNormal(created.plan_id)).plan_name);
            // GetByPlanId returns null for an unknown id.
            Assert.Null(await plans.GetByPlanId(new Price_GetId { Plan_Id = -1 }));
        }

        [Fact]
        public async Task Updates_a_company_plan_and_refuses_an_unknown_one()
        {
            var created = await _fx.Get<IPricePlan>().CreatePricePlan(Plan("Old", 10, 100));
            var plans = _fx.Get<IPricePlan>();
            // The update replaces name, features and prices and records updated_by.
            var updated = await plans.UpdatePricePlanAsync(new Update_Priceplan
            {
                Id = created.plan_id, plan_name = "New", plan_availablefeature = new List<string> { "A", "B" },
                plan_notavailablefeature = new List<string>(), amount_month = 12, amount_year = 120, status = Status.Active, updated_by = 3,
            });
            Assert.Equal(("New", "A, B", 12m, 3), (updated.plan_name, updated.plan_availablefeature, updated.amount_month, updated.updated_by.Value));
            // An unknown id throws ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => plans.UpdatePricePlanAsync(new Update_Priceplan { Id = -1 }));
        }

        [Fact]
        public async Task Sets_a_company_plan_status_and_soft_deletes_it()
        {
            var created = await _fx.Get<IPricePlan>().CreatePricePlan(Plan("Gone", 10, 100));
            var plans = _fx.Get<IPricePlan>();
            // isActive 2 is accepted and sets Inactive. Both 9 and an unknown plan id return
            // false.
            Assert.True(await plans.UpdatePlanStatus(new Update_Status { Id = created.plan_id, isActive = 2 }));
            Assert.False(await plans.UpdatePlanStatus(new Update_Status { Id = created.plan_id, isActive = 9 }));
            Assert.False(await plans.UpdatePlanStatus(new Update_Status { Id = -1, isActive = 1 }));
            Assert.Equal(Status.Inactive, (await _fx.Get<IPricePlan>().GetByPlanIdNormal(created.plan_id)).status);

            // The delete is soft: true for an existing plan, false for an unknown id. Afterwards
            // neither the read by id nor the plan list returns it.
            Assert.True(await plans.DeletePricingPlanAsync(created.plan_id));
            Assert.False(await plans.DeletePricingPlanAsync(-1));
            var fresh = _fx.Get<IPricePlan>();
            Assert.Null(await fresh.GetByPlanIdNormal(created.plan_id));
            Assert.DoesNotContain(await fresh.GetPricePlan(), p => p.plan_id == created.plan_id);
        }

        [Fact]
        public async Task Counts_and_lists_the_active_company_plans_with_the_price_after_discount()
        {
            // The count is taken before seeding because plans from other tests may exist, and only
            // the difference is asserted.
            var before = await _fx.Get<IPricePlan>().GetActivePlanCountAsync();
            var active = await _fx.Get<IPricePlan>().CreatePricePlan(Plan("Active", 200, 2000, 25, discount_type.percentage, discount_for.monthly_basis));
            var yearly = await _fx.Get<IPricePlan>().CreatePricePlan(Plan("Yearly", 200, 2000, 10, discount_type.percentage, discount_for.year_basis));
            // An inactive plan must change neither the active count nor the active list.
            var inactive = await _fx.Get<IPricePlan>().CreatePricePlan(Plan("Asleep", 200, 2000, status: Status.Inactive));

            var plans = _fx.Get<IPricePlan>();
            Assert.Equal(before + 2, await plans.GetActivePlanCountAsync());
            var listed = (await plans.GetActivePricePlansAsync()).ToList();
            // 25 percent off the monthly 200 gives 150.
            Assert.Equal(150, listed.Single(p => p.plan_id == active.plan_id).discounted_amountmonth);
            // 10 percent off the yearly 2000 gives 1800.
            Assert.Equal(1800, listed.Single(p => p.plan_id == yearly.plan_id).discounted_amountyear);
            Assert.DoesNotContain(listed, p => p.plan_id == inactive.plan_id);
        }

        [Fact]
        public async Task Marks_one_company_plan_as_the_best_and_clears_the_others()
        {
            var a = await _fx.Get<IPricePlan>().CreatePricePlan(Plan("A", 1, 10));
            var b = await _fx.Get<IPricePlan>().CreatePricePlan(Plan("B", 1, 10));
            // Marking B after A clears A's flag, leaving B as the only best plan of the two.
            await _fx.Get<IPricePlan>().SetBestPricePlanAsync(new Price_GetId { Plan_Id = a.plan_id });
            await _fx.Get<IPricePlan>().SetBestPricePlanAsync(new Price_GetId { Plan_Id = b.plan_id });
            var plans = _fx.Get<IPricePlan>();
            Assert.False((await plans.GetByPlanIdNormal(a.plan_id)).best_priceplan);
            Assert.True((await plans.GetByPlanIdNormal(b.plan_id)).best_priceplan);
        }

        /// <summary>
        /// Builds an owner-driver plan at 30 a month and 300 a year, with an optional discount.
        /// </summary>
        private static Subscription_Create SubPlan(string name, decimal? discount = null, discount_type? type = null,
            discount_for? period = null, Status status = Status.Active) => new Subscription_Create
        {
            plan_name = name, plan_description = "for owner-drivers", plan_availablefeature = new List<string> { "Trips", "Logs" },
            plan_notavailablefeature = new List<string>(), amount_month = 30, amount_year = 300, currency = "USD", status = status,
            discount_amount = discount, discount_type = type, discount_for = period, created_by = 1,
        };

        [Fact]
        public async Task Creates_reads_and_updates_an_owner_driver_plan()
        {
            var created = await _fx.Get<ISubscriptionplan_Service>().CreateSubPricePlan(SubPlan("Solo"));
            Assert.Equal("Trips, Logs", created.subplan_availablefeature);
            var plans = _fx.Get<ISubscriptionplan_Service>();
            Assert.Equal("Solo", (await plans.GetByPlanId(new Price_GetId { Plan_Id = created.sub_id })).subplan_name);
            // The update sends only prices and updated_by. The name is not sent and stays "Solo".
            var updated = await plans.UpdateSubPricePlanAsync(new Subscription_Update { Id = created.sub_id, amount_month = 35, amount_year = 350, updated_by = 2 });
            Assert.Equal(("Solo", 35m, 350m), (updated.subplan_name, updated.amount_month, updated.amount_year));
            // A newly resolved service confirms the stored monthly price of 35.
            Assert.Equal(35m, (await _fx.Get<ISubscriptionplan_Service>().GetByPlanIdNormal(created.sub_id)).amount_month);
            await Assert.ThrowsAsync<ArgumentException>(() => plans.UpdateSubPricePlanAsync(new Subscription_Update { Id = -1 }));
        }

        [Fact]
        public async Task Sets_an_owner_driver_plan_status_soft_deletes_it_and_lists_the_rest()
        {
            var kept = await _fx.Get<ISubscriptionplan_Service>().CreateSubPricePlan(SubPlan("Kept"));
            var gone = await _fx.Get<ISubscriptionplan_Service>().CreateSubPricePlan(SubPlan("Gone"));
            var plans = _fx.Get<ISubscriptionplan_Service>();
            // isActive 2 sets Inactive and 5 is refused.
            Assert.True(await plans.UpdatePlanStatus(new Update_Status { Id = kept.sub_id, isActive = 2 }));
            Assert.False(await plans.UpdatePlanStatus(new Update_Status { Id = kept.sub_id, isActive = 5 }));
            Assert.True(await plans.DeletePricingPlanAsync(gone.sub_id));
            Assert.False(await plans.DeletePricingPlanAsync(-1));

            // GetPricePlanall still lists the inactive plan but not the deleted one.
            var all = (await _fx.Get<ISubscriptionplan_Service>().GetPricePlanall()).ToList();
            Assert.Equal(Status.Inactive, all.Single(p => p.sub_id == kept.sub_id).status);
            Assert.DoesNotContain(all, p => p.sub_id == gone.sub_id);
            Assert.Null(await _fx.Get<ISubscriptionplan_Service>().GetByPlanId(new Price_GetId { Plan_Id = gone.sub_id }));
        }

        [Fact]
        public async Task Lists_the_public_owner_driver_plans_with_their_discounts()
        {
            // A flat 5 off the monthly 30 gives 25.
            var flat = await _fx.Get<ISubscriptionplan_Service>().CreateSubPricePlan(SubPlan("Flat", 5, discount_type.Flat_Amount, discount_for.Monthly));
            // 10 percent off the yearly 300 gives 270.
            var percent = await _fx.Get<ISubscriptionplan_Service>().CreateSubPricePlan(SubPlan("Percent", 10, discount_type.Percentage, discount_for.Yearly));
            // An inactive plan is left out of the public list.
            var hidden = await _fx.Get<ISubscriptionplan_Service>().CreateSubPricePlan(SubPlan("Hidden", status: Status.Inactive));

            var listed = (await _fx.Get<ISubscriptionplan_Service>().GetSubscriptionPricePlan()).ToList();
            Assert.Equal(25, listed.Single(p => p.sub_id == flat.sub_id).flat_amount_month);
            Assert.Equal(270, listed.Single(p => p.sub_id == percent.sub_id).discounted_amountyear);
            Assert.DoesNotContain(listed, p => p.sub_id == hidden.sub_id);
        }

        [Fact]
        public async Task Pages_owner_drivers_with_their_plan_and_latest_kyc()
        {
            var master = _fx.Get<TruckDbContext>();
            // The role enum is cast to long to match the type of user_role.
            var owner = (long)Role.OwnerDriver;
            var start = new DateTime(2024, 1, 1, 10, 0, 0);
            // The first driver has a subscribed plan and the second has none. The third is deleted
            // and the fourth has another role, so only two drivers should be found.
            var ann = new Driver { name = "Kyc Ann", user_role = owner, sub_status = true, start_plan_at = start, end_plan_at = start.AddMonths(1), created_at = start };
            var bob = new Driver { name = "Kyc Bob", user_role = owner, created_at = start };
            master.Driver.AddRange(ann, bob,
                new Driver { name = "Kyc Cat", user_role = owner, Is_delete = true },
                new Driver { name = "Kyc Dan", user_role = owner + 1 });
            await master.SaveChangesAsync();
            // Both remaining drivers first get a pending KYC row.
            master.Kycs.AddRange(new Kyc { user_id = ann.User_id, status = Kyc_Status.Pending }, new Kyc { user_id = bob.User_id, status = Kyc_Status.Pending });
            await master.SaveChangesAsync();
            // The approved row is saved later, which makes it the first driver's latest KYC. That
            // latest status is what the page must report.
            master.Kycs.Add(new Kyc { user_id = ann.User_id, status = Kyc_Status.Approved });
            await master.SaveChangesAsync();

            var service = _fx.Get<ISubscriptionplan_Service>();
            // "kyc " matches names case-insensitively, and sorting by name orders the two
            // remaining drivers alphabetically.
            var (all, total) = await service.GetAllDriverVehicleAsync(new CompanyRequest { SearchValue = "kyc ", SortColumn = "name", PageNumber = 1, PageSize = 10 });
            Assert.Equal(2, total);
            Assert.Equal(new[] { "Kyc Ann", "Kyc Bob" }, all.Select(d => d.Name));
            var a = all[0];
            // The plan start comes back as an RFC 1123 string in GMT. The driver without a plan
            // gets null.
            Assert.Equal((Kyc_Status.Approved, true, "Mon, 01 Jan 2024 10:00:00 GMT"), (a.kyc_Status.Value, a.subscription_status, a.start_plan_at));
            Assert.Null(all[1].start_plan_at);

            // Verified keeps only the driver with the approved KYC.
            var (verified, verifiedTotal) = await service.GetAllDriverVehicleAsync(new CompanyRequest { SearchValue = "kyc ", Verified = true, PageNumber = 1, PageSize = 10 });
            Assert.Equal((1, ann.User_id), (verifiedTotal, verified.Single().Id));
            // Unverified leaves the single pending driver, so the total is 1 but page 2 of size 1
            // is empty.
            var (page, pageTotal) = await service.GetAllDriverVehicleAsync(new CompanyRequest { SearchValue = "kyc ", Unverified = true, PageNumber = 2, PageSize = 1 });
            Assert.Equal((1, 0), (pageTotal, page.Count));
        }

        private IMarketplace_Service Marketplace() => _fx.Get<IMarketplace_Service>();

        /// <summary>
        /// Bundles the seeded marketplace rows. Course has a quiz and Other has none.
        /// </summary>
        private sealed record Market(courseadmin Trainer, courseadmin Seller, Course_Creation Course, Course_Creation Other, Product_Catagory Kind);

        // A verified course provider in Sydney with two active courses (one with a quiz) and a deleted one, subscribed by user 77;
        // a product provider in Auckland with an active and an inactive product.
        private async Task<Market> SeedMarketAsync(string tag)
        {
            var master = _fx.Get<TruckDbContext>();
            var category = new Course_Category { category_name = "Safety" };
            // The tagged category name lets the product detail test check its own category.
            var kind = new Product_Catagory { prod_type = "Gear " + tag, status = Status.Active };
            // The course provider (cour_type 1) is verified. Its fees of 50 and 200 sum to the
            // total_fee of 250 asserted below.
            var trainer = new courseadmin
            {
                courseadmin_refid = tag + "-T", cour_type = 1, cour_companyname = tag + " Academy", contact_personname = "Tess", subscription_fee = 50,
                course_fee = 200, cour_Country = "Australia", cour_city = "Sydney", company_logo = "/Images/t.png", Is_verified = true, status = Status.Active,
            };
            // The product provider (cour_type 2) carries a trainer_id, which the directory returns
            // in place of its refid.
            var seller = new courseadmin
            {
                courseadmin_refid = tag + "-S", trainer_id = tag + "-TR", cour_type = 2, cour_companyname = tag + " Supplies", contact_personname = "Sam",
                subscription_fee = 20, course_fee = 0, cour_Country = "New Zealand", cour_city = "Auckland", company_logo = "/Images/s.png", status = Status.Active,
            };
            master.AddRange(category, kind, trainer, seller);
            // Saved first so the courses, products and subscription can use the generated ids.
            await master.SaveChangesAsync();
            // Course images are stored as a JSON array string, which the detail view returns as a
            // list.
            Course_Creation Course(string title, int status = 1, bool deleted = false) => new Course_Creation
            {
                courseadmin_id = trainer.courseadmin_id, course_categoryid = category.cour_categoryid, course_title = title, status = status,
                Is_deleted = deleted, course_image = "[\"/Images/c1.png\",\"/Images/c2.png\"]",
            };
            var course = Course("Brakes");
            var other = Course("Loads");
            // The third course is soft-deleted. Some counts below include it and others do not.
            master.Course_Creations.AddRange(course, other, Course("Old", deleted: true));
            Product_Creation Product(string title, Status status) => new Product_Creation
            {
                courseadmin_id = seller.courseadmin_id, prod_title = title, prod_categoryid = kind.prod_typeid, status = status, product_image = "[\"/Images/p.png\"]",
            };
            master.Product_Creations.AddRange(Product("Chains", Status.Active), Product("Straps", Status.Inactive));
            master.Subscription_Systems.Add(new Subscription_System { course_admin_id = trainer.courseadmin_id, user_id = 77, course_subscribed = true });
            await master.SaveChangesAsync();
            // The quiz needs course.course_id, hence a separate save after the courses.
            master.Quiz_Creations.Add(new Quiz_Creation { courseadmin_id = trainer.courseadmin_id, course_id = course.course_id, quiz_title = "Q", quiz_questions = "[]", status = Status.Active });
            await master.SaveChangesAsync();
            return new Market(trainer, seller, course, other, kind);
        }

        [Fact]
        public async Task Pages_and_sorts_course_providers()
        {
            var m = await SeedMarketAsync("pgs");
            // "pgs-" matches both providers' refids. Sorting descending by subscription fee puts
            // the trainer (50) before the seller (20) on a one-row page. CoursesCount 3 here
            // includes the deleted course.
            var (data, total) = await Marketplace().GetCourseAdminAsync(new CompanyRequest { SearchTerm = "pgs-", SortBy = "subscription_fee", SortDescending = true, PageNumber = 1, PageSize = 1 });
            Assert.Equal(2, total);
            Assert.Equal((m.Trainer.courseadmin_id, 3), (data.Single().courseadmin_id, data.Single().CoursesCount));
            // A numeric term also matches fees: "20" finds the seller, whose subscription fee is
            // 20.
            var (byFee, _) = await Marketplace().GetCourseAdminAsync(new CompanyRequest { SearchTerm = "20", PageNumber = 1, PageSize = -1 });
            Assert.Contains(byFee, a => a.courseadmin_id == m.Seller.courseadmin_id);
        }

        [Fact]
        public async Task Lists_the_provider_directory_by_country_and_city()
        {
            var m = await SeedMarketAsync("dir");
            // CountryFilter takes a comma-separated list, and CityFilter then narrows the result
            // to the Sydney provider.
            var sydney = await Marketplace().GetCourseAdminListAsync(new CompanyRequestmarket { SearchTerm = "dir ", CountryFilter = "Australia, New Zealand", CityFilter = "Sydney" });
            var t = sydney.Single();
            // The directory counts only the two undeleted courses, total_fee is 50 + 200 = 250,
            // and the course provider has no online form URL.
            Assert.Equal((m.Trainer.courseadmin_id, 2, (decimal?)250, (string)null), (t.courseadmin_id, t.CoursesCount, t.total_fee, t.onlineFormUrl));

            // For the product provider, courseadmin_refid holds its trainer_id, and ProductsCount
            // 2 includes the inactive product.
            var auckland = (await Marketplace().GetCourseAdminListAsync(new CompanyRequestmarket { SearchTerm = "dir ", CountryFilter = "New Zealand" })).Single();
            Assert.Equal((m.Seller.courseadmin_id, "dir-TR", 2), (auckland.courseadmin_id, auckland.courseadmin_refid, auckland.ProductsCount));
            // The form URL ends with the company name and the logo path prefixed with the backend
            // host.
            Assert.EndsWith("?org=dir Supplies&logo=https://development-truckingapp-backend.example/Images/s.png", auckland.onlineFormUrl);
        }

        [Fact]
        public async Task Lists_product_providers()
        {
            var m = await SeedMarketAsync("prv");
            // Product providers are listed with both of their products counted, whatever each
            // product's status.
            var found = await Marketplace().GetProductAdminListAsync(new CompanyRequest { SearchTerm = "prv " });
            Assert.Equal((m.Seller.courseadmin_id, 2), (found.Single().courseadmin_id, found.Single().productsCount));
        }

        [Fact]
        public async Task Lists_every_course_of_a_provider()
        {
            var m = await SeedMarketAsync("crs");
            // All three courses come back, including the deleted one. The product provider has
            // none.
            Assert.Equal(3, (await Marketplace().GetCoursesByAdminIdAsync(m.Trainer.courseadmin_id, 1)).Count);
            Assert.Empty(await Marketplace().GetCoursesByAdminIdAsync(m.Seller.courseadmin_id, 1));
        }

        [Fact]
        public async Task Shows_a_provider_with_its_courses_and_whether_the_user_subscribed()
        {
            var m = await SeedMarketAsync("det");
            // User 77 has a subscription row for this provider, so course_subscribed is true. User
            // 78 below gets false.
            var detail = await Marketplace().GetCourseAdminCoursesById(m.Trainer.courseadmin_id, 77);
            // Two undeleted courses, a total fee of 250 and the currency string "AUD$".
            Assert.Equal((true, 2, (decimal?)250, "AUD$"), (detail.course_subscribed, detail.TotalCoursesCount, detail.total_fee, detail.course_currency));
            Assert.Equal("https://development-truckingapp-backend.example/Images/t.png", detail.logo);
            // question counts the quizzes on each course: one on the first course and none on the
            // other.
            Assert.Equal(1, detail.courses.Single(c => c.course_id == m.Course.course_id).question);
            Assert.Equal(0, detail.courses.Single(c => c.course_id == m.Other.course_id).question);
            // The stored JSON image string comes back split into a list.
            Assert.Equal(new[] { "/Images/c1.png", "/Images/c2.png" }, detail.courses[0].course_images);
            Assert.Equal("Safety", detail.courses[0].category_name);
            Assert.False((await Marketplace().GetCourseAdminCoursesById(m.Trainer.courseadmin_id, 78)).course_subscribed);
            // An unknown provider id returns null.
            Assert.Null(await Marketplace().GetCourseAdminCoursesById(-1, 77));

            // The overload without a user id returns the provider's refid as slug, and returns
            // null for the product provider.
            Assert.Equal("det-T", (await Marketplace().GetCourseAdminCoursesById(m.Trainer.courseadmin_id)).slug);
            Assert.Null(await Marketplace().GetCourseAdminCoursesById(m.Seller.courseadmin_id));
        }

        [Fact]
        public async Task Shows_a_provider_with_its_active_products_and_their_category()
        {
            var m = await SeedMarketAsync("shp");
            // The detail lists only the active product. Its productsCount of 2 counts both
            // products, while TotalProductCount is 1.
            var detail = await Marketplace().GetproductAdminProductsById(m.Seller.courseadmin_id, 77);
            var product = detail.products.Single();
            Assert.Equal(("Chains", "Gear shp", 2), (product.prod_title, product.prod_category, product.productsCount));
            // The currency is "$". User 77 is subscribed only to the course provider, so
            // course_subscribed is false here.
            Assert.Equal((1, "$", false), (detail.TotalProductCount, detail.currency, detail.course_subscribed));
            Assert.Equal(new[] { "/Images/p.png" }, product.product_images);
            Assert.Null(await Marketplace().GetproductAdminProductsById(-1, 77));
        }
    }
}
