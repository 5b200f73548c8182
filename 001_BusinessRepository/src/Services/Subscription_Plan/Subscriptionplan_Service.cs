/*
 * Manages owner-driver subscription price plans in the Subscriptionsubplan_OwnDrivers set, and
 * returns a paged, filtered list of owner-driver users. Read methods filter out soft-deleted plans
 * by requiring Is_deleted == false, and the customer-facing listing also adds discounted prices.
 * Write methods create a plan, change its prices or status, or soft-delete it, and each saves at
 * once through the one injected context. The key-based writes use FindAsync, which has no
 * Is_deleted filter, so they also reach soft-deleted rows.
 */
using BusinessRepository.IServices.ISubscription_Plan;
using DataLayer.Models.Master.subplans;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Price;
using DataLayer.Models.Request.Subscription_PlanReq;
using DataLayer.Models.Request.Tutorial;
using DataLayer.Models.Response.OwnDriver_res;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Subscription_Plan
{
    public class Subscriptionplan_Service : ISubscriptionplan_Service
    {
        private readonly TruckDbContext _truckDbContext;

        private const string baseUrl = "https://development-truckingapp-backend.example";

        public Subscriptionplan_Service(TruckDbContext truckDbContext)
        {
            _truckDbContext = truckDbContext;

        }

        /// <summary>
        /// Loads every active, undeleted plan into memory, then maps each one to
        /// SubscriptionPlan_All. A discounted price is set only when discount_amount is non-null
        /// and both discount_type and discount_for match a handled value. At most one of the four
        /// discounted fields gets a value per plan; the others are left unset.
        /// </summary>
        public async Task<IEnumerable<SubscriptionPlan_All>> GetSubscriptionPricePlan()
        {

            // Retrieve active price plans that are not deleted
            var pricePlans = await _truckDbContext.Subscriptionsubplan_OwnDrivers
                .Where(p => p.Is_deleted == false && p.status==DataLayer.Models.Enums.Status.Active)
                .ToListAsync();

            var transformedPlans = new List<SubscriptionPlan_All>();

            foreach (var plan in pricePlans)
            {
                var transformedPlan = new SubscriptionPlan_All
                {
                    sub_id = plan.sub_id,
                    subplan_name = plan.subplan_name,
                    subplan_description = plan.subplan_description,
                    subplan_availablefeature = plan.subplan_availablefeature,
                    subplan_notavailablefeature = plan.subplan_notavailablefeature,
                    amount_month = plan.amount_month,
                    amount_year = plan.amount_year,
                    currency = plan.currency,
                    is_recurring = plan.is_recurring,
                    status = plan.status,
                    discount_type = plan.discount_type,
                    discount_amount = plan.discount_amount,
                    discount_for = plan.discount_for,
                    Is_Marketplace=plan.Is_Marketplace

                };

                // Apply discount transformation if applicable
                if (plan.discount_amount is not null)
                {
                    // Flat discount: the amount is subtracted from the chosen period's price. For
                    // example, amount_month 500 with discount 50 gives flat_amount_month 450. The
                    // int cast drops any fraction, so 499.9 - 50 becomes 449.
                    if (plan.discount_type == DataLayer.Models.Enums.discount_type.Flat_Amount)
                    {
                        
                        if (plan.discount_for==DataLayer.Models.Enums.discount_for.Monthly)
                        {
                            transformedPlan.flat_amount_month =(int) (plan.amount_month- plan.discount_amount);
                        }
                        else if (plan.discount_for == DataLayer.Models.Enums.discount_for.Yearly)
                        {
                            transformedPlan.flat_amount_year = (int)(plan.amount_year - plan.discount_amount);
                        }
 
                    }
                    else if (plan.discount_type == DataLayer.Models.Enums.discount_type.Percentage)
                    {
                   
                        if (plan.discount_for == DataLayer.Models.Enums.discount_for.Monthly)
                        {
                            // Percentage discount: the period price minus discount_amount percent
                            // of it, truncated to int by the cast. Flat results go into the flat_*
                            // fields and percentage results into the discounted_* fields, so
                            // readers must check both pairs.
                            transformedPlan.discounted_amountmonth=(int)(plan.amount_month - (plan.amount_month * (plan.discount_amount / 100)));
           
                        }
                        else if (plan.discount_for == DataLayer.Models.Enums.discount_for.Yearly)
                        {
                            transformedPlan.discounted_amountyear =(int)(plan.amount_year - (plan.amount_year * (plan.discount_amount / 100)));
                        }
                    }
                }

                transformedPlans.Add(transformedPlan);
            }

            return transformedPlans;
        }








        /// <summary>
        /// Builds one query over owner-driver users who are not deleted and pages it. Nothing runs
        /// until CountAsync and ToListAsync, so the sorting, search and filters below all become
        /// part of the same database query.
        /// </summary>
        public async Task<(List<DriverVehicle_All>, int)> GetAllDriverVehicleAsync(CompanyRequest queryParameters)
        {
            var query = _truckDbContext.Driver
                .Where(v => v.Is_delete == false && v.user_role == (Int64)DataLayer.Models.Enums.Role.OwnerDriver)
                 .Select(u => new DriverVehicle_All
                 {
                     Id = u.User_id,
                     Name = u.name!,
                     userrole = u.user_role,
                     Is_Phone_verify = u.Phone_Verify,
                     Is_Email_verify = u.Email_verify,
                     created_at = u.created_at,
                     Noof_services_used = u.NumberofServicesUsed,
                     kyc_Status = _truckDbContext.Kycs.Where(k => k.user_id == u.User_id).OrderByDescending(k => k.KYC_id).Select(k => k.status).FirstOrDefault(),
                     subscription_status = u.sub_status,
                     start_plan_at = (u.start_plan_at.HasValue && u.start_plan_at != DateTime.MinValue)
                         ? u.start_plan_at.Value.ToString("ddd, dd MMM yyyy HH:mm:ss") + " GMT"
                         : null,
                     end_plan_at = (u.end_plan_at.HasValue && u.end_plan_at != DateTime.MinValue)
                         ? u.end_plan_at.Value.ToString("ddd, dd MMM yyyy HH:mm:ss") + " GMT"
                         : null
                 });

            // Sorting
            if (!string.IsNullOrWhiteSpace(queryParameters.SortColumn))
            {
                // Only "name", "created_at" and "kyc_status" are recognised, in any letter case.
                // Descending order applies only when SortDirection is exactly "desc"; any other
                // value sorts ascending. An unknown column falls back to newest Id first, as when
                // no column is given.
                query = queryParameters.SortColumn.ToLower() switch
                {
                    "name" => queryParameters.SortDirection == "desc" ? query.OrderByDescending(e => e.Name) : query.OrderBy(e => e.Name),
                    "created_at" => queryParameters.SortDirection == "desc" ? query.OrderByDescending(e => e.created_at) : query.OrderBy(e => e.created_at),
                    "kyc_status" => queryParameters.SortDirection == "desc" ? query.OrderByDescending(e => e.kyc_Status) : query.OrderBy(e => e.kyc_Status),
                    _ => query.OrderByDescending(e => e.Id)
                };
            }
            else
            {
                query = query.OrderByDescending(e => e.Id);
            }


            if (!string.IsNullOrWhiteSpace(queryParameters.SearchValue))
            {
                // Both the stored name and the search text are lowercased, so the substring match
                // ignores case. For example, "ali" matches "Khalid".
                var searchValue = queryParameters.SearchValue.ToLower();
                query = query.Where(u => u.Name.ToLower().Contains(searchValue));
            }

            // These flags are combined with AND, not OR. Setting Unverified and Verified together
            // returns no rows, because a KYC status cannot be both Pending and Approved.
            if (queryParameters.Unverified)
            {
                query = query.Where(u => u.kyc_Status == DataLayer.Models.Enums.Kyc_Status.Pending);
            }
            if (queryParameters.Verified)
            {
                query = query.Where(u => u.kyc_Status == DataLayer.Models.Enums.Kyc_Status.Approved);
            }
            // Disable keeps approved users whose subscription_status is true. Premium keeps
            // approved users whose subscription_status is false. Setting both returns nothing.
            if (queryParameters.Disable)
            {
                query = query.Where(v => v.subscription_status == true && v.kyc_Status == DataLayer.Models.Enums.Kyc_Status.Approved);
            }
            if (queryParameters.Premium)
            {
                query = query.Where(v => v.subscription_status == false && v.kyc_Status == DataLayer.Models.Enums.Kyc_Status.Approved);
            }

            // The count is taken after all filters but before Skip and Take, so it covers every
            // matching row rather than one page.
            int totalCount = await query.CountAsync();

            // Paging counts pages from 1. For example, PageNumber 3 with PageSize 10 skips 20 rows
            // and takes the next 10.
            var drivers = await query
                .Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize)
                .Take(queryParameters.PageSize)
                .ToListAsync();

            return (drivers, totalCount);
        }






        public async Task<Subscriptionsubplan_OwnDriver> CreateSubPricePlan(Subscription_Create pricing_Plans)
        {
            // The feature lists are stored as one comma-and-space separated string. Reading them
            // back as a list means splitting on ", ", so a feature name that contains that
            // sequence would split wrongly.
            string featuresString = String.Join(", ", pricing_Plans.plan_availablefeature);
            string not_featuresString = String.Join(", ", pricing_Plans.plan_notavailablefeature);
            var SubPricePlanEntity = new Subscriptionsubplan_OwnDriver
            {
                subplan_name = pricing_Plans.plan_name,
                subplan_description = pricing_Plans.plan_description,
                subplan_availablefeature = featuresString,
                subplan_notavailablefeature = not_featuresString,
                amount_month = pricing_Plans.amount_month,
                amount_year = pricing_Plans.amount_year,
                currency = pricing_Plans.currency,
                status = pricing_Plans.status,
                discount_amount = pricing_Plans.discount_amount,
                discount_type = pricing_Plans.discount_type,
                discount_for=pricing_Plans.discount_for,
                created_by = pricing_Plans.created_by,
                created_at = DateTime.UtcNow,
                Is_deleted = false,
            };
            _truckDbContext.Subscriptionsubplan_OwnDrivers.Add(SubPricePlanEntity);
            await _truckDbContext.SaveChangesAsync();
            // Returns the same entity instance that was added and saved.
            return SubPricePlanEntity;
        }
        /// <summary>
        /// Returns null when no plan has that id or the plan is soft-deleted. The null! only
        /// silences the nullable warning, so callers must still check for null.
        /// </summary>
        public async Task<Subscriptionsubplan_OwnDriver> GetByPlanId(Price_GetId price_GetId)
        {
            var plan = await _truckDbContext.Subscriptionsubplan_OwnDrivers.Where(p => p.Is_deleted == false && p.sub_id == price_GetId.Plan_Id).FirstOrDefaultAsync();
            if (plan == null)
            {
                return null!;
            }
            return plan;
        }
        /// <summary>
        /// Changes only the monthly and yearly amounts and the audit fields. The name, discount and
        /// features stay as they were. Throws ArgumentException when no row has the key.
        /// </summary>
        public async Task<Subscriptionsubplan_OwnDriver> UpdateSubPricePlanAsync(Subscription_Update update_Priceplan)
        {


            var existingPlan = await _truckDbContext.Subscriptionsubplan_OwnDrivers.FindAsync(update_Priceplan.Id);
            if (existingPlan == null)
            {
                throw new ArgumentException("Price plan not found");
            }

            existingPlan.amount_month = update_Priceplan.amount_month;
            existingPlan.amount_year = update_Priceplan.amount_year;
            existingPlan.updated_by = update_Priceplan.updated_by;
            existingPlan.updated_at = DateTime.UtcNow;



            await _truckDbContext.SaveChangesAsync();
            return existingPlan;
        }
        /// <summary>
        /// Same lookup as GetByPlanId, but takes the raw id and returns null for a missing or
        /// deleted plan.
        /// </summary>
        public async Task<Subscriptionsubplan_OwnDriver> GetByPlanIdNormal(int id)
        {
            return await _truckDbContext.Subscriptionsubplan_OwnDrivers.Where(p => p.Is_deleted == false && p.sub_id == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Returns false when the plan is missing or isActive is not a defined Status value. In
        /// both cases nothing is saved.
        /// </summary>
        public async Task<bool> UpdatePlanStatus(Update_Status update_Status)
        {
            var pricingPlan = await _truckDbContext.Subscriptionsubplan_OwnDrivers.FindAsync(update_Status.Id);
            if (pricingPlan == null)
            {
                return false;
            }
            if (Enum.IsDefined(typeof(DataLayer.Models.Enums.Status), update_Status.isActive))
            {
                pricingPlan.status = (DataLayer.Models.Enums.Status)update_Status.isActive;

                await _truckDbContext.SaveChangesAsync();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Soft delete: the row is kept with Is_deleted set, so the filtered reads in this class
        /// stop returning it. Returns false when no row has the id.
        /// </summary>
        public async Task<bool> DeletePricingPlanAsync(int id)
        {
            var pricingPlan = await _truckDbContext.Subscriptionsubplan_OwnDrivers.FindAsync(id);
            if (pricingPlan == null)
            {
                return false;
            }
            pricingPlan.Is_deleted = true;
            // The entity is already tracked from FindAsync. Update marks all of its properties as
            // modified, so the save writes the whole row, not just Is_deleted.
            _truckDbContext.Subscriptionsubplan_OwnDrivers.Update(pricingPlan);
            await _truckDbContext.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Unlike GetSubscriptionPricePlan, this returns plans of any status, including inactive
        /// ones, and computes no discounts.
        /// </summary>
        public async Task<IEnumerable<Subscriptionsubplan_OwnDriver>> GetPricePlanall()
        {
            // Retrieve price plans that are not deleted
            var pricePlans = await _truckDbContext.Subscriptionsubplan_OwnDrivers
                .Where(p => p.Is_deleted == false)
                .ToListAsync();

            return pricePlans;
        }




    }
}
