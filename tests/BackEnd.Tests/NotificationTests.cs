/*
 * Exercises the notification service, resolved through its interface from a shared fixture, over
 * four channels. Push sends are checked by asking the push endpoint what it recorded for one
 * device token, and real-time delivery goes to SignalR clients connected to a hub host. Inbox
 * tests cover a per-company inbox in a company database and the super-admin and course-admin
 * inboxes in the master database. Push tests use freshly generated tokens and the super-admin
 * tests create new admin rows, so records left by other tests do not match their queries.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using BusinessRepository.IServices.INotification;
using DataLayer;
using DataLayer.Models.Child.Mob_Notification;
using DataLayer.Models.Child.User;
using DataLayer.Models.Master.Super_admin;
using DataLayer.Models.Request.Notification;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// xUnit builds one BackEndFixture for this class and passes it to every test, so database and
    /// configuration state on it is shared between the tests.
    /// </summary>
    public class NotificationTests : IClassFixture<BackEndFixture>
    {
        // The push stand-in (stubs/FcmStandIn) answers for the push service's host on this machine and tells what it was sent.
        private const string PushMessages = "https://fcm.googleapis.com/stand-in/messages?token=";
        /// <summary>
        /// Expected prefix on image paths returned by the inbox listings: a stored path such as
        /// /Images/sam.png comes back as this value followed by the path.
        /// </summary>
        private const string BaseUrl = "https://truckingapp-backend.example";
        private readonly BackEndFixture _fx;
        public NotificationTests(BackEndFixture fx) => _fx = fx;

        /// <summary>
        /// Yields 71 characters: the 7-character prefix plus two 32-digit hex GUIDs. The new GUIDs
        /// keep each test's push log apart, and this length is accepted, while the 38-character
        /// token in the refusal test is not.
        /// </summary>
        private static string DeviceToken() => "device-" + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");

        /// <summary>
        /// GetFromJsonAsync throws if the endpoint answers with an error status, which fails the
        /// test instead of returning an empty list.
        /// </summary>
        private static async Task<JsonArray> PushedTo(string token)
        {
            using var http = new HttpClient();
            return await http.GetFromJsonAsync<JsonArray>(PushMessages + Uri.EscapeDataString(token));
        }

        [Fact]
        public async Task Pushes_to_an_android_and_an_ios_device_with_their_platform_options()
        {
            var service = _fx.Get<INotificationService>();
            var android = DeviceToken();
            var ios = DeviceToken();
            await service.SendNotificationAsync(android, "Trip assigned", "Truck 12 leaves at six", "android");
            await service.SendNotificationAsync(ios, "Repair done", "Your truck is ready", "iOS");

            // Single asserts exactly one message reached this token; the Android payload carries
            // high priority, default sound and the colour, and has no apns section.
            var toAndroid = (await PushedTo(android)).Single()["message"];
            Assert.Equal("Trip assigned", (string)toAndroid["notification"]["title"]);
            Assert.Equal("Truck 12 leaves at six", (string)toAndroid["notification"]["body"]);
            Assert.Equal("high", (string)toAndroid["android"]["priority"]);
            Assert.Equal("default", (string)toAndroid["android"]["notification"]["sound"]);
            Assert.Equal("#FF0000", (string)toAndroid["android"]["notification"]["color"]);
            Assert.Null(toAndroid["apns"]);

            // The iOS message keeps the body at the top level but puts the title in the aps alert
            // with badge 1 and default sound, and has no android section; the platform is passed
            // as "iOS" here and "android" above.
            var toIos = (await PushedTo(ios)).Single()["message"];
            Assert.Equal("Your truck is ready", (string)toIos["notification"]["body"]);
            var aps = toIos["apns"]["payload"]["aps"];
            Assert.Equal("Repair done", (string)aps["alert"]["title"]);
            Assert.Equal(1, (int)aps["badge"]);
            Assert.Equal("default", (string)aps["sound"]);
            Assert.Null(toIos["android"]);
        }

        [Fact]
        public async Task Refuses_a_short_token_and_an_unknown_platform_and_sends_nothing()
        {
            var service = _fx.Get<INotificationService>();
            // "short-" plus 32 hex digits is 38 characters: the call returns normally and nothing
            // is pushed, whereas the unknown platform "web" below throws ArgumentException.
            var shortToken = "short-" + Guid.NewGuid().ToString("N");
            await service.SendNotificationAsync(shortToken, "Hi", "There", "android");
            Assert.Empty(await PushedTo(shortToken));

            var token = DeviceToken();
            await Assert.ThrowsAsync<ArgumentException>(() => service.SendNotificationAsync(token, "Hi", "There", "web"));
            Assert.Empty(await PushedTo(token));
        }

        [Fact]
        public async Task Notifies_a_connected_user_in_real_time_and_no_one_else()
        {
            await using var host = await HubHost.StartAsync(_fx.Configuration);
            // One client connects as user 7 and one as user 8; the notification below is addressed
            // to 7 only.
            await using var user = await host.ConnectAsync("7");
            await using var other = await host.ConnectAsync("8");
            var received = new TaskCompletionSource<(string, string)>();
            var otherReceived = false;
            // TrySetResult keeps a second delivery from throwing; the first (id, message) pair
            // completes the task awaited below.
            user.On<string, string>("ReceiveNotification", (id, message) => received.TrySetResult((id, message)));
            other.On<string, string>("ReceiveNotification", (id, message) => otherReceived = true);

            // The service is taken from the hub host the two clients joined, not from the shared
            // fixture.
            await host.Get<INotificationService>().NotifyUser("7", "Your trip starts at six");

            // WaitAsync fails the test with a TimeoutException if nothing arrives within 30
            // seconds; the handler receives the user id and the message text.
            Assert.Equal(("7", "Your trip starts at six"), await received.Task.WaitAsync(TimeSpan.FromSeconds(30)));
            Assert.False(otherReceived);
        }

        [Fact]
        public async Task Creates_lists_with_the_sender_and_marks_read_a_users_notifications_in_a_company()
        {
            // The company context is disposed before the service runs, so both users are saved
            // when it reads them: user 21 has a profile image, user 22 has none.
            await _fx.AddCompanyAsync("inbox");
            using (var child = _fx.Company("inbox"))
            {
                child.user_creations.AddRange(
                    new User_Creation { user_id = 21, firstname = "Sam", profile_Image = "/Images/sam.png", roles = 3 },
                    new User_Creation { user_id = 22, firstname = "Ann", roles = 2 });
                await child.SaveChangesAsync();
            }
            var service = _fx.Get<INotificationService>();
            // A new notification starts unread with status 1; the reply from 22 to 21 gives each
            // user exactly one incoming notification.
            var created = await service.CreateMobile_notification(new Create_Mobnotification { from_user = 21, to_user = 22, notif_message = "Inspect truck 4" }, "inbox");
            Assert.Equal((21, 22, false, 1), (created.from_user, created.to_user, created.is_read, created.status));
            await service.CreateMobile_notification(new Create_Mobnotification { from_user = 22, to_user = 21, notif_message = "Done" }, "inbox");

            // Listing for user 22 returns only notifications addressed to 22, joined with the
            // sender's first name and profile image, the image prefixed with BaseUrl.
            var listed = Assert.Single(await service.GetNotificationsByToUserAsync(22, "inbox"));
            Assert.Equal(created.notification_id, listed.notification_id);
            Assert.Equal(("Inspect truck 4", "Sam", BaseUrl + "/Images/sam.png", false),
                (listed.notif_message, listed.firstName, listed.profileimage, listed.is_read));
            // Here the sender is user 22, who has no image, so profileimage is null rather than
            // BaseUrl alone.
            Assert.Null(Assert.Single(await service.GetNotificationsByToUserAsync(21, "inbox")).profileimage);

            // Marking read is per recipient: true when user 22 had notifications, user 21's stay
            // unread, false for user 99 who has none, and an unknown company throws
            // KeyNotFoundException.
            Assert.True(await service.UpdatenotificationStatus(22, "inbox"));
            Assert.True(Assert.Single(await service.GetNotificationsByToUserAsync(22, "inbox")).is_read);
            Assert.False(Assert.Single(await service.GetNotificationsByToUserAsync(21, "inbox")).is_read);
            Assert.False(await service.UpdatenotificationStatus(99, "inbox"));
            await Assert.ThrowsAsync<KeyNotFoundException>(() => service.GetNotificationsByToUserAsync(22, "nobody"));
        }

        /// <summary>
        /// Returns the sender entity, whose name and image the listings show, and the recipient's
        /// id, assigned on save; new rows on each call keep the inboxes of different tests apart.
        /// </summary>
        private async Task<(superadmins From, int To)> SuperAdminsAsync()
        {
            var master = _fx.Get<TruckDbContext>();
            var from = new superadmins { name = "Platform Admin", profile_url = "/Images/admin.png" };
            var to = new superadmins { name = "Second Admin" };
            master.superadmin.AddRange(from, to);
            await master.SaveChangesAsync();
            return (from, to.id);
        }

        [Fact]
        public async Task Lists_a_super_admins_inbox_newest_first_and_marks_it_read()
        {
            // Dated two hours apart so newest-first order shows: "New" at the current time must
            // come before "Old".
            var (from, to) = await SuperAdminsAsync();
            var master = _fx.Get<TruckDbContext>();
            master.Notification_Creations_Master.AddRange(
                new Notification_Creations_Master { from_user = from.id, to_user = to, notif_message = "Old", notif_date = DateTime.UtcNow.AddHours(-2) },
                new Notification_Creations_Master { from_user = from.id, to_user = to, notif_message = "New", notif_date = DateTime.UtcNow });
            await master.SaveChangesAsync();

            var service = _fx.Get<INotificationService>();
            var inbox = await service.GetNotificationssuperadmin(to);
            Assert.Equal(new[] { "New", "Old" }, inbox.Select(n => n.notif_message));
            Assert.All(inbox, n => Assert.Equal(("Platform Admin", BaseUrl + "/Images/admin.png", false), (n.firstName, n.profileimage, n.is_read)));

            // True for the recipient; the sender has no incoming notifications, so the same call
            // with its id returns false.
            Assert.True(await service.UpdatenotificationStatusSuperadmin(to));
            Assert.All(await service.GetNotificationssuperadmin(to), n => Assert.True(n.is_read));
            Assert.False(await service.UpdatenotificationStatusSuperadmin(from.id));
        }

        [Fact]
        public async Task Lists_a_course_admins_inbox_and_marks_it_read()
        {
            // Only the sender row is used; the recipient is course admin 501, and the listing
            // still shows the sender's super-admin name.
            var (from, _) = await SuperAdminsAsync();
            var master = _fx.Get<TruckDbContext>();
            master.Notification_Create_Courses.Add(
                new Notification_Create_Courses { from_user = from.id, to_user = 501, notif_message = "Course approved", notif_date = DateTime.UtcNow });
            await master.SaveChangesAsync();

            var service = _fx.Get<INotificationService>();
            var listed = Assert.Single(await service.GetNotificationscourseadmin(501));
            Assert.Equal(("Course approved", "Platform Admin", false), (listed.notif_message, listed.firstName, listed.is_read));

            // True when 501 had notifications to mark, false for 502, which has none.
            Assert.True(await service.UpdatenotificationStatuscourseadmin(501));
            Assert.True(Assert.Single(await service.GetNotificationscourseadmin(501)).is_read);
            Assert.False(await service.UpdatenotificationStatuscourseadmin(502));
        }
    }
}
