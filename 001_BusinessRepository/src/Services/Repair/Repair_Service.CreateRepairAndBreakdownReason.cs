/*
 * Creates a repair from an inspection and records a breakdown against a trip, each in the tenant
 * database that the given domain selects. Each method first finds the tenant's connection string
 * in the master company table, then opens a child context that is disposed when the method ends.
 * Create_Repair saves in several rounds: repair, user assignments, vehicle, log row, component
 * rows, then a real-time notification. breakdownreason saves the breakdown alone and then stages
 * the trip log and the vehicle, user, trip and inspection updates. All of those staged changes go
 * in with one final save.
 */
using BusinessRepository.IServices.IRepair;
using DataLayer.Data;
using DataLayer.Models.Child;
using DataLayer.Models.Child.Drivers;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Logs;
using DataLayer.Models.Child.Mob_Notification;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Other;
using DataLayer.Models.Request.RepairAssignment;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using System.Threading.Tasks;
using DataLayer.Models.Request.Repair;
using BusinessRepository.IServices.IUtility.Comn;
using BusinessRepository.IServices.IUtility.Email;
using DataLayer.Models.Other.Email;

using Microsoft.AspNetCore.SignalR;
using BusinessRepository.NotificationSignalR;

namespace BusinessRepository.Services.Repair
{
    public partial class Repair_Service : IRepair_service
    {


