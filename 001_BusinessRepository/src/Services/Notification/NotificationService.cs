/*
 * Stores, reads and marks as read the in-app notifications for three kinds of recipient, and can
 * also push messages to a device through Firebase Cloud Messaging or to a SignalR group. Tenant
 * notifications live in a separate database per company. Each tenant method first looks up that
 * database's connection string in the master context's company table, then opens a short-lived
 * child context for the single operation. The superadmin and course-admin methods use the master
 * context directly. Read queries join each notification to its sender and return it together with
 * the sender's name and image URL.
 */
using BusinessRepository.IServices.IData;
using BusinessRepository.IServices.INotification;
using DataLayer.Data;
using DataLayer.Master.DataAccess;
using DataLayer.Models;
using DataLayer.Models.Caregiver;
using DataLayer.Models.Chat;
using DataLayer.Models.Child.Mob_Notification;
using DataLayer.Models.Notifications;
using DataLayer.Models.Request.Notification;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using MySqlConnector;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using static Microsoft.EntityFrameworkCore.DbLoggerCategory.Database;
using FirebaseAdmin.Messaging;
using Newtonsoft.Json.Linq;
using System.Reflection.PortableExecutable;
using Notification_Creation = DataLayer.Models.Child.Mob_Notification.Notification_Creation;
using DataLayer.Models.Master.Company;
using System.Linq.Dynamic.Core;
using WebApplication3.Hubs;

