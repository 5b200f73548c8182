/*
 * Add_Breakdown saves a Breakdown_Reason for a trip. It then flags breakdown_status on the trip,
 * on that trip's inspection for the same vehicle, and on that inspection's vehicle, and appends a
 * "Breakdown" trip log. Each step saves on its own, and a row that can't be found is skipped
 * rather than reported. Repair_Logs_List returns the active repair log list entries for one repair
 * from the tenant database.
 */
using Microsoft.EntityFrameworkCore;
using MySqlConnector;
using DataLayer.Data;
using BusinessRepository.IServices.IRepair;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.Repair;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Child.Logs;
using DataLayer.Models.Enum;
using DataLayer.Models.Child.Inspection;

namespace BusinessRepository.Services.Repair
{
    public partial class Repair_Service : IRepair_service
    {


        public async Task<Breakdown_Reason> Add_Breakdown(Breakdown_Create breakdown_Create, string domainname)
        {
            var companyName = domainname + ".mom";
            var company = await _truckContext.company
                                   .Where(c => c.domain_name == companyName)
                                   .Select(c => new { c.connection_string })
                                   .FirstOrDefaultAsync();

            if (company == null)
                throw new KeyNotFoundException("Company not found");

            using (var _childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string))
            {
                // The breakdown keeps the reported coordinates and comments, stamped with the UTC
                // creation time.
                var breakdown = new Breakdown_Reason()
                {
                    trip_id = breakdown_Create.trip_id,
                    latitude = breakdown_Create.latitude,
                    longitude = breakdown_Create.longitude,
                    reason_Comments = breakdown_Create.reason_Comments,
                    created_by = breakdown_Create.created_by,
                    created_at = DateTime.UtcNow,
                };

                _childDbContext.Breakdown_Reasons.Add(breakdown);
                // The breakdown row is committed first, so it stays stored even when no trip,
                // inspection or vehicle is found.
                await _childDbContext.SaveChangesAsync();

                var existingtrip = await _childDbContext.Trip_Creations
                                                          .Where(i => i.trip_id == breakdown_Create.trip_id)
                                                          .FirstOrDefaultAsync();

                // A found trip also gets its order_status set to Inspected.
                if (existingtrip != null)
                {
                    existingtrip.breakdown_status = true;
                    existingtrip.order_status = OrderStatus.Inspected;
                    await _childDbContext.SaveChangesAsync();
                }


                // The inspection must match both the trip id and the trip's vehicle. The
                // existingtrip null test in the filter makes it match nothing when the trip was
                // not found.
                var existinginspec = await _childDbContext.Inspection_Creations
                                                         .Where(i => existingtrip != null && i.trip_id == breakdown_Create.trip_id && i.vc_id == existingtrip.vc_id)
                                                         .FirstOrDefaultAsync();

                if (existinginspec != null)
                {
                    existinginspec.breakdown_status = true;
                    await _childDbContext.SaveChangesAsync();
                }

                // The vehicle is reached through the inspection's vc_id, so with no inspection no
                // vehicle is flagged.
                var existingvehicle = await _childDbContext.vehicle_creations
                                                         .Where(i => existinginspec != null && i.vc_id == existinginspec.vc_id)
                                                         .FirstOrDefaultAsync();

                if (existingvehicle != null)
                {
                    existingvehicle.breakdown_status = true;
                    await _childDbContext.SaveChangesAsync();
                }


                var existingTripLog = await _childDbContext.Trip_Logs
                                                          .Where(log => log.trip_id == breakdown_Create.trip_id && log.label == "Breakdown")
                                                          .FirstOrDefaultAsync();

                // A null trip_id is logged as trip 0. The description stamps UTC time on a 12-hour
                // clock with AM/PM.
                var tripLog = new Trip_Logs
                {
                    trip_id = breakdown_Create.trip_id ?? 0,
                    label = "Breakdown",
                    description = $"Breakdown at {DateTime.UtcNow:MM-dd-yyyy hh:mm tt}",
                    icons = Icons.Checklist,
                    is_Completed = true,
                    created_at = DateTime.UtcNow
                };

                _childDbContext.Trip_Logs.Add(tripLog);
                await _childDbContext.SaveChangesAsync();
                // The breakdown is returned with the key assigned by the first save.
                return breakdown;
            }
        }

        /// <summary>
        /// Only rows with is_active true are returned. A repair with none gives an empty list.
        /// </summary>
        public async Task<List<Repair_Logs>> Repair_Logs_List(int repairid, string domainname)
        {
            var companyName = domainname + ".mom";
            var companyQuery = await _truckContext.company
                                   .Where(c => c.domain_name == companyName)
                                   .Select(c => new { c.connection_string })
                                   .FirstOrDefaultAsync();

            using (var _childDbContext = _childDbContextFactory.CreateDbContext(companyQuery.connection_string))
            {
                var repairLogs = await _childDbContext.Repair_Logs_Lists
                                        .Where(log => log.repair_id == repairid && log.is_active == true)
                                        .ToListAsync();
                return repairLogs;
            }
        }
    }
}