        /// <summary>
        /// Saves a pending repair and moves the inspection's vehicle into repair handling. It
        /// assigns the repair's user, releases the inspection's user, marks the vehicle out of
        /// service, writes the first log step, creates one component row per component and notifies
        /// the user. It throws KeyNotFoundException for an unknown company, inspection or user.
        /// </summary>
        public async Task<Repair_System> Create_Repair(Repair_Create repair_Create, string domainname)
        {
            // Database setup
            var companyName = domainname + ".mom";


            // The tenant is found by appending ".mom" to the incoming domain name and matching
            // domain_name. Only the connection string is projected.
            var existingCompany = await _truckContext.company
                       .Where(c => c.domain_name == companyName)
                       .Select(c => new { c.connection_string })
                       .FirstOrDefaultAsync();

            if (existingCompany == null) throw new KeyNotFoundException("Company not found");

            // The child context is bound to this tenant's connection string, so every later query
            // and save in this method targets that tenant's database.
            using var _childDbContext = _childDbContextFactory.CreateDbContext(existingCompany.connection_string);

            var existingRepair = await _childDbContext.repair_Systems
                          .OrderByDescending(t => t.repair_Id)
                          .FirstOrDefaultAsync();


            // The reference is the highest existing repair_Id plus one, read before the insert. If
            // the top repair_Id is 41 the new repair gets "RE0-42"; an empty table gives "RE0-1".
            string repairRefId = existingRepair == null ? "RE0-1" : $"RE0-{existingRepair.repair_Id + 1}";
            // Create repair
            var components = JsonConvert.SerializeObject(repair_Create.components);
            var newRepair = new Repair_System
            {
                repair_refid = repairRefId,
                repair_name = repair_Create.repair_name,
                type_of_repair = repair_Create.type_of_repair,
                complaint = repair_Create.complaint,
                user_id = repair_Create.user_id,
                Inspec_Id = repair_Create.inspection_id,
                repair_status = RepairStatus.pending,
                components = components,
                created_by = repair_Create.created_by,

                created_at = DateTime.UtcNow,
            };

            // The inspection and the user are both looked up before the repair is added. If either
            // is missing, the method throws and nothing has been written yet.
            var existinginsp = await _childDbContext.Inspection_Creations
                .FirstOrDefaultAsync(uc => uc.Inspec_Id == repair_Create.inspection_id);
            if (existinginsp == null) throw new KeyNotFoundException("Inspection not found");

            var driverDetails = await _childDbContext.user_creations
                .FirstOrDefaultAsync(uc => uc.user_id == repair_Create.user_id);
            if (driverDetails == null) throw new KeyNotFoundException("User not found");

            _childDbContext.repair_Systems.Add(newRepair);
            // This save must come first because it fills newRepair.repair_Id, which the log row
            // and the component rows below need.
            await _childDbContext.SaveChangesAsync();

            driverDetails.assigned_status = true;
            // assigned_date uses the server's local date, not UTC like the timestamps elsewhere in
            // this method.
            driverDetails.assigned_date = DateOnly.FromDateTime(DateTime.Now);
            await _childDbContext.SaveChangesAsync();

            // This releases whoever did the inspection. If that is the same user the repair was
            // just assigned to, this later save leaves them unassigned with no date.
            var driverExisting = await _childDbContext.user_creations
              .FirstOrDefaultAsync(uc => uc.user_id == existinginsp.user_id);
            driverExisting.assigned_status = false;
            driverExisting.assigned_date = null;
            await _childDbContext.SaveChangesAsync();

            var vehicles = await _childDbContext.vehicle_creations
               .FirstOrDefaultAsync(uc => uc.vc_id == existinginsp.vc_id);

            // The vehicle comes from the inspection's vc_id, not from the request, so the
            // inspected vehicle is the one taken out of service.
            vehicles.outofservice = true;

            await _childDbContext.SaveChangesAsync();


            // Log history
            var latestRepairLogs = await _childDbContext.Repair_Logs
               .OrderByDescending(t => t.repairlogs_Id)
               .FirstOrDefaultAsync();


            // This uses the same numbering as the repair reference. If the top repairlogs_Id is 7,
            // the new step is "RLog-8".
            string repairlogsRef = latestRepairLogs == null ? "RLog-1" : $"RLog-{latestRepairLogs.repairlogs_Id + 1}";


            var repair_log = new DataLayer.Models.Child.Repair.Repair_Logs
            {
                repairlogs_refid = repairlogsRef,
                repair_id = newRepair.repair_Id,
                label = "Service Initiated",
                description = $"Created on {DateTime.UtcNow.ToString("MM-dd-yyyy hh:mm tt")}",
                icons = Icons.Gear,
                is_Completed = true,
                created_at = DateTime.UtcNow,
                created_by = newRepair.created_by
            };
            _childDbContext.Repair_Logs.Add(repair_log);
            await _childDbContext.SaveChangesAsync();

            // Components are created one at a time through the component service, passing the
            // domain name so it can reach the same tenant.
            foreach (var row in repair_Create.components)
            {
                await _repairComponent_Service.CreateRepairComponent(row, newRepair.repair_Id, domainname);
            }




            var to_userId = $"{repair_Create.user_id}";
            var notification_message = $"This vehicle has been moved to repair management.";

            try
            {
                if (to_userId != null)
                {
                    // SignalR addresses the user by their id as a string. The client method name
                    // is built from that id, for example "17_ReceiveNotification" for user 17.
                    await _hubContext.Clients.User(to_userId).SendAsync($"{to_userId}_ReceiveNotification", notification_message);
                    Console.WriteLine($"Notification sent to user {to_userId} successfully! 🎉");

                    // A stored notification row is written only after the push succeeds. from_user
                    // falls back to 0 when created_by is null.
                    var Notification_Data = new Notification_Creation()
                    {
                        from_user = repair_Create.created_by ?? 0,
                        to_user = int.Parse(to_userId),
                        notif_message = notification_message,

                        is_read = false,

                        status = 1,

                        notif_date = DateTime.UtcNow
                    };

                    _childDbContext.Notification_Creations.Add(Notification_Data);
                    await _childDbContext.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                // Failures in the push or the notification save are only written to the console.
                // The repair and all earlier saves stand, and the repair is still returned.
                Console.WriteLine($"Notification failed to send to user {to_userId}. Error: {ex.Message} 😞");
            }


            return newRepair;
        }


        /// <summary>
        /// Records a breakdown for a trip and then interrupts that trip. It logs the interruption,
        /// frees the vehicle and the driver, marks the vehicle out of service, sets the trip status
        /// to "Interrupted" and detaches the inspection from the trip. Only an unknown company
        /// throws.
        /// </summary>
        public async Task<Breakdown_Reason> breakdownreason(Breakdown_Create breakdown_Create, string domainname)
        {
            // Database setup
            var companyName = domainname + ".mom";


            var existingCompany = await _truckContext.company
                       .Where(c => c.domain_name == companyName)
                       .Select(c => new { c.connection_string })
                       .FirstOrDefaultAsync();

            if (existingCompany == null) throw new KeyNotFoundException("Company not found");

            using var _childDbContext = _childDbContextFactory.CreateDbContext(existingCompany.connection_string);


            var breakdown = new Breakdown_Reason
            {
                vc_id = breakdown_Create.vc_id,
                trip_id = breakdown_Create.trip_id,
                user_id = breakdown_Create.user_id,
                datetime = breakdown_Create.datetime,
                location = breakdown_Create.location,
                type_of_repair = breakdown_Create.type_of_repair,
                urgency = breakdown_Create.urgency,
                impact_on_operation = breakdown_Create.impact_on_operation,
                special_instruction = breakdown_Create.special_instruction,
                issue_description = breakdown_Create.issue_description

            };

            _childDbContext.Breakdown_Reasons.Add(breakdown);
            // The breakdown is saved on its own before the follow-up changes, so it persists even
            // if the final save fails.
            await _childDbContext.SaveChangesAsync();



            {
                // This trip log is only staged here and is written by the final save. It carries
                // the request's current coordinates.
                var tripLog = new DataLayer.Models.Child.Logs.Trip_Logs
                {
                    trip_id = breakdown_Create.trip_id,
                    event_type = "Trip Interrupted",
                    event_time = DateTime.UtcNow,
                    status = DataLayer.Models.Enums.TripLogStatus.trip_interrupted,
                    remarks = "This trip has been interrupted due to intermediate repair.",
                    current_latitude = breakdown_Create.current_latitude,
                    current_longitude = breakdown_Create.current_longitude
                };
                _childDbContext.Trip_Logs.Add(tripLog);
            }


            {
                var latestVehicle = await _childDbContext.vehicle_creations
                    .FirstOrDefaultAsync(t => t.vc_id == breakdown_Create.vc_id);
                // A vehicle, user, trip or inspection that is not found is skipped silently, and
                // the other updates still apply.
                if (latestVehicle != null)
                {
                    latestVehicle.assigned_status = false;
                    latestVehicle.outofservice = true;
                }
               
            }

            {
                var latestUser = await _childDbContext.user_creations
                    .FirstOrDefaultAsync(t => t.user_id == breakdown_Create.user_id);
                if (latestUser != null)
                {
                    latestUser.assigned_status = false;
                    latestUser.assigned_date = null;
                }
            }

            {
                var latestTrip = await _childDbContext.trip_creations
                    .FirstOrDefaultAsync(t => t.trip_id == breakdown_Create.trip_id);
                if (latestTrip != null)
                {
                    latestTrip.trip_status = "Interrupted";
                }
            }


            {
                var latestInspection = await _childDbContext.Inspection_Creations
                    .FirstOrDefaultAsync(t => t.Inspec_Id == breakdown_Create.inspection_id);
                if (latestInspection != null)
                {
                    // Clearing trip_id unlinks the inspection from the interrupted trip.
                    latestInspection.trip_id = null;
                }
            }

            // This single save commits the trip log and all four updates together.
            await _childDbContext.SaveChangesAsync();

            return breakdown;
        }


    }

}
