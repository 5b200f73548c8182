/*
 * Exercises the company service layer against one shared BackEndFixture. Each test adds its own
 * company with AddCompanyAsync under a distinct name, so tests can share the master database
 * without clashing. Services come from Get<T>(), and a company's own database is opened either by
 * domain or by the connection string on its master row. Totals that other tests can change are
 * checked as before and after differences, not as fixed numbers, because every test in the class
 * adds companies to the same master database.
 */
using BusinessRepository.IServices.ICompany;
using BusinessRepository.IServices.IData;
using BusinessRepository.IServices.Otp;
using DataLayer;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Paging;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// With IClassFixture, xUnit builds one BackEndFixture and hands that same instance to every
    /// test in this class, so all data written here stays visible to the other tests.
    /// </summary>
    public class CompanyTests : IClassFixture<BackEndFixture>
    {
        private readonly BackEndFixture _fx;
        public CompanyTests(BackEndFixture fx) => _fx = fx;

        [Fact]
        public async Task Opens_a_company_database_from_its_domain_and_refuses_an_unknown_one()
        {
            // AddCompanyAsync("opens") registers the domain "opens.mom", which is the key both
            // lookups below resolve against.
            var row = await _fx.AddCompanyAsync("opens");
            var connections = _fx.Get<IDatabaseConnectionService>();
            Assert.Equal(row.connection_string, await connections.GetConnectionStringAsync("opens.mom"));
            // The domain route and the raw connection-string route must reach the same empty child
            // database: a new company starts with no users and no vehicles.
            using (var child = await connections.CreateCompanyDbContextAsync("opens.mom"))
                Assert.Equal(0, await child.user_creations.CountAsync());
            using (var child = _fx.Get<IChildDbContextFactory>().CreateDbContext(row.connection_string))
                Assert.Equal(0, await child.vehicle_creations.CountAsync());
            // An unregistered domain raises KeyNotFoundException instead of returning null or an
            // empty string.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => connections.GetConnectionStringAsync("nobody.mom"));
        }

        [Fact]
        public async Task Lists_companies_with_plans_and_reads_one()
        {
            var row = await _fx.AddCompanyAsync("lists");
            var master = _fx.Get<TruckDbContext>();
            // The plan is saved only through the company_plans navigation, so SaveChangesAsync
            // assigns plan.id, and that generated key is what the listing must report.
            var plan = new plans { plan_name = "Gold" };
            master.company_plans.Add(new company_plans { company_id = row.id, plans = plan });
            await master.SaveChangesAsync();

            var service = _fx.Get<ICompany_Service>();
            // Single filters by id because the list holds every company added by the other tests
            // in this class.
            var listed = (await service.GetCompannies()).Single(c => c.id == row.id);
            Assert.Equal(plan.id, listed.CompanyPlans.Single().plan_id);
            // Both read paths, the request object and the plain id, must return the same row.
            Assert.Equal("lists.mom", (await service.GetByCompanyId(new Company_Getid { Company_Id = row.id })).domain_name);
            Assert.Equal("lists.mom", (await service.GetByCompanyIdNormal(row.id)).domain_name);
        }

        [Fact]
        public async Task Updates_a_company_with_an_image_sets_its_status_and_deletes_it()
        {
            var row = await _fx.AddCompanyAsync("updates");
            var service = _fx.Get<ICompany_Service>();
            var bytes = new byte[] { 1, 2, 3 };
            // A FormFile over in-memory bytes. The .png name is accepted here, while the same
            // bytes named .html are refused below with InvalidOperationException.
            var image = new FormFile(new MemoryStream(bytes), 0, bytes.Length, "company_image", "logo.png");
            var updated = await service.UpdateCompanyAsync(new Company_Update
            {
                Id = row.id, address = "1 Depot Road", contact_person_name = "Ann", contact_person_email = "ann@updates.test",
                contact_person_phone = "555", updated_by = 7, company_image = image,
            });
            Assert.Equal("1 Depot Road", updated.address);
            // The stored path begins with '/'. It is trimmed because Path.Combine returns a rooted
            // second argument unchanged and would drop the working directory.
            var saved = Path.Combine(Directory.GetCurrentDirectory(), updated.company_image_Path.TrimStart('/'));
            Assert.Equal(bytes, File.ReadAllBytes(saved));
            // Id -1 matches no company and raises ArgumentException instead of returning null.
            await Assert.ThrowsAsync<ArgumentException>(() => service.UpdateCompanyAsync(new Company_Update { Id = -1 }));
            var page = new FormFile(new MemoryStream(bytes), 0, bytes.Length, "company_image", "page.html");
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.UpdateCompanyAsync(new Company_Update { Id = row.id, company_image = page }));

            // A status value of 2 is accepted and returns true. The read-back below shows it
            // stored as Status.Inactive, while 9 is refused with false, not an exception.
            Assert.True(await service.UpdateCompanyStatus(new Update_Status { Id = row.id, isActive = 2 }));
            Assert.False(await service.UpdateCompanyStatus(new Update_Status { Id = row.id, isActive = 9 }));
            Assert.Equal(DataLayer.Models.Enums.Status.Inactive, (await service.GetByCompanyIdNormal(row.id)).status);

            // The first delete returns true and the second returns false, so a repeated delete is
            // reported and does not throw.
            Assert.True(await service.DeleteCompanyAsync(row.id));
            Assert.False(await service.DeleteCompanyAsync(row.id));
        }

        [Fact]
        public async Task Pages_searches_and_sorts_companies_with_counts_from_their_databases()
        {
            var a = await _fx.AddCompanyAsync("pagealpha");
            var b = await _fx.AddCompanyAsync("pagebeta");
            // Only pagebeta gets users and a vehicle: two with role 2, one each with roles 3 and
            // 4, and one vehicle.
            using (var child = _fx.Company("pagebeta"))
            {
                child.user_creations.AddRange(new User_Creation { roles = 2 }, new User_Creation { roles = 2 },
                    new User_Creation { roles = 3 }, new User_Creation { roles = 4 });
                child.vehicle_creations.Add(new Vehicle_Creation());
                await child.SaveChangesAsync();
            }
            var service = _fx.Get<ICompany_Service>();
            var (found, total) = await service.GetCompaniesAsync(new CompanyRequest { SearchTerm = "pagebeta", PageNumber = 1, PageSize = 10 });
            Assert.Equal(1, total);
            var data = found.Single();
            // The counts are read from pagebeta's own database. Two role-2 users give DriverCount
            // 2, and roles 3 and 4 give 1 each alongside the one vehicle.
            Assert.Equal((2, 1, 1, 1), (data.DriverCount, data.FleetManagerCount, data.ServiceManagerCount, data.NoOfTruckCount));

            // "page" matches pagealpha and pagebeta. Sorting by name descending with PageSize 1
            // must leave only pagebeta.
            var (sorted, _) = await service.GetCompaniesAsync(new CompanyRequest { SearchTerm = "page", SortBy = "company_name", SortDescending = true, PageNumber = 1, PageSize = 1 });
            Assert.Equal(b.id, sorted.Single().Company.id);
            // A SortBy naming no known column raises InvalidOperationException instead of falling
            // back to a default order.
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.GetCompaniesAsync(new CompanyRequest { SortBy = "nope", PageNumber = 1, PageSize = 5 }));
        }

        [Fact]
        public async Task Counts_active_and_inactive_companies()
        {
            var row = await _fx.AddCompanyAsync("counts");
            var service = _fx.Get<ICompany_Service>();
            // The company is made inactive before the baseline, so the new company added next can
            // only move the active count.
            await service.UpdateCompanyStatus(new Update_Status { Id = row.id, isActive = 2 });
            var before = await service.GetActiveAndInactiveCompanyCountsAsync();
            await _fx.AddCompanyAsync("counts2");
            var after = await service.GetActiveAndInactiveCompanyCountsAsync();
            // A newly added company counts as active: active rises by exactly one and inactive is
            // unchanged.
            Assert.Equal((before.ActiveCompanies + 1, before.InactiveCompanies), after);
            Assert.Equal(after.ActiveCompanies, await service.GetActiveCompanyCountAsync());
        }

        [Fact]
        public async Task Seeds_the_roles_into_the_identity_tables()
        {
            // The RoleManager runs against the identity tables of the fixture's database, so the
            // FleetManager role must be present without this test adding it.
            var roles = _fx.Get<RoleManager<IdentityRole<int>>>();
            Assert.NotNull(await roles.FindByNameAsync("FleetManager"));
        }

        [Fact]
        public async Task A_one_time_code_is_valid_once_and_only_when_right()
        {
            var otp = _fx.Get<IOTPService>();
            var code = await otp.GenerateOTPAsync(42);
            // The wrong code is whichever of two six-digit strings differs from the real one, so
            // it is wrong on every run. A failed check must not use up the real code.
            Assert.False(await otp.ValidateOTPAsync(42, code == "123456" ? "654321" : "123456"));
            // The service is resolved again for this check. The correct code passes once and is
            // refused on reuse in the next line.
            Assert.True(await _fx.Get<IOTPService>().ValidateOTPAsync(42, code));
            Assert.False(await otp.ValidateOTPAsync(42, code));
        }
    }
}
