/*
 * Exercises the user-management service against company databases registered through the shared
 * fixture. It covers creating drivers, fleet managers and service managers, listing, searching,
 * updating, activating and deleting them, super-admin and identity profiles, sign-up tokens, email
 * sending, dashboard counts and the older drivers/servicemangers tables. Each test registers its
 * own domain, calls the service resolved from the fixture with that domain, and checks the outcome
 * in one of three ways: reading the company or master database directly, reading uploaded files
 * back from wwwroot, or loading the .eml files the mail server wrote. GUID-based addresses keep
 * mail lookups and duplicate checks from colliding between tests.
 */
using BusinessRepository.IServices.IEmailNotification;
using BusinessRepository.IServices.IUserManagement;
using DataLayer;
using DataLayer.Models.Authentication.SignUp;
using DataLayer.Models.Authentication.User;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Email;
using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Plans;
using DataLayer.Models.Master.Super_admin;
using DataLayer.Models.Request.User;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// IClassFixture gives every test in this class one shared BackEndFixture instance. Databases,
    /// companies and the mail folder therefore persist from test to test, which is why each test
    /// picks its own domain name and unique addresses.
    /// </summary>
    public class UsersTests : IClassFixture<BackEndFixture>
    {
        private readonly BackEndFixture _fx;
        public UsersTests(BackEndFixture fx) => _fx = fx;

        // The messages the SMTP stand-in wrote for one recipient (stubs/.data/mail, started by stubs/start).
        private static List<MimeMessage> MailTo(string address)
        {
            // Starts at the test output folder and climbs parent directories until one holds
            // BackEnd.sln. The mail folder is then found relative to the solution root whatever
            // the build output path is.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "BackEnd.sln"))) dir = dir.Parent;
            var folder = Path.Combine(dir.FullName, "stubs", ".data", "mail");
            // Loads every .eml file and keeps those whose To list contains the address by exact
            // string match. Callers then use Single, so each test needs an address no other test
            // mails.
            return Directory.GetFiles(folder, "*.eml").Select(f => MimeMessage.Load(f))
                .Where(m => m.To.Mailboxes.Any(b => b.Address == address)).ToList();
        }

        [Fact]
        public async Task Refuses_an_upload_that_is_not_an_image_on_every_create_and_update_path()
        {
            // Registers a fresh company under this domain. The same string is passed to every
            // service call below to select that company's data.
            await _fx.AddCompanyAsync("uploads");
            var users = _fx.Get<IUser_Management>();
            // Cast to the concrete class so Add_ServiceFleet and Update_ServiceFleet can be called
            // directly.
            var concrete = (BusinessRepository.Services.Tutorial.User.User_Management)users;
            // Returns a new one-byte upload on each call, so no two calls share a stream. The
            // Image helper also builds one-byte uploads and those pass, so the .html extension is
            // the only thing that sets this file apart.
            IFormFile Page() => new FormFile(new MemoryStream(new byte[] { 1 }), 0, 1, "f", "page.html");
            // A valid fleet manager gives the update paths a real user id. The expected
            // ArgumentException can then only come from the uploaded file, not from a missing
            // user.
            var fleet = await users.CreateUser(new Service_Request { firstname = "Una", email = Unique("una"), phone = "6001", status = Status.Active }, "uploads");

            await Assert.ThrowsAsync<ArgumentException>(() => users.Update_UserforMobile(new Update_UserforMobilecs { id = fleet.user_id, profile_image = Page() }, "uploads"));
            await Assert.ThrowsAsync<ArgumentException>(() => concrete.Add_ServiceFleet(new SuperadminUpdateRequest { id = fleet.user_id, profile_image = Page() }, "uploads", ""));
            // Runs every create and update path twice: first with the bad file as profile image
            // and no signature, then the other way round. This shows each upload field is checked
            // on its own.
            foreach (var (image, signature) in new[] { (Page(), (IFormFile)null), (null, Page()) })
            {
                await Assert.ThrowsAsync<ArgumentException>(() => users.Insert_User_Creation(new Service_Request { firstname = "Sal", email = Unique("sal"), phone = "6002", profile_Image = image, profile_signature = signature }, "uploads"));
                await Assert.ThrowsAsync<ArgumentException>(() => users.CreatedriverAsync(new User_Response { firstname = "Dot", email = Unique("dot"), phone = "6003", profile_Image = image, profile_signature = signature }, "uploads"));
                // roles = 3 matches the fleet manager's role. The next test shows that a
                // mismatched role turns these calls into KeyNotFoundException instead.
                await Assert.ThrowsAsync<ArgumentException>(() => users.User_Update(new User_Update { user_id = fleet.user_id, roles = 3, profile_Image = image, profile_signature = signature }, "uploads"));
                await Assert.ThrowsAsync<ArgumentException>(() => users.UpdateServiceUser(new Update_ServiceFleet { user_id = fleet.user_id, roles = 3, profile_Image = image, profile_signature = signature }, "uploads"));
                await Assert.ThrowsAsync<ArgumentException>(() => concrete.Update_ServiceFleet(new Update_ServiceFleet { user_id = fleet.user_id, roles = 3, profile_Image = image, profile_signature = signature }, "uploads"));
            }
        }

        [Fact]
        public async Task Updates_a_user_with_its_own_signature_file_and_refuses_an_unknown_user()
        {
            await _fx.AddCompanyAsync("signs");
            var users = _fx.Get<IUser_Management>();
            var concrete = (BusinessRepository.Services.Tutorial.User.User_Management)users;
            var fleet = await users.CreateUser(new Service_Request { firstname = "Ivy", email = Unique("ivy"), phone = "6101", status = Status.Active }, "signs");

            // Two .png uploads carry the bytes 1 and 2. Reading them back tells which stored path
            // received which file.
            var updated = await concrete.Update_ServiceFleet(new Update_ServiceFleet
            { user_id = fleet.user_id, roles = 3, firstname = "Ivy", email = fleet.email, phone = "6101", status = Status.Active, profile_Image = Image("face", 1), profile_signature = Image("sign", 2) }, "signs");
            // Stored paths are site-relative with a leading slash. Trimming the slash and joining
            // with wwwroot gives the file on disk, relative to the test's working directory.
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine("wwwroot", updated.profile_Image.TrimStart('/'))));
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine("wwwroot", updated.profile_signature.TrimStart('/'))));

            // The user exists with role 3, so asking for role 2 makes all three update paths
            // report it as not found. The lookup matches id and role together.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => users.User_Update(new User_Update { user_id = fleet.user_id, roles = 2, profile_Image = Image("x", 1) }, "signs"));
            await Assert.ThrowsAsync<KeyNotFoundException>(() => users.UpdateServiceUser(new Update_ServiceFleet { user_id = fleet.user_id, roles = 2, profile_Image = Image("x", 1) }, "signs"));
            await Assert.ThrowsAsync<KeyNotFoundException>(() => concrete.Update_ServiceFleet(new Update_ServiceFleet { user_id = fleet.user_id, roles = 2, profile_Image = Image("x", 1) }, "signs"));
        }

        /// <summary>
        /// Builds an in-memory upload whose form name is the given name, whose file name is that
        /// name plus .png, and whose content is the given bytes. Tests compare those bytes with
        /// what lands in wwwroot.
        /// </summary>
        private static IFormFile Image(string name, params byte[] bytes) =>
            new FormFile(new MemoryStream(bytes), 0, bytes.Length, name, name + ".png");

        private static string Unique(string who) => $"{who}.{Guid.NewGuid():N}@users.test";

        /// <summary>
        /// Picks the one body line that starts with "Password: " after trimming and returns the
        /// rest of it. Trim also removes a carriage return left by splitting on newline alone.
        /// Single throws if the mail has no such line or several.
        /// </summary>
        private static string Password(MimeMessage mail) =>
            mail.TextBody.Split('\n').Select(l => l.Trim()).Single(l => l.StartsWith("Password: ")).Substring("Password: ".Length);

        [Fact]
        public void Sends_an_email_through_the_smtp_server()
        {
            var to = Unique("ann");
            _fx.Get<IEmail_Notification>().SendEmail(new Message(new[] { to, "copy@users.test" }, "Hello there", "Line one\nLine two"));
            // Single holds because only this test mails this GUID-based address.
            var mail = MailTo(to).Single();
            Assert.Equal("Hello there", mail.Subject);
            Assert.Equal(new[] { to, "copy@users.test" }, mail.To.Mailboxes.Select(b => b.Address));
            Assert.Equal("noreply@backend.test", mail.From.Mailboxes.Single().Address);
            Assert.Contains("Line two", mail.TextBody);

            var other = Unique("bea");
            // A second service constructed by hand from the registered Email_Configuration shows
            // the class sends mail without being resolved from the container.
            new BusinessRepository.Services.Email_Notification.Email_Notification_Service(_fx.Get<Email_Configuration>())
                .SendEmail(new Message(new[] { other }, "Second service", "Body"));
            Assert.Equal("Second service", MailTo(other).Single().Subject);
        }

        [Fact]
        public async Task Signs_up_an_identity_user_with_a_token_assigns_a_role_and_refuses_the_same_email_again()
        {
            var users = _fx.Get<IUser_Management>();
            var email = Unique("signup");
            // Six hex characters from a new GUID make the first name differ on every run. The
            // password is one the identity store accepts, unlike the weak one further down.
            var created = await users.CreateUserWithTokenAsync(new Register_User
            { email = email, first_name = "Sam" + Guid.NewGuid().ToString("N")[..6], last_name = "Lee", phone = "5551", password = "Secret#123", Roles = "FleetManager" });
            Assert.True(created.IsSuccess);
            Assert.Equal(201, created.StatusCode);
            var manager = _fx.Get<UserManager<ApplicationUser>>();
            var stored = await manager.FindByEmailAsync(email);
            Assert.Equal("Lee", stored.lastname);
            // The role is assigned to the user object returned by sign-up, and the response echoes
            // the role name back.
            var assigned = await users.AssignRoleToUserAsync("FleetManager", created.Response.User);
            Assert.Equal("FleetManager", assigned.Response);
            Assert.True(await manager.IsInRoleAsync(await manager.FindByEmailAsync(email), "FleetManager"));
            // A role that does not exist makes the call report failure rather than throw.
            Assert.False((await users.AssignRoleToUserAsync("NoSuchRole", created.Response.User)).IsSuccess);
            // A second UserManager confirms the email with the token from the sign-up response.
            // This proves the returned token is a working email-confirmation token for the stored
            // user.
            var fresh = _fx.Get<UserManager<ApplicationUser>>();
            Assert.True((await fresh.ConfirmEmailAsync(await fresh.FindByEmailAsync(email), created.Response.Token)).Succeeded);

            // Signing up again with the same email fails with status 403.
            var again = await users.CreateUserWithTokenAsync(new Register_User { email = email, first_name = "Other", password = "Secret#123" });
            Assert.False(again.IsSuccess);
            Assert.Equal(403, again.StatusCode);
            // A one-character password is rejected and the call reports 500, which separates this
            // failure from the 403 used for a duplicate email.
            var weak = await users.CreateUserWithTokenAsync(new Register_User { email = Unique("weak"), first_name = "Weak", password = "x" });
            Assert.Equal(500, weak.StatusCode);
        }

        [Fact]
        public async Task Reads_and_updates_the_super_admin_profile_with_an_image()
        {
            // The admin row is written straight into the master context, so its generated id is
            // available after SaveChangesAsync.
            var master = _fx.Get<TruckDbContext>();
            var admin = new superadmins { name = "Root", email = "root@users.test", phone_number = "100" };
            master.superadmin.Add(admin);
            await master.SaveChangesAsync();
            var users = _fx.Get<IUser_Management>();

            Assert.Equal("Root", (await users.GetuserbyIdnew(admin.id)).name);
            // An id that matches no row gives null instead of an exception.
            Assert.Null(await users.GetuserbyIdnew(-1));

            var updated = await users.Updateuserbyid(new SuperadminUpdateRequest { id = admin.id, name = "Boss", email = "boss@users.test", phone = "200", profile_image = Image("face", 9, 8, 7) });
            Assert.StartsWith("https://backend.example/Images/", updated.profile_url);
            Assert.Equal(new byte[] { 9, 8, 7 }, File.ReadAllBytes(Path.Combine("wwwroot", updated.profile_url.Substring("https://backend.example/".Length))));
            Assert.Equal(("Boss", "200"), (updated.name, updated.phone_number));

            // GetuserbyId takes an update request. With no image it changes name and phone and
            // keeps the profile URL set by the previous call.
            var renamed = await users.GetuserbyId(new SuperadminUpdateRequest { id = admin.id, name = "Chief", email = "chief@users.test", phone = "300" });
            Assert.Equal(("Chief", "300"), (renamed.name, renamed.phone_number));
            Assert.Equal(updated.profile_url, renamed.profile_url);
            // Updateuserbyid returns null when the admin id does not exist.
            Assert.Null(await users.Updateuserbyid(new SuperadminUpdateRequest { id = -1 }));

            // Updateadminprofile works on an identity user created through UserManager, not on a
            // superadmins row. The request's id is that identity user's Id.
            var identity = new ApplicationUser { UserName = "admin" + Guid.NewGuid().ToString("N")[..6], Email = Unique("admin") };
            Assert.True((await _fx.Get<UserManager<ApplicationUser>>().CreateAsync(identity, "Secret#123")).Succeeded);
            var profile = await users.Updateadminprofile(new SuperadminUpdateRequest { id = identity.Id, name = "Ada", email = identity.Email, phone = "400", profile_image = Image("ada", 1) }, "any");
            Assert.Equal("Ada", profile.name);
            Assert.StartsWith("https://backend.example/Images/", profile.profile_url);
            // A freshly resolved context reads back Name, confirming the change was saved and not
            // only returned.
            Assert.Equal("Ada", (await _fx.Get<TruckDbContext>().Users.SingleAsync(u => u.Id == identity.Id)).Name);
        }

        [Fact]
        public async Task Creates_a_driver_a_fleet_manager_and_a_service_manager_each_mailed_their_login()
        {
            await _fx.AddCompanyAsync("creates");
            var users = _fx.Get<IUser_Management>();
            var driverMail = Unique("driver");
            // Driver created with separate image and signature uploads. The check below expects
            // them at different stored paths.
            var driver = await users.CreatedriverAsync(new User_Response
            { firstname = "Dan", email = driverMail, phone = "7001", status = Status.Active, created_by = 1, profile_Image = Image("p", 1), profile_signature = Image("s", 2) }, "creates");
            var fleetMail = Unique("fleet");
            var fleet = await users.CreateUser(new Service_Request { firstname = "Fay", email = fleetMail, phone = "7002", status = Status.Active, profile_Image = Image("f", 3) }, "creates");
            var serviceMail = Unique("service");
            var service = await users.Insert_User_Creation(new Service_Request { firstname = "Sid", email = serviceMail, phone = "7003", status = Status.Active }, "creates");

            // Each creation method sets a fixed role id: driver 2, fleet manager 3, service
            // manager 4. It also sets a reference id with its own prefix. As the first of its kind
            // in a new company, each reference ends in 0-1.
            Assert.Equal(("DR0-1", 2), (driver.user_refid, driver.roles));
            Assert.Equal(("FM0-1", 3), (fleet.user_refid, fleet.roles));
            Assert.Equal(("SM0-1", 4), (service.user_refid, service.roles));
            Assert.NotEqual(driver.profile_Image, driver.profile_signature);

            // The company context is disposed at the end of the test. Roles_By_Users holds one row
            // per created user, in creation order, linking the user id to the same role id.
            using var child = _fx.Company("creates");
            Assert.Equal(new[] { (driver.user_id, 2), (fleet.user_id, 3), (service.user_id, 4) },
                (await child.Roles_By_Users.OrderBy(r => r.id).ToListAsync()).Select(r => (r.user_id, r.role_id)));
            // Every creation mails the login, and the username line always carries the address.
            // The portal URL line appears for the fleet and service managers but not the driver.
            // The mailed plain password must verify against the BCrypt hash stored on the user
            // row.
            foreach (var (address, id, portal) in new[] { (driverMail, driver.user_id, false), (fleetMail, fleet.user_id, true), (serviceMail, service.user_id, true) })
            {
                var mail = MailTo(address).Single();
                Assert.Contains("Username: " + address, mail.TextBody);
                Assert.Equal(portal, mail.TextBody.Contains("URL: https://creates.portal.example/login"));
                var stored = await child.user_creations.SingleAsync(u => u.user_id == id);
                Assert.True(BCrypt.Net.BCrypt.Verify(Password(mail), stored.password_hash));
            }

            // Duplicate checks span roles: a new driver cannot reuse a fleet manager's email, and
            // a new fleet manager cannot reuse a driver's phone. The messages are matched exactly,
            // including the double space in the phone message.
            var sameEmail = await Assert.ThrowsAsync<Exception>(() => users.CreatedriverAsync(new User_Response { firstname = "Dup", email = fleetMail, phone = "7999" }, "creates"));
            Assert.Equal("Email address already exists", sameEmail.Message);
            var samePhone = await Assert.ThrowsAsync<Exception>(() => users.CreateUser(new Service_Request { firstname = "Dup", email = Unique("dup"), phone = "7001" }, "creates"));
            Assert.Equal("Phone  number already exists", samePhone.Message);
            await Assert.ThrowsAsync<Exception>(() => users.Insert_User_Creation(new Service_Request { firstname = "Dup", email = driverMail, phone = "7998" }, "creates"));
            // None of the rejected creations left a row behind, so the count is still three.
            Assert.Equal(3, await child.user_creations.CountAsync());
            // A domain with no registered company gives KeyNotFoundException.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => users.CreatedriverAsync(new User_Response { email = Unique("x") }, "nobody"));
            // An .exe upload is refused even when every other field is left unset.
            await Assert.ThrowsAsync<ArgumentException>(() => users.CreateUser(new Service_Request { email = Unique("y"), profile_Image = new FormFile(new MemoryStream(new byte[] { 1 }), 0, 1, "f", "run.exe") }, "creates"));
        }

        /// <summary>
        /// Seeds a new company with eight users. Three are fleet managers (role 3; Bob inactive).
        /// Two are service managers (role 4; Sue assigned, Tom inactive). Three are drivers (role
        /// 2): Eve assigned and newest, Dee a day old, Gus inactive and two days old. The caller
        /// owns and disposes the returned context.
        /// </summary>
        private async Task<DataLayer.Data.Child_dbcontext> CompanyWithUsers(string domain)
        {
            await _fx.AddCompanyAsync(domain);
            var child = _fx.Company(domain);
            child.user_creations.AddRange(
                new User_Creation { firstname = "Amy", lastname = "Zed", email = "amy@" + domain, phone = "1", roles = 3, status = Status.Active },
                new User_Creation { firstname = "Bob", lastname = "Young", email = "bob@" + domain, phone = "2", roles = 3, status = Status.Inactive },
                new User_Creation { firstname = "Cyd", lastname = "Xu", email = "cyd@" + domain, phone = "3", roles = 3, status = Status.Active },
                new User_Creation { firstname = "Sue", email = "sue@" + domain, phone = "4", roles = 4, status = Status.Active, assigned_status = true },
                new User_Creation { firstname = "Tom", email = "tom@" + domain, phone = "5", roles = 4, status = Status.Inactive },
                new User_Creation { firstname = "Dee", email = "dee@" + domain, phone = "6", roles = 2, status = Status.Active, created_at = DateTime.UtcNow.AddDays(-1) },
                new User_Creation { firstname = "Eve", email = "eve@" + domain, phone = "7", roles = 2, status = Status.Active, assigned_status = true, created_at = DateTime.UtcNow },
                new User_Creation { firstname = "Gus", email = "gus@" + domain, phone = "8", roles = 2, status = Status.Inactive, created_at = DateTime.UtcNow.AddDays(-2) });
            await child.SaveChangesAsync();
            return child;
        }

        [Fact]
        public async Task Lists_fleet_managers_service_managers_and_drivers_paged_searched_and_sorted()
        {
            using var db = await CompanyWithUsers("lists");
            var users = _fx.Get<IUser_Management>();

            // The fleet total of 3 counts every role-3 user, including the inactive one. Sorting
            // by first name, page 1 of size 2 gives Amy and Bob.
            var (fleets, total) = await users.GetUser_AllFleets(new User_GetallId { PageNumber = 1, PageSize = 2, SortColumn = "firstname" }, "lists");
            Assert.Equal(3, total);
            Assert.Equal(new[] { "Amy", "Bob" }, fleets.Select(f => f.firstname));
            // Last names sorted descending are Zed, Young, Xu, so page 2 of size 2 holds only Xu.
            var (page2, _) = await users.GetUser_AllFleets(new User_GetallId { PageNumber = 2, PageSize = 2, SortColumn = "lastname", SortDescending = true }, "lists");
            Assert.Equal("Xu", page2.Single().lastname);
            // Search ignores case: YOUNG finds Bob through his last name Young, and an inactive
            // user still appears in results.
            var (found, one) = await users.GetUser_AllFleets(new User_GetallId { PageNumber = 1, PageSize = 5, SearchTerm = "YOUNG" }, "lists");
            Assert.Equal((1, "Bob", Status.Inactive), (one, found.Single().firstname, found.Single().status));

            // Service managers are the two role-4 users. Sorted by first name descending, Tom
            // comes before Sue.
            var (managers, count) = await users.GetAll(new User_GetallId { PageNumber = 1, PageSize = 5, SortColumn = "firstname", SortDescending = true }, "lists");
            Assert.Equal(2, count);
            Assert.Equal(new[] { "Tom", "Sue" }, managers.Select(m => m.firstname));
            // Search also matches on email, so the fragment "sue@" finds Sue.
            var (sue, _) = await users.GetAll(new User_GetallId { PageNumber = 1, PageSize = 5, SearchTerm = "sue@" }, "lists");
            Assert.Equal("Sue", sue.Single().firstname);

            // Get_Driver pages with Page rather than PageNumber. The result order matches newest
            // created first: Eve (now) and Dee (yesterday) fill page 1, and the total of 3
            // includes the inactive Gus.
            var (drivers, driverCount) = await users.Get_Driver(new User_GetallId { Page = 1, PageSize = 2 }, "lists");
            Assert.Equal(3, driverCount);
            Assert.Equal(new[] { "Eve", "Dee" }, drivers.Select(d => d.Driver_name));
            // Driver rows report status as the text Active rather than the enum.
            Assert.Equal(("eve@lists", "7", "Active"), (drivers[0].Email_address, drivers[0].Phone_number, drivers[0].status));
            // GetAll with an unknown domain throws KeyNotFoundException.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => users.GetAll(new User_GetallId { PageNumber = 1, PageSize = 1 }, "nobody"));
        }

        [Fact]
        public async Task Reads_updates_with_images_activates_and_deletes_a_user()
        {
            await _fx.AddCompanyAsync("edits");
            var users = _fx.Get<IUser_Management>();
            var fleet = await users.CreateUser(new Service_Request { firstname = "Fay", email = Unique("edit"), phone = "8001", status = Status.Active, profile_Image = Image("old", 1) }, "edits");

            // Get_user needs both id and role to match, so asking for role 2 for this role-3 user
            // gives null.
            var read = await users.Get_user(new User_Request { usertid = fleet.user_id, roleid = 3 }, "edits");
            Assert.Equal("Fay", read.firstname);
            Assert.Null(await users.Get_user(new User_Request { usertid = fleet.user_id, roleid = 2 }, "edits"));

            // Updating with only a signature keeps the earlier profile image path and writes the
            // new signature bytes 5, 5 to disk.
            var kept = await users.UpdateServiceUser(new Update_ServiceFleet
            { user_id = fleet.user_id, roles = 3, firstname = "Faye", email = fleet.email, phone = "8001", city = "Oslo", status = Status.Active, updated_by = 1, profile_signature = Image("sign", 5, 5) }, "edits");
            Assert.Equal(("Faye", "Oslo", fleet.profile_Image), (kept.firstname, kept.city, kept.profile_Image));
            Assert.Equal(new byte[] { 5, 5 }, File.ReadAllBytes(Path.Combine("wwwroot", kept.profile_signature.TrimStart('/'))));

            // User_Update with both uploads replaces both stored files, checked by their bytes 2
            // and 3.
            var updated = await users.User_Update(new User_Update
            { user_id = fleet.user_id, roles = 3, firstname = "Fia", email = fleet.email, phone = "8002", status = Status.Active, profile_Image = Image("new", 2), profile_signature = Image("sig2", 3) }, "edits");
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine("wwwroot", updated.profile_Image.TrimStart('/'))));
            Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(Path.Combine("wwwroot", updated.profile_signature.TrimStart('/'))));

            // Addstatus reports results as booleans rather than exceptions. isActive 2 is accepted
            // and stored as Inactive (checked below); 7 and an unknown id both give false.
            Assert.True(await users.Addstatus(new User_Status { Id = fleet.user_id, isActive = 2 }, "edits"));
            Assert.False(await users.Addstatus(new User_Status { Id = fleet.user_id, isActive = 7 }, "edits"));
            Assert.False(await users.Addstatus(new User_Status { Id = -1, isActive = 1 }, "edits"));
            // A new company context reads the row, so the check sees what was saved and not
            // entities tracked by another context.
            using (var child = _fx.Company("edits"))
            {
                var row = await child.user_creations.SingleAsync(u => u.user_id == fleet.user_id);
                Assert.Equal((Status.Inactive, "Fia", "8002"), (row.status, row.firstname, row.phone));
            }

            // DeleteFleetAsync removes the user. DeleteUserAsync then finds nothing and returns
            // false, and the table ends empty.
            Assert.True(await users.DeleteFleetAsync(fleet.user_id, "edits"));
            Assert.False(await users.DeleteUserAsync(fleet.user_id, "edits"));
            using (var child = _fx.Company("edits"))
                Assert.False(await child.user_creations.AnyAsync());
        }

        [Fact]
        public async Task Checks_that_an_email_or_phone_is_free_for_a_user()
        {
            using var db = await CompanyWithUsers("free");
            var users = _fx.Get<IUser_Management>();
            var amy = await db.user_creations.SingleAsync(u => u.firstname == "Amy");
            // Returns another user who already holds the email or the phone, ignoring the given
            // user id. Amy's own values with her id give null, and unused values with id 0 give
            // null. Bob's email or Cyd's phone return those users.
            Assert.Null(await users.GetUserByEmailPhone("amy@free", "1", amy.user_id, "free"));
            Assert.Null(await users.GetUserByEmailPhone("new@free", "99", 0, "free"));
            Assert.Equal("Bob", (await users.GetUserByEmailPhone("bob@free", "99", amy.user_id, "free")).firstname);
            Assert.Equal("Cyd", (await users.GetUserByEmailPhone("new@free", "3", amy.user_id, "free")).firstname);
            // The role variant adds a role filter: Bob is role 3, so the same query with role 4
            // gives null.
            Assert.Equal("Bob", (await users.GetUserByEmailPhoneandRoleId("bob@free", "99", amy.user_id, 3, "free")).firstname);
            Assert.Null(await users.GetUserByEmailPhoneandRoleId("bob@free", "99", amy.user_id, 4, "free"));
        }

        [Fact]
        public async Task Reads_a_mobile_profile_with_company_and_subscription_and_updates_it()
        {
            var company = await _fx.AddCompanyAsync("mobile");
            var users = _fx.Get<IUser_Management>();
            var driver = await users.CreatedriverAsync(new User_Response { firstname = "Mo", email = Unique("mo"), phone = "9001", driving_licenceno = "L1", status = Status.Active }, "mobile");
            var master = _fx.Get<TruckDbContext>();
            // Market subscription stored in the master database against the driver's user id, so
            // the profile read below can attach it.
            master.Fleetdriver_Marketsubscriptions.Add(new Fleetdriver_Marketsubscription
            { user_id = driver.user_id, ref_id = "MAR-1", plan_name = "Market", plan_type = 2, fees = 9.5m, status = "active", market_subscribed = true });
            await master.SaveChangesAsync();

            // The profile combines three sources: the company user row, the company record the
            // fixture created for this domain, and the master subscription for the user.
            var profile = await users.GetUserDetailsById(new Get_MobileUser { UserId = driver.user_id, domain_name = "mobile" }, "mobile");
            Assert.Equal(("Mo", "L1", 2), (profile.User.FirstName, profile.User.driving_licenceno, profile.User.roles));
            Assert.Equal((company.id, "mobile Haulage", "CMP-mobile"), (profile.Company.CompanyId, profile.Company.CompanyName, profile.Company.company_refid));
            Assert.Equal(("MAR-1", 9.5m, true), (profile.Subscription.ref_id, profile.Subscription.fees, profile.Subscription.market_subscribed));
            // An unknown user id still yields an object, with default user id 0 and
            // market_subscribed false, rather than null.
            var bare = await users.GetUserDetailsById(new Get_MobileUser { UserId = -5, domain_name = "mobile" }, "mobile");
            Assert.Equal((0, false), (bare.User.UserId, bare.Subscription.market_subscribed));

            // Maps name to firstname, stores address and licence, records the user's own id as
            // updated_by, and returns an absolute image URL.
            var updated = await users.Update_UserforMobile(new Update_UserforMobilecs
            { id = driver.user_id, name = "Moe", email = driver.email, phone = "9002", address = "2 Road", driving_licenceno = "L2", profile_image = Image("mob", 4) }, "mobile");
            Assert.Equal(("Moe", "L2"), (updated.firstname, updated.driving_licenceno));
            Assert.StartsWith("https://backend.example/Images/", updated.profile_Image);
            using var child = _fx.Company("mobile");
            // SingleAsync with no filter works because the driver is the only user in this
            // company.
            var row = await child.user_creations.SingleAsync();
            Assert.Equal(("Moe", "9002", "2 Road", driver.user_id), (row.firstname, row.phone, row.address, row.updated_by));
            // An unknown id gives null from the mobile update.
            Assert.Null(await users.Update_UserforMobile(new Update_UserforMobilecs { id = -1, profile_image = Image("none", 1) }, "mobile"));
        }

        [Fact]
        public async Task Gives_pick_lists_of_drivers_and_service_managers()
        {
            using var db = await CompanyWithUsers("picks");
            var users = _fx.Get<IUser_Management>();
            // Get_Users_Trip lists the two active drivers; their order is not fixed, hence the
            // sort here. Get_Users_Request lists only Dee, the active driver not marked assigned.
            // get_user lists Sue, the one active service manager.
            Assert.Equal(new[] { "Dee", "Eve" }, (await users.Get_Users_Trip("picks")).Select(u => u.first_name).OrderBy(n => n));
            Assert.Equal(new[] { "Dee" }, (await users.Get_Users_Request("picks")).Select(u => u.first_name));
            Assert.Equal(new[] { "Sue" }, (await users.get_user("picks")).Select(u => u.first_name));
        }

        [Fact]
        public async Task Counts_users_vehicles_and_repairs_for_the_dashboards()
        {
            using var db = await CompanyWithUsers("dash");
            // Vehicles seeded in four states: active and assigned, active and out of service,
            // active only, and inactive but assigned.
            db.vehicle_creations.AddRange(
                new Vehicle_Creation { status = Status.Active, assigned_status = true },
                new Vehicle_Creation { status = Status.Active, outofservice = true },
                new Vehicle_Creation { status = Status.Active },
                new Vehicle_Creation { status = Status.Inactive, assigned_status = true });
            // Three repairs are created now (one initiated, two ongoing) and one completed repair
            // is dated 40 days back.
            db.repair_Systems.AddRange(
                new Repair_System { repair_status = RepairStatus.REPAIR_INITIATED, created_at = DateTime.UtcNow },
                new Repair_System { repair_status = RepairStatus.REPAIR_ONGOING, created_at = DateTime.UtcNow },
                new Repair_System { repair_status = RepairStatus.REPAIR_ONGOING, created_at = DateTime.UtcNow },
                new Repair_System { repair_status = RepairStatus.REPAIR_COMPLETED, created_at = DateTime.UtcNow.AddDays(-40) });
            await db.SaveChangesAsync();
            var users = _fx.Get<IUser_Management>();

            var counts = await users.Get_All_Count_In_consolidated_DashBoard("dash");
            // The expected tuple follows from the seeded users, vehicles and repairs. Changing any
            // seed above shifts these numbers.
            Assert.Equal((2, 1, 2, 1, 1, 1, 1, (2, 1)), counts);

            Assert.Equal((1, 2), await users.CountUnAssignedandUnservicedTechnicans("dash"));

            // Expected mobile counts: total 1, parts 0, ongoing 2. By status: one initiated, two
            // in progress, and zero completed, even though one completed repair was seeded 40 days
            // back.
            var (total, parts, ongoing, byStatus) = await users.GetMobileDashboardCounts("dash");
            Assert.Equal((1, 0, 2), (total, parts, ongoing));
            Assert.Equal((1, 2, 0), (byStatus.ServiceInitiated, byStatus.RepairInProgress, byStatus.RepairCompleted));
        }

        [Fact]
        public async Task Refuses_a_super_admin_profile_file_that_is_not_an_image()
        {
            var master = _fx.Get<TruckDbContext>();
            var admin = new superadmins { name = "Kim", email = Unique("kim"), phone_number = "110" };
            master.superadmin.Add(admin);
            await master.SaveChangesAsync();
            var identity = new ApplicationUser { UserName = "kim" + Guid.NewGuid().ToString("N")[..6], Email = Unique("kim") };
            Assert.True((await _fx.Get<UserManager<ApplicationUser>>().CreateAsync(identity, "Secret#123")).Succeeded);
            var users = _fx.Get<IUser_Management>();
            var program = new FormFile(new MemoryStream(new byte[] { 1 }), 0, 1, "f", "run.exe");

            // All three super-admin update paths refuse an .exe upload with ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => users.GetuserbyId(new SuperadminUpdateRequest { id = admin.id, name = "Kim", profile_image = program }));
            await Assert.ThrowsAsync<ArgumentException>(() => users.Updateuserbyid(new SuperadminUpdateRequest { id = admin.id, name = "Kim", profile_image = program }));
            await Assert.ThrowsAsync<ArgumentException>(() => users.Updateadminprofile(new SuperadminUpdateRequest { id = identity.Id, name = "Kim", profile_image = program }, "any"));
            // A fresh master context shows profile_url still null, so no refused call stored a
            // file URL.
            Assert.Null((await _fx.Get<TruckDbContext>().superadmin.SingleAsync(a => a.id == admin.id)).profile_url);
        }

        // A company whose older user tables (drivers, servicemangers) the older calls reach: they take the company's connection
        // string, and the ones that open a connection first look the company up by the same string.
        private async Task<(BusinessRepository.Services.Tutorial.User.User_Management, string, DataLayer.Data.Child_dbcontext)> OlderTables(string domain)
        {
            // The company's connection string also becomes a second master company row, using it
            // as both domain name and connection string.
            var cs = (await _fx.AddCompanyAsync(domain)).connection_string;
            var master = _fx.Get<TruckDbContext>();
            master.company.Add(new DataLayer.Models.Master.Company.company { domain_name = cs, connection_string = cs });
            await master.SaveChangesAsync();
            var child = _fx.Company(domain);
            // Six driverroles rows with ids 1 to 6 give the older tables the role ids they refer
            // to below.
            child.driverroles.AddRange(Enumerable.Range(1, 6).Select(i => new driverroles { id = i, role_name = "role" + i }));
            await child.SaveChangesAsync();
            return ((BusinessRepository.Services.Tutorial.User.User_Management)_fx.Get<IUser_Management>(), cs, child);
        }

        /// <summary>
        /// Builds older-style user data with the given text as both full name and phone, plus a
        /// unique email.
        /// </summary>
        private static User_Data Older(string name) =>
            new User_Data { FullName = name, Email = Unique(name), Phone = name, Token = "MQ==", Password = "Secret#1" };

        [Fact]
        public async Task Stores_what_the_older_user_calls_create_update_and_edit()
        {
            var (older, cs, child) = await OlderTables("older");
            using var db = child;
            var master = _fx.Get<TruckDbContext>();
            var own = new superadmins { name = "Own", email = Unique("own"), phone_number = "555", phon_country = "+1" };
            var other = new superadmins { name = "Other", email = Unique("other") };
            master.superadmin.AddRange(own, other);
            await master.SaveChangesAsync();

            // CreateUserDetails writes drivers with the requested role_id. Createservice then
            // Createfleet write servicemangers rows with roles 3 and 4. Ids count from 1 in each
            // table.
            await older.CreateUserDetails(new User_Response { role_id = 1, data = Older("d1") }, cs);
            await older.CreateUserDetails(new User_Response { role_id = 2, data = Older("d2") }, cs);
            await older.Createservice(new Service_Request { data = Older("s3") }, cs);
            await older.Createfleet(new Service_Request { data = Older("f4") }, cs);
            Assert.Equal(new[] { (1, 1), (2, 2) }, db.drivers.OrderBy(d => d.id).AsEnumerable().Select(d => (d.id, d.role_id)));
            Assert.Equal(new[] { (1, 3), (2, 4) }, db.servicemangers.OrderBy(d => d.id).AsEnumerable().Select(d => (d.id, d.role_id)));

            // user_id picks driver row 1, and Id is the own superadmin's id. Keeping own.email
            // succeeds and renames the driver. Using other.email, held by a different superadmin,
            // fails with the exact message below.
            var mine = await older.Updatefleet(new Update_ServiceFleet { user_id = 1, Id = own.id, Name = "Dana", Email = own.email, PhoneNumber = "555+1", phone_code = "+1" }, cs);
            Assert.Equal((true, "Dana"), (mine.IsSuccess, db.drivers.AsNoTracking().Single(d => d.id == 1).name));
            var taken = await older.Updatefleet(new Update_ServiceFleet { user_id = 1, Id = own.id, Name = "Dina", Email = other.email, PhoneNumber = "777+1", phone_code = "+1" }, cs);
            Assert.Equal((false, "Email address already exists"), (taken.IsSuccess, taken.Message));

            // user_ID 2 with UserStatus 2 stores status 2 on driver row 2.
            Assert.True(await older.UpdateUserStatus(new User_Status { user_ID = 2, UserStatus = 2 }, cs));
            Assert.Equal(2, db.drivers.AsNoTracking().Single(d => d.id == 2).status);

            // id 2 renamed servicemangers row 2, not drivers row 2, which the assertion reads
            // back.
            await older.UpdateMobileprofile(new Update_UserforMobilecs { id = 2, name = "Mia", phone = "88" }, cs);
            Assert.Equal("Mia", db.servicemangers.AsNoTracking().Single(d => d.id == 2).name);
            // The older mobile profile path refuses an .exe upload too.
            await Assert.ThrowsAsync<ArgumentException>(() => older.UpdateMobileprofile(new Update_UserforMobilecs { id = 2, profile_image = new FormFile(new MemoryStream(new byte[] { 1 }), 0, 1, "f", "run.exe") }, cs));
        }

        [Fact]
        public async Task Lists_older_drivers_and_counts_the_older_dashboards()
        {
            var (older, cs, child) = await OlderTables("olderlists");
            using var db = child;
            // Drivers seeded with roles 1 to 4 and one service manager with role 5. Only Dan and
            // Sid carry a user_id, and GetDriver below returns exactly those two.
            db.drivers.AddRange(new Driver { id = 1, name = "Dan", role_id = 1, user_id = "1" }, new Driver { id = 2, name = "Don", role_id = 2 },
                new Driver { id = 3, name = "Sam", role_id = 3 }, new Driver { id = 4, name = "Fay", role_id = 4 });
            db.servicemangers.Add(new Servicemanager { id = 1, name = "Sid", role_id = 5, user_id = "2" });
            db.trip_status.Add(new trip_status { id = 3 });
            // Trip orders: one in progress and two completed, feeding the fleet dashboard's job
            // status pair.
            db.trip_creation.AddRange(new DataLayer.Models.Child.Trip.Trip_Creation { order_status = OrderStatus.InProgress },
                new DataLayer.Models.Child.Trip.Trip_Creation { order_status = OrderStatus.Completed }, new DataLayer.Models.Child.Trip.Trip_Creation { order_status = OrderStatus.Completed });
            // Mobile repairs with statuses 1, 3, 4 and 6 feed the service dashboard's status
            // groups checked below.
            db.mobilerepairs.AddRange(new mobilerepairs { status = 1 }, new mobilerepairs { status = 3 }, new mobilerepairs { status = 4 }, new mobilerepairs { status = 6 });
            await db.SaveChangesAsync();

            Assert.Equal(new[] { "Dan", "Sid" }, (await older.GetDriver(cs)).Select(u => u.name).OrderBy(n => n));

            var board = await older.Fleetdashboard(cs);
            // Expected fleet dashboard values derived from the drivers and trips seeded above.
            Assert.Equal((1, 2, (0, 2)), (board.totalFleetmanger, board.totalFleet, board.jobstatus));
            var repairs = (await older.Servicedashboard(cs)).statusCounts;
            // The four seeded repairs fall into one pending, two in progress and one completed.
            Assert.Equal((1, 2, 1), (repairs.PendingApprovalOrWorkOrder, repairs.InProgressOrEstimation, repairs.Completed));
        }
    }
}
