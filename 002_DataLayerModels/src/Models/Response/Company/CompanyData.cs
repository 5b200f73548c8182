/*
 * Groups the shapes for company summaries: a company with user and truck counts and plan names,
 * plus separate holders for user counts and a vehicle count.
 */
using DataLayer.Models.Master.Company;

namespace DataLayer.Models.Response.Company
{
    public class CompanyData
    {
        public company Company { get; set; }
        public int FleetManagerCount { get; set; }
        public int ServiceManagerCount { get; set; }
        public int DriverCount { get; set; }
        public int NoOfTruckCount { get; set; }
        /// <summary>
        /// PricingPlans is not initialised, so it is null until a list is assigned.
        /// </summary>
        public List<PricingPlanData> PricingPlans { get; set; }
    }

    public class PricingPlanData
    {
        public string PlanName { get; set; }
    }

    /// <summary>
    /// Holds the three user counts on their own, without the company or truck count.
    /// </summary>
    public class UserCounts
    {
        public int FleetManagerCount { get; set; }
        public int ServiceManagerCount { get; set; }
        public int DriverCount { get; set; }
    }

    public class VehicleCounts
    {
        public int TotalVehicleCount { get; set; }
    }
}
