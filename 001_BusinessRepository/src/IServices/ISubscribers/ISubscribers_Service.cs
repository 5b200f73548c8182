/*
 * Declares the async contract for subscriber operations: creating subscriptions from several kinds
 * of payment request, listing users with their subscriptions, deleting subscribers, and reading
 * course-admin subscription and quiz data. Most create methods also take a domain name, but the
 * company variant takes only its request.
 */
using DataLayer.Models.Master.Plans;
using DataLayer.Models.Master.Subscription_table;
using DataLayer.Models.Request.Subscriber;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BusinessRepository.IServices.ISubscribers
{
    public interface ISubscribers_Service
    {
        Task<Subscription_System> CreateSubscriptionUser(PaymentCompleteRequest subscription_Create, string domainname);
        /// <summary>
        /// Returns one page of users together with totalCount, so callers can work out page counts
        /// without relying on the list length.
        /// </summary>
        Task<(List<LannobexUserWithSubscription>, int totalCount)> GetUsersWithSubscriptionAsync(UserQueryParameters queryParameters);
        Task<List<SubscriptionWithAdminDetails>> GetSubscriptionsByUser(int user_id, string domainName);
        Task<bool> DeleteSubscriber(int id);
        Task<OwnRegistration_Subscription> CreateSubscriptionowner(Subscription_Request subscription_Create, string domainname);
        Task<Marketplace_Subscription> CreateSubscriptionmarket(Subscription_Requestmarket subscription_Create, string domainname);
        Task<CompanyRegistration_Subscription> CreateSubscriptioncompany(Subscription_Requestcompany subscription_Create);
        Task<Fleetdriver_Marketsubscription> CreateSubscriptionmarketfleet(Subscription_Requestmarketfleet subscription_Create, string domainname);
        /// <summary>
        /// Both course-admin queries take the same pair of ids, courseAdminId and userId.
        /// </summary>
        Task<SubscriptionWithBadgeCountDto> GetCourseAdminSubscriptionsAsync(int courseAdminId, int userId);
        Task<IEnumerable<CourseQuizDetailsDto>> GetFormattedCourseDetailsAsync(int courseAdminId, int userId);
    }
}
