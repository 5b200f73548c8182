/*
 * Stores the database contexts, repair service, configuration and notification service that the
 * Invoice_Service partial methods share, and turns an FCM v1 style payload into one call on the
 * notification service.
 */
using BusinessRepository.IServices.IData;
using BusinessRepository.IServices.IInvoice;
using BusinessRepository.IServices.INotification;
using BusinessRepository.IServices.IRepair;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;

namespace BusinessRepository.Services.Invoice
{
    public partial class Invoice_Service : IInvoice_Service
    {
        /// <summary>
        /// Shared main context; the other partial methods read company rows from it to find each
        /// tenant's connection string.
        /// </summary>
        private readonly TruckDbContext _truckContext;
        private readonly IChildDbContextFactory _childDbContextFactory;
        private readonly IRepairComponent_Service _repairComponent_Service;
        private readonly IConfiguration _config;
        private readonly INotificationService _notificationService;

        public Invoice_Service(TruckDbContext truckContext, IChildDbContextFactory childDbContextFactory, IRepairComponent_Service repairComponent_Service, IConfiguration config, INotificationService notificationService)
        {
            _truckContext = truckContext;
            _childDbContextFactory = childDbContextFactory;
            _repairComponent_Service = repairComponent_Service;
            _config = config;
            _notificationService = notificationService;
        }

        // Sends an FCM v1 message ({ message: { token, android | apns } }) through the notification service, which pushes
        // for the Firebase project of the start (the one projectId names).
        private async Task<bool> SendFCMv1(string projectId, object payload)
        {
            // Only the "message" object is read, so the payload must serialize to JSON with that
            // property or the lookups below fail.
            var message = JObject.FromObject(payload)["message"];
            var android = message["android"] != null;
            // An android key selects android.notification for the title and body; without it the
            // apns.payload.aps.alert path must exist.
            var alert = android ? message["android"]["notification"] : message["apns"]["payload"]["aps"]["alert"];
            await _notificationService.SendNotificationAsync((string)message["token"], (string)alert["title"], (string)alert["body"], android ? "android" : "ios");
            return true;
        }
    }
}
