/*
 * Declares the pricing plan contract that PricePlan implements, registered as scoped; no method
 * takes a domain name. Create and update return the stored pricing_plans entity, while the reads
 * return Priceplan_All except GetByPlanIdNormal.
 */
using DataLayer.Models.Master.Plans;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Price;

namespace BusinessRepository.IServices.IPricingPlan_Service
{
    public interface IPricePlan
    {
        Task<pricing_plans> CreatePricePlan(Create_Priceplan pricing_Plans);
        Task<IEnumerable<Priceplan_All>> GetPricePlan();
        Task<Priceplan_All> GetByPlanId(Price_GetId price_GetId);
        Task<pricing_plans> UpdatePricePlanAsync(Update_Priceplan update_Priceplan);
        Task<bool> UpdatePlanStatus(Update_Status update_Status);
        Task<bool> DeletePricingPlanAsync(int id);
        Task<pricing_plans> GetByPlanIdNormal(int id);
        Task<int> GetActivePlanCountAsync();
        Task<IEnumerable<Priceplan_All>> GetActivePricePlansAsync();
        Task SetBestPricePlanAsync(Price_GetId price_GetId);
    }
}
