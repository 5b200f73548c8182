/*
 * Sends one Firebase Cloud Messaging message for each device with a token. Every message carries a
 * data payload, and a visible notification is added only when asked for.
 */
using DataLayer.Models.Request.Fcm;
using FirebaseAdmin;
using FirebaseAdmin.Messaging;

namespace BusinessRepository.Services.Notification
{
    // Push messages to the devices a repair call hands over, through the Firebase app the start creates.
    public class NotificationController
    {
        public async Task Sendmsgfcm(List<FcmDevice_Create> devices, bool notification, bool data, bool silent, uint userId, int? tripId, string title, string text, string domainname, string devicetype, string usertype)
        {
            // With no default Firebase app, nothing is sent and no error is raised.
            if (FirebaseApp.DefaultInstance == null)
                return;
            foreach (var device in devices.Where(d => !string.IsNullOrEmpty(d.token)))
            {
                // The title and body are attached only when notification is true. A null tripId is
                // sent as an empty string.
                var message = new Message
                {
                    Token = device.token,
                    Notification = notification ? new FirebaseAdmin.Messaging.Notification { Title = title, Body = text } : null,
                    Data = new Dictionary<string, string>
                    {
                        ["userId"] = userId.ToString(),
                        ["tripId"] = tripId?.ToString() ?? "",
                        ["company"] = domainname,
                        ["usertype"] = usertype
                    }
                };
                try
                {
                    await FirebaseMessaging.DefaultInstance.SendAsync(message);
                }
                catch (FirebaseMessagingException ex)
                {
                    // A failed send to one device is written to the console, and the loop goes on
                    // to the remaining devices.
                    Console.WriteLine($"Error sending FCM notification: {ex.Message}");
                }
            }
        }
    }
}
