/*
 * Declares the async contract for subscription pricing plans: listing, creating, reading,
 * updating, changing status and deleting plans, plus a paged listing of driver vehicles. Unlike
 * the trip and truck contracts, none of these methods takes a domain name.
 */
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Master.subplans;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Price;
using DataLayer.Models.Request.Subscription_PlanReq;
using DataLayer.Models.Request.Tutorial;
using DataLayer.Models.Response.OwnDriver_res;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BusinessRepository.IServices.ISubscription_Plan
{
    public interface ISubscriptionplan_Service
    {
        Task<IEnumerable<SubscriptionPlan_All>> GetSubscriptionPricePlan();
        /// <summary>
        /// The tuple pairs one page of vehicles with TotalRecords, so paging controls can be built
        /// from the total rather than the page size.
        /// </summary>
        Task<(List<DriverVehicle_All> GetCaraiVeh, int TotalRecords)> GetAllDriverVehicleAsync(CompanyRequest queryParameters);
        Task<Subscriptionsubplan_OwnDriver> CreateSubPricePlan(Subscription_Create pricing_Plans);
        /// <summary>
        /// GetByPlanId takes a request object, while GetByPlanIdNormal takes a plain int id, and
        /// both return the same plan type.
        /// </summary>
        Task<Subscriptionsubplan_OwnDriver> GetByPlanId(Price_GetId price_GetId);
        Task<Subscriptionsubplan_OwnDriver> UpdateSubPricePlanAsync(Subscription_Update update_Priceplan);
        Task<Subscriptionsubplan_OwnDriver> GetByPlanIdNormal(int id);
        Task<bool> UpdatePlanStatus(Update_Status update_Status);
        Task<bool> DeletePricingPlanAsync(int id);
        Task<IEnumerable<Subscriptionsubplan_OwnDriver>> GetPricePlanall();

    }
}
