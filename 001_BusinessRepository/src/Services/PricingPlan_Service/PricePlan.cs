/*
 * Stores subscription pricing plans through the injected database context and turns them into
 * display models with discounted prices. Creating and updating join the feature lists into one
 * comma-separated string before saving. Deletion only sets Is_deleted, so every read filters on
 * that flag, except the primary-key lookups used by update, status change and delete. Discounted
 * prices are worked out again on each read and never saved.
 */
using BusinessRepository.IServices.IPricingPlan_Service;
using DataLayer;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Plans;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Price;
using DataLayer.Models.Request.Tutorial;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BusinessRepository.Services.PricingPlan_Service
{
    public class PricePlan : IPricePlan
    {
        /// <summary>
        /// One context serves every method, so entities loaded in one call stay tracked by it until
        /// it is disposed.
        /// </summary>
        private readonly TruckDbContext _truckDbContext;

        public PricePlan(TruckDbContext truckDbContext)
        {
            _truckDbContext = truckDbContext;
        }

        public async Task<pricing_plans> CreatePricePlan(Create_Priceplan pricing_Plans)
        {
            // Turns the feature list into one string, so ["GPS", "Reports"] is stored as "GPS,
            // Reports". An empty list gives an empty string, and a null list makes string.Join
            // throw before anything is saved.
            var featuresString = string.Join(", ", pricing_Plans.plan_availablefeature);
            var not_featuresString = string.Join(", ", pricing_Plans.plan_notavailablefeature);

            // Construct PricePlanEntity from transformed pricing_Plans
            var PricePlanEntity = new pricing_plans
            {
                plan_id = pricing_Plans.plan_id,
                plan_name = pricing_Plans.plan_name,
                plan_description = pricing_Plans.plan_description,
                plan_availablefeature = featuresString,
                plan_notavailablefeature = not_featuresString,
                amount_month = pricing_Plans.amount_month,
                amount_year = pricing_Plans.amount_year,
                currency = pricing_Plans.currency,
                is_recurring = pricing_Plans.is_recurring,
                status = pricing_Plans.status,
                discount_amount = pricing_Plans.discount_amount,
                discount_type = pricing_Plans.discount_type,
                discount_for = pricing_Plans.discount_for,
                drivers = pricing_Plans.drivers,
                fleet_manager = pricing_Plans.fleet_manager,
                service_manager = pricing_Plans.service_manager,
                vehicle = pricing_Plans.vehicle,
                created_by = pricing_Plans.created_by,
                created_at = DateTime.UtcNow,
                Is_deleted = false
            };
            // Is_deleted is set to false on purpose, so the new plan shows up in every read that
            // filters out deleted rows. best_priceplan is not set here.
            _truckDbContext.pricing_plans.Add(PricePlanEntity);
            await _truckDbContext.SaveChangesAsync();

            // Returns a new object copied from the saved entity, not the tracked entity itself.
            // Is_deleted, best_priceplan and the updated fields are not copied, so the caller does
            // not see their saved values.
            var createdPlan = new pricing_plans
            {
                plan_id = PricePlanEntity.plan_id,
                plan_name = PricePlanEntity.plan_name,
                plan_description = PricePlanEntity.plan_description,
                plan_availablefeature = PricePlanEntity.plan_availablefeature,
                plan_notavailablefeature = PricePlanEntity.plan_notavailablefeature,
                amount_month = PricePlanEntity.amount_month,
                amount_year = PricePlanEntity.amount_year,
                currency = PricePlanEntity.currency,
                is_recurring = PricePlanEntity.is_recurring,
                status = PricePlanEntity.status,
                discount_amount = PricePlanEntity.discount_amount,
                discount_type = PricePlanEntity.discount_type,
                discount_for = PricePlanEntity.discount_for,
                drivers = PricePlanEntity.drivers,
                fleet_manager = PricePlanEntity.fleet_manager,
                service_manager = PricePlanEntity.service_manager,
                vehicle = PricePlanEntity.vehicle,
                created_by = PricePlanEntity.created_by,
                created_at = PricePlanEntity.created_at
            };
            return createdPlan;
        }

        /// <summary>
        /// Lists every plan that is not soft-deleted, whatever its status, and adds the discounted
        /// price for the one period that discount_for names.
        /// </summary>
        public async Task<IEnumerable<Priceplan_All>> GetPricePlan()
        {
            // Loads the rows into memory first, because the discount math below runs in C# and not
            // in the query.
            var pricePlans = await _truckDbContext.pricing_plans
                .Where(p => p.Is_deleted == false)
                .ToListAsync();

            var transformedPlans = new List<Priceplan_All>();

            foreach (var plan in pricePlans)
            {
                var transformedPlan = new Priceplan_All
                {
                    plan_id = plan.plan_id,
                    plan_name = plan.plan_name,
                    plan_description = plan.plan_description,
                    plan_availablefeature = plan.plan_availablefeature,
                    plan_notavailablefeature = plan.plan_notavailablefeature,
                    amount_month = plan.amount_month,
                    amount_year = plan.amount_year,
                    currency = plan.currency,
                    is_recurring = plan.is_recurring,
                    status = plan.status,
                    discount_type = plan.discount_type,
                    discount_amount = plan.discount_amount,
                    discount_for = plan.discount_for,
                    best_priceplan = plan.best_priceplan,
                    drivers = plan.drivers,
                    fleet_manager = plan.fleet_manager,
                    service_manager = plan.service_manager,
                    vehicle = plan.vehicle,
                };

                // A plan with no discount_amount keeps all four discounted fields unset. A
                // discount_type and discount_for pair that matches none of the branches below also
                // sets nothing.
                if (plan.discount_amount != null)
                {
                    if (plan.discount_type == discount_type.flat_amount &&
                        plan.discount_for == DataLayer.Models.Enums.discount_for.monthly_basis)
                    {
                        // Flat discount taken off the monthly price, with the cast cutting off any
                        // fraction: 499.99 − 50 gives 449. The yearly field stays unset.
                        transformedPlan.flat_amount_month = (int)(plan.amount_month - plan.discount_amount.Value);
                    }
                    else if (plan.discount_type == discount_type.flat_amount &&
                             plan.discount_for == DataLayer.Models.Enums.discount_for.year_basis)
                    {
                        transformedPlan.flat_amount_year = (int)(plan.amount_year - plan.discount_amount.Value);
                    }
                    else if (plan.discount_type == discount_type.percentage &&
                             plan.discount_for == DataLayer.Models.Enums.discount_for.monthly_basis)
                    {
                        // Percentage branch subtracts amount × discount_amount / 100 from the
                        // price, so the result is the price the customer pays. Whether a fraction
                        // survives the division depends on discount_amount's type.
                        transformedPlan.discounted_amountmonth =
                            (int)(plan.amount_month - (plan.amount_month * (plan.discount_amount.Value / 100)));
                    }
                    else if (plan.discount_type == discount_type.percentage &&
                             plan.discount_for == DataLayer.Models.Enums.discount_for.year_basis)
                    {
                        transformedPlan.discounted_amountyear =
                            (int)(plan.amount_year - (plan.amount_year * (plan.discount_amount.Value / 100)));
                    }
                }

                transformedPlans.Add(transformedPlan);
            }

            return transformedPlans;
        }

        /// <summary>
        /// Looks up one plan that is not soft-deleted by id. It returns null when the plan is
        /// missing or deleted.
        /// </summary>
        public async Task<Priceplan_All> GetByPlanId(Price_GetId price_GetId)
        {
            var plan = await _truckDbContext.pricing_plans
                .FirstOrDefaultAsync(p => p.Is_deleted == false && p.plan_id == price_GetId.Plan_Id);
                

            if (plan == null)
            {
                return null;
            }

            var transformedPlan = new Priceplan_All
            {
                plan_id = plan.plan_id,
                plan_name = plan.plan_name,
                plan_description = plan.plan_description,
                plan_availablefeature = plan.plan_availablefeature,
                plan_notavailablefeature = plan.plan_notavailablefeature,
                amount_month = plan.amount_month,
                amount_year = plan.amount_year,
                currency = plan.currency,
                is_recurring = plan.is_recurring,
                status = plan.status,
                discount_type = plan.discount_type,
                discount_amount = plan.discount_amount,
                discount_for = plan.discount_for,
                best_priceplan = plan.best_priceplan,
                drivers = plan.drivers,
                fleet_manager = plan.fleet_manager,
                service_manager = plan.service_manager,
                vehicle = plan.vehicle,
            };

            // As in GetPricePlan, only the period that discount_for names is discounted.
            if (plan.discount_amount != null)
            {
                if (plan.discount_type == discount_type.flat_amount)
                {
                    if (plan.discount_for == DataLayer.Models.Enums.discount_for.monthly_basis)
                        transformedPlan.flat_amount_month = (int)(plan.amount_month - plan.discount_amount.Value);
                    if (plan.discount_for == DataLayer.Models.Enums.discount_for.year_basis)
                        transformedPlan.flat_amount_year = (int)(plan.amount_year - plan.discount_amount.Value);
                }
                else if (plan.discount_type == discount_type.percentage)
                {
                    if (plan.discount_for == DataLayer.Models.Enums.discount_for.monthly_basis)
                        transformedPlan.discounted_amountmonth =
                            (int)(plan.amount_month - (plan.amount_month * (plan.discount_amount.Value / 100)));
                    if (plan.discount_for == DataLayer.Models.Enums.discount_for.year_basis)
                        transformedPlan.discounted_amountyear =
                            (int)(plan.amount_year - (plan.amount_year * (plan.discount_amount.Value / 100)));
                }
            }
            return transformedPlan;
        }

        /// <summary>
        /// Overwrites every editable field of the plan with the key update_Priceplan.Id. It throws
        /// ArgumentException instead of returning null when no row has that key.
        /// </summary>
        public async Task<pricing_plans> UpdatePricePlanAsync(Update_Priceplan update_Priceplan)
        {
            // FindAsync searches by primary key only, so a soft-deleted plan can still be updated
            // here. It also returns an already tracked entity without a database round trip.
            var existingPlan = await _truckDbContext.pricing_plans.FindAsync(update_Priceplan.Id);
            if (existingPlan == null)
            {
                throw new ArgumentException("Price plan not found");
            }

            // Updates replace the stored feature strings completely, so the request must carry the
            // full lists and not just the changes.
            var featuresString = string.Join(", ", update_Priceplan.plan_availablefeature);
            var not_featuresString = string.Join(", ", update_Priceplan.plan_notavailablefeature);

            existingPlan.plan_name = update_Priceplan.plan_name;
            existingPlan.plan_description = update_Priceplan.plan_description;
            existingPlan.plan_availablefeature = featuresString;
            existingPlan.plan_notavailablefeature = not_featuresString;
            existingPlan.amount_month = update_Priceplan.amount_month;
            existingPlan.amount_year = update_Priceplan.amount_year;
            existingPlan.currency = update_Priceplan.currency;
            existingPlan.is_recurring = update_Priceplan.is_recurring;
            existingPlan.discount_for = update_Priceplan.discount_for;
            existingPlan.discount_type = update_Priceplan.discount_type;
            existingPlan.discount_amount = update_Priceplan.discount_amount;
            existingPlan.status = update_Priceplan.status;
            existingPlan.drivers = update_Priceplan.drivers;
            existingPlan.fleet_manager = update_Priceplan.fleet_manager;
            existingPlan.service_manager = update_Priceplan.service_manager;
            existingPlan.vehicle = update_Priceplan.vehicle;
            // created_by, created_at, Is_deleted and best_priceplan are left as they are. An
            // update never clears the best-offer mark.
            existingPlan.updated_by = update_Priceplan.updated_by;
            existingPlan.updated_at = DateTime.UtcNow;

            await _truckDbContext.SaveChangesAsync();
            return existingPlan;
        }

        /// <summary>
        /// Sets the plan status from a raw value. It returns false when the plan is missing or the
        /// value is not a member of Status, and nothing is saved in either case.
        /// </summary>
        public async Task<bool> UpdatePlanStatus(Update_Status update_Status)
        {
            var pricingPlan = await _truckDbContext.pricing_plans.FindAsync(update_Status.Id);

            if (pricingPlan == null)
            {
                return false;
            }

            // Enum.IsDefined stops the cast below from storing a number that no Status member has.
            if (Enum.IsDefined(typeof(Status), update_Status.isActive))
            {
                pricingPlan.status = (Status)update_Status.isActive;

                await _truckDbContext.SaveChangesAsync();

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Soft delete: the row stays in the table with Is_deleted set to true. Calling it again on
        /// a plan that is already deleted still returns true.
        /// </summary>
        public async Task<bool> DeletePricingPlanAsync(int id)
        {
            var pricingPlan = await _truckDbContext.pricing_plans.FindAsync(id);

            if (pricingPlan == null)
            {
                return false;
            }

            pricingPlan.Is_deleted = true;

            // The entity is already tracked after FindAsync, so Update marks every column as
            // modified, not just Is_deleted.
            _truckDbContext.pricing_plans.Update(pricingPlan);
            await _truckDbContext.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Returns the tracked entity itself with no transformation, or null when the plan is
        /// missing or soft-deleted. Changes made to it are saved by the next SaveChangesAsync on
        /// the same context.
        /// </summary>
        public async Task<pricing_plans> GetByPlanIdNormal(int id)
        {
            var plan = await _truckDbContext.pricing_plans
                .FirstOrDefaultAsync(p => p.Is_deleted == false && p.plan_id == id);


            if (plan == null)
            {
                return null;
            } 

            return plan;
        }


        /// <summary>
        /// Uses the same filter as GetActivePricePlansAsync, status value 1 and not deleted, so the
        /// count matches the length of that list. The count runs in the database.
        /// </summary>
        public async Task<int> GetActivePlanCountAsync()
        {
            return await _truckDbContext.pricing_plans
                .CountAsync(plan => plan.status == Status.Active && plan.Is_deleted == false);
        }

        public async Task<IEnumerable<Priceplan_All>> GetActivePricePlansAsync()
        {
            // The projection runs inside the query and copies only pricing fields. drivers,
            // fleet_manager, service_manager and vehicle are left unset in the result.
            var plans = await _truckDbContext.pricing_plans
                .Where(p => p.status == Status.Active && p.Is_deleted == false)
                .Select(p => new Priceplan_All
                {
                    plan_id = p.plan_id,
                    plan_name = p.plan_name,
                    plan_description = p.plan_description,
                    plan_availablefeature = p.plan_availablefeature,
                    plan_notavailablefeature = p.plan_notavailablefeature,
                    amount_month = p.amount_month,
                    amount_year = p.amount_year,
                    currency = p.currency,
                    is_recurring = p.is_recurring,
                    status = p.status,
                    discount_type = p.discount_type,
                    discount_amount = p.discount_amount,
                    discount_for = p.discount_for,
                    best_priceplan = p.best_priceplan
                })
                .ToListAsync();

            // Discounts are applied after loading, because the projected objects are plain models
            // and not tracked entities.
            foreach (var plan in plans)
            {
                if (plan.discount_amount != null)
                {
                    if (plan.discount_type == discount_type.flat_amount &&
                        plan.discount_for == DataLayer.Models.Enums.discount_for.monthly_basis)
                    {
                        plan.flat_amount_month = (int)(plan.amount_month - plan.discount_amount.Value);
                    }
                    else if (plan.discount_type == discount_type.flat_amount &&
                             plan.discount_for == DataLayer.Models.Enums.discount_for.year_basis)
                    {
                        plan.flat_amount_year = (int)(plan.amount_year - plan.discount_amount.Value);
                    }
                    else if (plan.discount_type == discount_type.percentage &&
                             plan.discount_for == DataLayer.Models.Enums.discount_for.monthly_basis)
                    {
                        // As in GetPricePlan, the result is the price the customer pays.
                        plan.discounted_amountmonth =
                            (int)(plan.amount_month - (plan.amount_month * (plan.discount_amount.Value / 100)));
                    }
                    else if (plan.discount_type == discount_type.percentage &&
                             plan.discount_for == DataLayer.Models.Enums.discount_for.year_basis)
                    {
                        plan.discounted_amountyear =
                            (int)(plan.amount_year - (plan.amount_year * (plan.discount_amount.Value / 100)));
                    }
                }
            }

            return plans;

        }

        /// <summary>
        /// Makes one plan the best offer. It clears the flag on every plan that is not deleted,
        /// then sets it on the requested plan, and saves both changes in a single SaveChangesAsync
        /// call.
        /// </summary>
        public async Task SetBestPricePlanAsync(Price_GetId price_GetId)
        {
            // Plans that are soft-deleted are skipped here, so a deleted plan that still carries
            // the flag keeps it.
            var currentBestPricePlans = await _truckDbContext.pricing_plans
                .Where(p => p.best_priceplan == true && p.Is_deleted == false)
                .ToListAsync();

            foreach (var plan in currentBestPricePlans)
            {
                plan.best_priceplan = false;
            }

            // This lookup does not check Is_deleted, so a soft-deleted plan can be marked.
            // SingleOrDefaultAsync throws if more than one row has the same plan_id.
            var newBestPricePlan = await _truckDbContext.pricing_plans
                .SingleOrDefaultAsync(p => p.plan_id == price_GetId.Plan_Id);

            // When no plan matches, the flags are still cleared, and the save leaves no plan
            // marked as best.
            if (newBestPricePlan != null)
            {
                newBestPricePlan.best_priceplan = true;
            }

            await _truckDbContext.SaveChangesAsync();
        }
    }
}
