/*
 * Sets a repair's status in the company's own database, adds a matching entry to the repair's log,
 * and on completion puts the inspected vehicle back in service and notifies two users. The company
 * is found by domain name in the master context, and every later read and write goes through the
 * per-company context it opens. The writes are saved step by step, each with its own
 * SaveChangesAsync call, so the new status is stored before any log or date is written. Only a
 * change to serviceCompleted reaches the notification part. That part pushes a SignalR message to
 * the repair's creator and to the inspection's user, and stores one Notification_Creation row per
 * recipient.
 */
using BusinessRepository.IServices.IRepair;
using BusinessRepository.Services.Notification;

using DataLayer.Contexts;
using DataLayer.Models;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Job;
using DataLayer.Models.Child.Mob_Notification;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Enum;
using DataLayer.Models.Request.Repair;
using DataLayer.Models.Response.Intspection;
using DataLayer.Models.Response.Repair;
using DataLayer.repository.IRepository.Notification;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Newtonsoft.Json.JsonConvert;

namespace BusinessRepository.Services.Repair
{
    public partial class Repair_Service : IRepair_service
    {
        /// <summary>
        /// Returns the tracked repair entity. It is the same instance that later steps change, so
        /// it reflects the new status and any start or end date set below.
        /// </summary>
        public async Task<Repair_System> Repair_update(Repair_Status repairComponent_update, string domainname)
        {
            // The domain name gets the same fixed suffix used for every company lookup, and must
            // match exactly.
            string companyName = domainname + ".mom";

            var company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();
            // An unknown domain stops the call with KeyNotFoundException before any company
            // database is touched.
            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            // The context is disposed at the end of this block, after the notifications are
            // stored.
            using (var _childContext = _childDbContextFactory.CreateDbContext(company.connection_string))
            {
                var existingRepairComponent = await _childContext.repair_Systems
               .FirstOrDefaultAsync(uc => uc.repair_Id == repairComponent_update.repairid);
                // The status is written and saved first, whatever the status is and whether or not
                // a log follows.
                existingRepairComponent.repair_status = repairComponent_update.repair_status;
                await _childContext.SaveChangesAsync();
                // The latest log is read only to test whether this repair already has one. With no
                // log, no entry, date or vehicle change is made, but a serviceCompleted status
                // still goes on to the notifications.
                var existinglog = await _childContext.Repair_Logs.Where(log => log.repair_id == repairComponent_update.repairid).OrderByDescending(log => log.repairlogs_Id).FirstOrDefaultAsync();
                if (existinglog != null)
                {
                    // The number in the reference is one more than the highest repairlogs_Id
                    // across all repairs, not just this one. With a table maximum of 41, the new
                    // entry is RLog-42.
                    string repairlogsRef = $"RLog-{await _childContext.Repair_Logs.MaxAsync(log => log.repairlogs_Id) + 1}";
                    // Only partsOrdered, repairReceived, serviceInprogress and serviceCompleted
                    // add a log entry. pending or any other status changes nothing beyond the
                    // stored status.
                    if (repairComponent_update.repair_status == RepairStatus.partsOrdered)
                    {
                        // The description stamps the current UTC time as month-day-year with a
                        // 12-hour clock and AM/PM.
                        var newLog = new Repair_Logs
                        {
                            repairlogs_refid = repairlogsRef,
                            repair_id = repairComponent_update.repairid,
                            label = "Spare Parts Ordered",
                            description = $"Ordered on {DateTime.UtcNow.ToString("MM-dd-yyyy hh:mm tt")}",
                            icons = DataLayer.Models.Enums.Icons.Image,
                            is_Completed = true
                        };
                        _childContext.Repair_Logs.Add(newLog);
                        await _childContext.SaveChangesAsync();
                    }
                    else if (repairComponent_update.repair_status == RepairStatus.repairReceived)
                    {
                        var newLog = new Repair_Logs
                        {
                            repairlogs_refid = repairlogsRef,
                            repair_id = repairComponent_update.repairid,
                            label = "Spare Received",
                            description = $"Received on {DateTime.UtcNow.ToString("MM-dd-yyyy hh:mm tt")}",
                            icons = DataLayer.Models.Enums.Icons.Image,
                            is_Completed = true
                        };
                        _childContext.Repair_Logs.Add(newLog);
                        await _childContext.SaveChangesAsync();
                    }
                    else if (repairComponent_update.repair_status == RepairStatus.serviceInprogress)
                    {
                        var newLog = new Repair_Logs
                        {
                            repairlogs_refid = repairlogsRef,
                            repair_id = repairComponent_update.repairid,
                            label = "Service Inprogress",
                            description = $"Started on {DateTime.UtcNow.ToString("MM-dd-yyyy hh:mm tt")}",
                            icons = DataLayer.Models.Enums.Icons.Image,
                            is_Completed = true
                        };
                        _childContext.Repair_Logs.Add(newLog);
                        await _childContext.SaveChangesAsync();
                        // Querying the same key in the same context gives back the already tracked
                        // repair, so this start date also shows on the returned object.
                        var Inprogress_repaircomponent = await _childContext.repair_Systems
                                            .FirstOrDefaultAsync(uc => uc.repair_Id == repairComponent_update.repairid);
                        // The start date comes from the local clock, while the log text above uses
                        // UTC.
                        Inprogress_repaircomponent.repair_startdate = DateOnly.FromDateTime(DateTime.Now);
                        await _childContext.SaveChangesAsync();

                    }
                    else if (repairComponent_update.repair_status == RepairStatus.serviceCompleted)
                    {
                        var newLog = new Repair_Logs
                        {
                            repairlogs_refid = repairlogsRef,
                            repair_id = repairComponent_update.repairid,
                            label = "Service Completed",
                            description = $"Completed on {DateTime.UtcNow.ToString("MM-dd-yyyy hh:mm tt")}",
                            icons = DataLayer.Models.Enums.Icons.Image,
                            is_Completed = true
                        };
                        _childContext.Repair_Logs.Add(newLog);
                        await _childContext.SaveChangesAsync();
                        var Inprogress_repaircomponent = await _childContext.repair_Systems
                                            .FirstOrDefaultAsync(uc => uc.repair_Id == repairComponent_update.repairid);
                        // Completion records a local-clock end date and sets is_acknowledged on
                        // the repair.
                        Inprogress_repaircomponent.repair_enddate = DateOnly.FromDateTime(DateTime.Now);
                        Inprogress_repaircomponent.is_acknowledged = true;
                        await _childContext.SaveChangesAsync();

                        // The repair's inspection leads to its vehicle. Clearing out-of-service,
                        // assigned and breakdown flags makes that vehicle available again.
                        var existinginspec = await _childContext.Inspection_Creations
                                            .FirstOrDefaultAsync(uc => uc.Inspec_Id == existingRepairComponent.Inspec_Id);

                        var vehicle_creation = await _childContext.vehicle_creations
                            .FirstOrDefaultAsync(uc => uc.vc_id == existinginspec.vc_id);

                        if (vehicle_creation != null)
                        {
                            vehicle_creation.outofservice = false;
                            vehicle_creation.assigned_status = false;
                            vehicle_creation.breakdown_status = false;
                            await _childContext.SaveChangesAsync();
                        }
                    }
                }

                // Every status other than serviceCompleted ends the method here and sends no
                // notification.
                if (repairComponent_update.repair_status != RepairStatus.serviceCompleted)
                    return existingRepairComponent;

                // The inspection is read again here because it is also needed when no log existed
                // and the branch above was skipped.
                var existinginspec_invoice = await _childContext.Inspection_Creations
                    .FirstOrDefaultAsync(uc => uc.Inspec_Id == existingRepairComponent.Inspec_Id);

                var existing_user_data = await _childContext.user_creations
                    .FirstOrDefaultAsync(uc => uc.user_id == existinginspec_invoice.user_id);

                // The creator is the first recipient. If created_by is null this string is empty,
                // so int.Parse below throws and the catch logs it instead of storing a row.
                string to_userId = existingRepairComponent.created_by.ToString();
                string notification_message = "The repair has been successfully completed, and the vehicle is now ready for use.";

                try
                {
                    if (to_userId != null)
                    {
                        // The hub method name is the recipient's id followed by
                        // _ReceiveNotification, so each client listens on a name that contains its
                        // own id.
                        await _hubContext.Clients.User(to_userId)
                            .SendAsync($"{to_userId}_ReceiveNotification", notification_message);

                        Console.WriteLine($"Notification sent to user {to_userId} successfully! 🎉");
                        // from_user is the request's id, or 0 when that id is absent.
                        var Notif_entry = new Notification_Creation
                        {
                            from_user = repairComponent_update.id.GetValueOrDefault(),
                            to_user = int.Parse(to_userId),
                            notif_message = notification_message,
                            is_read = false,
                            status = 1,
                            notif_date = DateTime.UtcNow
                        };
                        _childContext.Notification_Creations.Add(Notif_entry);
                        await _childContext.SaveChangesAsync();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Notification failed to send to user {to_userId}. Error: {ex.Message} 😞");
                }

                // The inspection's user gets the same message. If that user is also the creator,
                // two messages and two rows result.
                try
                {
                    await _hubContext.Clients.User(existinginspec_invoice.user_id.ToString())
                        .SendAsync($"{existinginspec_invoice.user_id}_ReceiveNotification", notification_message);

                    Console.WriteLine($"Notification sent to user {to_userId} successfully! 🎉");

                    var Notif_entry = new Notification_Creation
                    {
                        from_user = repairComponent_update.id.GetValueOrDefault(),
                        to_user = existinginspec_invoice.user_id,
                        notif_message = notification_message,
                        is_read = false,
                        status = 1,
                        notif_date = DateTime.UtcNow
                    };
                    _childContext.Notification_Creations.Add(Notif_entry);
                    await _childContext.SaveChangesAsync();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Notification failed to send to user {to_userId}. Error: {ex.Message} 😞");
                }

                // Same tracked repair as in the early return, now with its end date set if a log
                // existed.
                return existingRepairComponent;
            }
        }
    }
}