namespace BusinessRepository.Services.Notification
{
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Master database context; it holds the company table with the tenant connection strings,
        /// plus the superadmin and course-admin notification tables.
        /// </summary>
        private readonly TruckDbContext _truckContext;
        private readonly Child_dbcontext _child_Dbcontext;
        /// <summary>
        /// The child context factory turns a company's stored connection string into a tenant
        /// context; the tenant methods create one per call and dispose it when they return.
        /// </summary>
        private readonly IDatabaseConnectionService _databaseConnectionService; private readonly IChildDbContextFactory _childDbContextFactory; private readonly IConfiguration _configuration; private readonly HttpClient _httpClient;
        /// <summary>
        /// SignalR hub context, used only by NotifyUser to reach connected clients without holding
        /// a hub instance.
        /// </summary>
        private readonly IHubContext<TripNotificationHub> _hubContext;
        public NotificationService(TruckDbContext truckDbContext, Child_dbcontext child_Dbcontext, IDatabaseConnectionService databaseConnectionService, IChildDbContextFactory childDbContextFactor, IConfiguration configuration
     , HttpClient httpClient, IHubContext<TripNotificationHub> hubContext
     )
        {
            _truckContext = truckDbContext;
            _child_Dbcontext = child_Dbcontext;
            _databaseConnectionService = databaseConnectionService;
            _childDbContextFactory = childDbContextFactor;
            _configuration = configuration;
            _httpClient = httpClient;
            _hubContext = hubContext;
        }
        /// <summary>
        /// Sends one push message and reports problems only on the console, so the caller cannot
        /// tell a rejected send from a successful one. The token checks run before the platform
        /// check, so an empty token returns quietly even when the platform is invalid.
        /// </summary>
        public async Task SendNotificationAsync(string token, string title, string body, string platform)
        {
            if (string.IsNullOrEmpty(token))
            {
                Console.WriteLine("Error: FCM registration token is empty.");
                return;
            }

            // Rejects tokens of 50 characters or fewer without sending anything.
            if (!IsValidFCMToken(token))
            {
                Console.WriteLine("Error: The provided FCM registration token is invalid.");
                return;
            }

            var notification = new FirebaseAdmin.Messaging.Message
            {
                Notification = new FirebaseAdmin.Messaging.Notification
                {
                    Title = title,
                    Body = body
                },
                Token = token
            };

            // The platform match ignores case, so "IOS" and "Android" are accepted; iOS gets an
            // APNs alert with badge 1 and the default sound.
            if (platform.Equals("ios", StringComparison.OrdinalIgnoreCase))
            {
                notification.Apns = new ApnsConfig
                {
                    Aps = new Aps
                    {
                        Alert = new ApsAlert
                        {
                            Title = title,
                            Body = body
                        },
                        Badge = 1,
                        Sound = "default"
                    }
                };
            }
            else if (platform.Equals("android", StringComparison.OrdinalIgnoreCase))
            {
                notification.Android = new AndroidConfig
                {
                    Priority = Priority.High,
                    Notification = new AndroidNotification
                    {
                        Title = title,
                        Body = body,

                        Sound = "default",
                        Color = "#FF0000"
                    }
                };
            }
            else
            {
                // This exception is raised outside the try block, so it reaches the caller instead
                // of being logged.
                throw new ArgumentException("Invalid platform specified. Use 'ios' or 'android'.");
            }

            try
            {
                // Only FirebaseMessagingException is caught here; any other exception from the
                // send propagates to the caller.
                string response = await FirebaseMessaging.DefaultInstance.SendAsync(notification);
                Console.WriteLine("Successfully sent message: " + response);
            }
            catch (FirebaseMessagingException ex)
            {
                Console.WriteLine($"Error sending FCM notification: {ex.Message}");
            }
        }
        /// <summary>
        /// A token passes only if it is non-empty and longer than 50 characters, so a 40-character
        /// string fails.
        /// </summary>
        private bool IsValidFCMToken(string token)
        {
            return !string.IsNullOrEmpty(token) && token.Length > 50;
        }
        /// <summary>
        /// Prefix that the three read queries put in front of stored relative image paths; an empty
        /// path gives a null image instead.
        /// </summary>
        private const string baseUrl = "https://truckingapp-backend.example";
        /// <summary>
        /// Saves a new unread notification (status 1, stamped with the current UTC time) in the
        /// tenant database found from domainname. It throws KeyNotFoundException when no company
        /// matches.
        /// </summary>
        public async Task<Notification_Creation> CreateMobile_notification(Create_Mobnotification create_Mobnotification, string domainname)
        {
            // The lookup key is the domain plus ".mom", so domainname "depot" matches a company
            // row whose domain_name is "depot.mom".
            var companyName = domainname + ".mom";
            var entry = await _truckContext.company
        .Where(c => c.domain_name == companyName)
        .Select(c => new { c.connection_string })
        .FirstOrDefaultAsync();
            if (entry == null)
                throw new KeyNotFoundException("Company not found");
            // The tenant context is disposed when the method returns, so nothing it tracks may be
            // used afterwards.
            using var childDbContext = _childDbContextFactory.CreateDbContext(entry.connection_string); var notification = new Notification_Creation
            {
                from_user = create_Mobnotification.from_user,
                to_user = create_Mobnotification.to_user,
                notif_message = create_Mobnotification.notif_message,
                is_read = false,
                status = 1,
                notif_date = DateTime.UtcNow
            };
            childDbContext.Notification_Creations.Add(notification);
            // The generated notification_id is filled in on the entity by this save, which is why
            // the returned copy reads it from the saved entity.
            await childDbContext.SaveChangesAsync();
            // Returns a new object rather than the entity tracked by the disposed context, copying
            // the id and timestamp from the saved row.
            return new Notification_Creation
            {
                notification_id = notification.notification_id,
                from_user = create_Mobnotification.from_user,
                to_user = create_Mobnotification.to_user,
                notif_message = create_Mobnotification.notif_message,
                is_read = false,
                status = 1,
                notif_date = notification.notif_date
            };
        }
        /// <summary>
        /// Lists a tenant user's received notifications, newest first. Because this is an inner
        /// join on from_user against user_creations, a notification whose sender has no user row is
        /// left out.
        /// </summary>
        public async Task<List<NotificationWithUserDetails>> GetNotificationsByToUserAsync(int toUserId, string domainname)
        {
            var companyName = domainname + ".mom";
            var entry = await _truckContext.company
        .Where(c => c.domain_name == companyName)
        .Select(c => new { c.connection_string })
        .FirstOrDefaultAsync();

            if (entry == null)
                throw new KeyNotFoundException("Company not found");
            using var childDbContext = _childDbContextFactory.CreateDbContext(entry.connection_string);

            var notifications = await childDbContext.Notification_Creations
                .Where(n => n.to_user == toUserId)
                .Join(
                    childDbContext.user_creations.AsNoTracking(),
                    n => n.from_user,
                    u => u.user_id,
                    (n, u) => new { n, u })

                .OrderByDescending(n => n.n.notif_date)
                .Select(h => new NotificationWithUserDetails
                {
                    notification_id = h.n.notification_id,
                    to_user = h.n.to_user,
                    notif_message = h.n.notif_message,
                    notif_date = h.n.notif_date,
                    is_read = h.n.is_read,
                    firstName = h.u.firstname,
                    profileimage = string.IsNullOrEmpty(h.u.profile_Image) ? null : $"{baseUrl}{h.u.profile_Image}",
                })
                .ToListAsync();
            return notifications;
        }
        /// <summary>
        /// Pushes a live message to every connection in the group named "user-" plus the id, for
        /// example "user-42". Nothing is stored, and connections outside that group receive
        /// nothing.
        /// </summary>
        public async Task NotifyUser(string userId, string message)
        {
            await _hubContext.Clients.Group("user-" + userId)
                .SendAsync("ReceiveNotification", userId, message);
        }
        /// <summary>
        /// Marks every notification addressed to the user as read, including ones already read, in
        /// one save. It returns false only when the user has no notifications, and throws
        /// KeyNotFoundException for an unknown domain.
        /// </summary>
        public async Task<bool> UpdatenotificationStatus(int userId, string domainname)
        {
            var companyName = domainname + ".mom";
            var entry = await _truckContext.company
        .Where(c => c.domain_name == companyName)
        .Select(c => new { c.connection_string })
        .FirstOrDefaultAsync();
            if (entry == null)
                throw new KeyNotFoundException("Company not found");
            using var childDbContext = _childDbContextFactory.CreateDbContext(entry.connection_string);
            // Fetch all notifications where to_user is userId
            var notifications = await childDbContext.Notification_Creations
                .Where(n => n.to_user == userId)
                .ToListAsync();

            // If no notifications exist, return false
            if (notifications == null || notifications.Count == 0)
            {
                return false;
            }

            // Update is_read to true for each notification
            foreach (var notification in notifications)
            {
                notification.is_read = true;
            }

            // Save changes at once for all updates
            await childDbContext.SaveChangesAsync();

            return true;
        }
        /// <summary>
        /// Reads from the master database with no tenant lookup and resolves each sender through
        /// the superadmin table by id. Notifications whose sender has no superadmin row are dropped
        /// by the join.
        /// </summary>
        public async Task<List<NotificationWithUserDetails>> GetNotificationssuperadmin(int toUserId)
        {
            var notifications = await _truckContext.Notification_Creations_Master
       .Where(n => n.to_user == toUserId)
       .Join(
           _truckContext.superadmin.AsNoTracking(),
           n => n.from_user,
           u => u.id,
           (n, u) => new { n, u })
            .OrderByDescending(n => n.n.notif_date)
           .Select(h => new NotificationWithUserDetails
           {
               notification_id = h.n.notification_id,
               to_user = h.n.to_user,
               notif_message = h.n.notif_message,
               notif_date = h.n.notif_date,
               is_read = h.n.is_read,
               firstName = h.u.name,
               profileimage = string.IsNullOrEmpty(h.u.profile_url) ? null : $"{baseUrl}{h.u.profile_url}",
           }).ToListAsync();
            return notifications;

        }
        /// <summary>
        /// Master-database counterpart of UpdatenotificationStatus; because the loaded rows are
        /// tracked by the long-lived master context, the single SaveChangesAsync writes all the
        /// flag changes.
        /// </summary>
        public async Task<bool> UpdatenotificationStatusSuperadmin(int userId)
        {
            // Fetch all notifications where to_user is userId
            var notifications = await _truckContext.Notification_Creations_Master
                .Where(n => n.to_user == userId)
                .ToListAsync();

            // If no notifications exist, return false
            if (notifications == null || notifications.Count == 0)
            {
                return false;
            }

            // Update is_read to true for each notification
            foreach (var notification in notifications)
            {
                notification.is_read = true;
            }

            // Save changes at once for all updates
            await _truckContext.SaveChangesAsync();

            return true;
        }
        /// <summary>
        /// Same shape as the superadmin query but over Notification_Create_Courses. Senders are
        /// still resolved through the superadmin table, so a course notification appears only if
        /// its from_user matches a superadmin id.
        /// </summary>
        public async Task<List<NotificationWithUserDetails>> GetNotificationscourseadmin(int toUserId)
        {
            var notifications = await _truckContext.Notification_Create_Courses.Where(n => n.to_user == toUserId).Join(
            _truckContext.superadmin.AsNoTracking(),
      n => n.from_user,
      u => u.id,
           (n, u) => new { n, u }).OrderByDescending(n => n.n.notif_date)
           .Select(h => new NotificationWithUserDetails
           {
               notification_id = h.n.notification_id,
               to_user = h.n.to_user,
               notif_message = h.n.notif_message,
               notif_date = h.n.notif_date,
               is_read = h.n.is_read,
               firstName = h.u.name,
               profileimage = string.IsNullOrEmpty(h.u.profile_url) ? null : $"{baseUrl}{h.u.profile_url}",
           }).ToListAsync();
            return notifications;
        }
        /// <summary>
        /// Marks every course-admin notification for the user as read; it returns false when there
        /// are none and true otherwise, even if all were already read.
        /// </summary>
        public async Task<bool> UpdatenotificationStatuscourseadmin(int userId)
        {
            // Fetch all notifications where to_user is userId
            var notifications = await _truckContext.Notification_Create_Courses
                .Where(n => n.to_user == userId)
                .ToListAsync();

            // If no notifications exist, return false
            if (notifications == null || notifications.Count == 0)
            {
                return false;
            }

            // Update is_read to true for each notification
            foreach (var notification in notifications)
            {
                notification.is_read = true;
            }

            // Save changes at once for all updates
            await _truckContext.SaveChangesAsync();

            return true;
        }
    }
}
