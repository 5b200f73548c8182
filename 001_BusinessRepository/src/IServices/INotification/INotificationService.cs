/*
 * Declares notification operations, registered as a typed HttpClient service: a push send by
 * device token and platform, per-company mobile notification records and read-status updates keyed
 * by domain name, a NotifyUser by user id string, and super admin and course admin variants of the
 * list and status calls that take no domain name.
 */
using DataLayer.Models.Notifications;
using DataLayer.Models.Request.Notification;
using Notification_Creation = DataLayer.Models.Child.Mob_Notification.Notification_Creation;

namespace BusinessRepository.IServices.INotification
{
    public interface INotificationService
    {
        Task SendNotificationAsync(string token, string title, string body, string platform);
        Task<Notification_Creation> CreateMobile_notification(Create_Mobnotification create_Mobnotification, string domainname);
        Task<List<NotificationWithUserDetails>> GetNotificationsByToUserAsync(int toUserId, string domainname);
        Task NotifyUser(string userId, string message);
        Task<bool> UpdatenotificationStatus(int userId, string domainname);
        Task<List<NotificationWithUserDetails>> GetNotificationssuperadmin(int toUserId);
        Task<bool> UpdatenotificationStatusSuperadmin(int userId);
        Task<List<NotificationWithUserDetails>> GetNotificationscourseadmin(int toUserId);
        Task<bool> UpdatenotificationStatuscourseadmin(int userId);
    }
}
