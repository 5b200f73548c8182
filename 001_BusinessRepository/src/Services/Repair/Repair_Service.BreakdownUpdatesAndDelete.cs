/*
 * Every method opens the tenant database through the company row whose domain_name is the domain
 * plus ".mom", then reads or edits repair_Systems rows. GetBreakdown_Reason returns a trip's
 * breakdown, while AddUpdateRepair_Acknowledgement and AddRepair_Component set only
 * completed_message. UpdateRepair_System edits names and status, and UpdateRepair_Status advances
 * the status and timestamps the repair log. DeleteRepairComponentDetail soft-deletes a repair and
 * records an audit entry. A missing repair returns null. Except in GetBreakdown_Reason, errors,
 * including "Company not found", reach callers wrapped in a plain Exception with the original as
 * the inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Web;
using BusinessRepository.IServices.IRepair;
using DataLayer.Models;
using Microsoft.EntityFrameworkCore;
using DataLayer.Data;
using Microsoft.Extensions.Configuration;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Request.Repair;
using DataLayer.Models.Child.Notification;
using BusinessRepository.IServices;

namespace BusinessRepository.Services.Repair
{
    public partial class Repair_Service : IRepair_service
    {
      /// <summary>
      /// Returns the first breakdown recorded for the trip, or null if there is none.
      /// </summary>
      public async Task<Breakdown_Reason> GetBreakdown_Reason(int tripid, string domainname)
        {
            try
            {
                var companyname = domainname + ".mom";
                var company = await _truckContext.company.Where(c => c.domain_name == companyname).
                Select(fc => new { connection_string = fc.connection_string }).FirstOrDefaultAsync();
                if (company == null)
                {
                    throw new KeyNotFoundException("Company not found");
                }

                using var child_dbcontext = _childDbContextFactory.CreateDbContext(company.connection_string);
                return await child_dbcontext.Breakdown_Reasons.FirstOrDefaultAsync(u => u.trip_id == tripid);

            }
            catch (Exception)
            {
                // A bare throw keeps the original exception and stack trace, so
                // KeyNotFoundException reaches the caller unchanged.
                throw;
            }
        }
        /// <summary>
        /// Only completed_message changes. Callers get null when no repair has the requested id.
        /// </summary>
        public async Task<Repair_System> AddUpdateRepair_Acknowledgement(SummaryRepair summaryRepair, string domainname)
        {
            try
            {
                var companyname = domainname + ".mom";
                var company = await _truckContext.company.Where(c => c.domain_name == companyname).
                Select(fc => new { connection_string = fc.connection_string }).FirstOrDefaultAsync();
                if (company == null)
                {
                    throw new KeyNotFoundException("Company not found");
                }

                using var child_dbcontext = _childDbContextFactory.CreateDbContext(company.connection_string);
                var repair_update = await child_dbcontext.repair_Systems.
                                    FirstOrDefaultAsync(uc => uc.repair_Id == summaryRepair.repair_id);
                if (repair_update == null) return null;

                // This writes back the same id the row was found by.
                repair_update.repair_Id = summaryRepair.repair_id;
                repair_update.completed_message = summaryRepair.completed_message;

                await child_dbcontext.SaveChangesAsync();
                return repair_update;

            }
            catch (Exception ex)
            {
                // The "Company not found" KeyNotFoundException is also caught here and rethrown as
                // a plain Exception.
                Console.WriteLine("Error occured while adding repair_Acknowledgement1", ex.Message);
                throw new Exception("Error occured while adding repair_Acknowledgement2", ex);
            }


        }

        public async Task<Repair_System> UpdateRepair_System(Repair_UpdateRequest repair_update, string domainname)
        {
            try
            {
                var companyname = domainname + ".mom";
                var company = await _truckContext.company.Where(c => c.domain_name == companyname).
                Select(fc => new { connection_string = fc.connection_string }).FirstOrDefaultAsync();
                if (company == null)
                {
                    throw new KeyNotFoundException("Company not found");
                }

                using var child_dbcontext = _childDbContextFactory.CreateDbContext(company.connection_string);
                var repair_user_update = await child_dbcontext.repair_Systems.
                                    FirstOrDefaultAsync(uc => uc.repair_Id == repair_update.repair_id);
                if (repair_user_update == null) return null;

                repair_user_update.repair_name = repair_update.repair_name;
                repair_user_update.complaint = repair_update.complaint;
                // Only a Completed status keeps the request's message and acknowledgement. Any
                // other status clears the message to an empty string and sets is_acknowledged
                // false, so moving a repair off Completed resets both.
                if (repair_update.status == DataLayer.Models.Enum.RepairStatus.Completed)
                {
                     repair_user_update.completed_message = repair_update.completed_message;
                     repair_user_update.is_acknowledged = repair_update.is_acknowledged;
                     
                }
                else
                {
                    repair_user_update.completed_message = string.Empty;
                    repair_user_update.is_acknowledged = false;
                }
                repair_user_update.repair_status = repair_update.status;
                repair_user_update.updated_by = repair_update.updated_by;
                // updated_at comes from the request, not from the server clock.
                repair_user_update.updated_at = repair_update.updated_at;

                await child_dbcontext.SaveChangesAsync();
                return repair_user_update;

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured while adding repair_Acknowledgement1", ex.Message);
                throw new Exception("Error occured while adding repair_Acknowledgement2", ex);
            }


        }

        public async Task<Repair_System> UpdateRepair_Status(Repair_Status repairComponent_update, string domainname)
        {
            try
            {
                var companyname = domainname + ".mom";
                var company = await _truckContext.company.Where(c => c.domain_name == companyname).
                Select(fc => new { connection_string = fc.connection_string }).FirstOrDefaultAsync();
                if (company == null)
                {
                    throw new KeyNotFoundException("Company not found");
                }

                using var child_dbcontext = _childDbContextFactory.CreateDbContext(company.connection_string);
                // Soft-deleted repairs are treated as missing and give null.
                var repair_update = await child_dbcontext.repair_Systems.
                                    FirstOrDefaultAsync(uc => uc.repair_Id == repairComponent_update.repair_id
                                 && uc.is_deleted == false);
                if (repair_update == null)
                {
                    return null;
                }


                if (repair_update != null)
                {
                    // A repair has at most one Repair_Logs row in use here, the first one found
                    // for its id.
                    var existingLog = await child_dbcontext.Repair_Logs
                       .FirstOrDefaultAsync(x => x.repair_id == repair_update.repair_Id);

                    // The first call for a repair only creates the log, with
                    // troubleshoot_started_at and open_at set to local server time. The requested
                    // status's own timestamp is not recorded on that call.
                    if (existingLog == null)
                    {
                        // Add new log as it doesn't exist

                        var repair_log = new Repair_Logs
                        {
                            repair_id = repair_update.repair_Id,
                            troubleshoot_started_at = DateTime.Now,
                            open_at = DateTime.Now,
                        };
                        await child_dbcontext.Repair_Logs.AddAsync(repair_log);
                    }
                    else
                    {
                        // Update based on repair_status
                        switch (repairComponent_update.repair_status)
                        {
                            case DataLayer.Models.Enum.RepairStatus.WorkInProgress:
                                existingLog.started_at = DateTime.Now;
                                break;
                            case DataLayer.Models.Enum.RepairStatus.OrderingParts:
                                existingLog.spareparts_ordered_at = DateTime.Now;
                                break;
                            case DataLayer.Models.Enum.RepairStatus.PartsArrived:
                                existingLog.spareparts_received_at = DateTime.Now;
                                break;
                            case DataLayer.Models.Enum.RepairStatus.FinalTesting:
                                existingLog.testrun_started_at = DateTime.Now;
                                break;
                            case DataLayer.Models.Enum.RepairStatus.Completed:
                                existingLog.finished_at = DateTime.Now;
                                existingLog.downtime_end_at = DateTime.Now;
                                break;
                        }


                        // Update marks every column of the log as modified, not just the one
                        // stamped.
                        child_dbcontext.Repair_Logs.Update(existingLog);
                    }
                }

                // The status is stored whether or not it has a stage-specific branch below.
                repair_update.repair_status = repairComponent_update.repair_status;
                
                
                // Each stage copies only its own message and acknowledgement. FinalTesting takes
                // the request's teststart_* fields into the testrun_* columns. Statuses outside
                // these five leave every message alone.
                if (repairComponent_update.repair_status == DataLayer.Models.Enum.RepairStatus.WorkInProgress)
                {
                    repair_update.troubleshoot_message = repairComponent_update.troubleshoot_message;
                    repair_update.troubleshoot_acknowledge = repairComponent_update.troubleshoot_acknowledge;
                    repair_update.troubleshoot_step = repairComponent_update.troubleshoot_step;
                }
                else if (repairComponent_update.repair_status == DataLayer.Models.Enum.RepairStatus.OrderingParts)
                {
                    repair_update.order_message = repairComponent_update.order_message;
                    repair_update.order_acknowledge = repairComponent_update.order_acknowledge;
                }
                else if (repairComponent_update.repair_status == DataLayer.Models.Enum.RepairStatus.PartsArrived)
                {
                    repair_update.arrival_message = repairComponent_update.arrival_message;
                    repair_update.arrival_acknowledge = repairComponent_update.arrival_acknowledge;
                }
                else if (repairComponent_update.repair_status == DataLayer.Models.Enum.RepairStatus.FinalTesting)
                {
                    repair_update.testrun_message = repairComponent_update.teststart_message;
                    repair_update.testrun_acknowledge = repairComponent_update.teststart_acknowledge;
                }

                else if (repairComponent_update.repair_status == DataLayer.Models.Enum.RepairStatus.Completed)
                {
                    repair_update.completed_message = repairComponent_update.completed_message;
                    repair_update.is_acknowledged = repairComponent_update.is_acknowledged;
                }
                // Code to update the resulting data in schedule_in progress
                if (repairComponent_update.repair_schedule_progress != null)
                {
                    // When the request carries a progress value, it updates the existing schedule
                    // row for the repair or adds a new one. Without a value, the schedule is left
                    // untouched.
                    var schedulecheck = await child_dbcontext.Schedule_In_Progress
                    .FirstOrDefaultAsync(d => d.repair_id == repairComponent_update.repair_id);
                    if (schedulecheck != null)
                    {
                        schedulecheck.repair_schedule_progress = repairComponent_update.repair_schedule_progress;
                        child_dbcontext.Schedule_In_Progress.Update(schedulecheck);
                    }
                    else
                    {
                        Schedule_In_Progress schedule_in_progress = new Schedule_In_Progress();
                        schedule_in_progress.repair_schedule_progress = repairComponent_update.repair_schedule_progress;
                        schedule_in_progress.repair_id = repairComponent_update.repair_id;
                        child_dbcontext.Schedule_In_Progress.Add(schedule_in_progress);
                    }
                }
                repair_update.updated_by = repairComponent_update.updated_by;
                repair_update.updated_at = repairComponent_update.updated_at;

                // One save commits the log, status, messages and schedule row together, so a
                // failure stores none of them.
                await child_dbcontext.SaveChangesAsync();
                return repair_update;


            }
            catch (Exception ex)
            {
                throw new Exception("Error occured while updating session task status :", ex);
            }

        }

        public async Task<Repair_System> DeleteRepairComponentDetail(Repair_DeleteRequest repair_delete, string domainname)
        {
            try
            {
                // Access company connection string from TruckDBContext
                var companyname = domainname + ".mom";
                // The full company row is loaded here, though only connection_string is used.
                var company = await _truckContext.company.Where(c => c.domain_name == companyname)
                                                    .FirstOrDefaultAsync();
                if (company == null)
                {
                    throw new KeyNotFoundException("Company not found");
                }

                using var child_dbcontext = _childDbContextFactory.CreateDbContext(company.connection_string);
                var delete_repair_component = await child_dbcontext.repair_Systems.
                     Where(ddc => ddc.repair_Id == repair_delete.repair_id)
                     .FirstOrDefaultAsync();

                // A missing repair makes the ?. comparison false, just like an already deleted
                // one, and both return null.
                if (delete_repair_component?.is_deleted == false)
                {
                    // is_deleted takes whatever value the request carries.
                    delete_repair_component.is_deleted = repair_delete.is_deleted;
                    delete_repair_component.deleted_by = repair_delete.deleted_by;
                    delete_repair_component.deleted_at = repair_delete.deleted_at;
                    // The deletion is saved before the audit entry is written. The audit entry
                    // records repair_Id as the entity key and "NA" as the trip serial number.
                    child_dbcontext.SaveChanges();
                    // Create audit log
                    await _auditLog.CreateAuditLog<Repair_System>(
                       action: "DELETE",
                       performedBy: repair_delete.deleted_by,
                       entity: delete_repair_component,
                       entityIdSelector: ds => ds.repair_Id, // Lambda to get the primary key
                       domainName: domainname,
                       tripSerialNumber: "NA"
                   );
                    return delete_repair_component;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured while deleting repair_component", ex.Message);
                throw new Exception("Error occured while deleting repair_detail", ex);
            }


        }

        /// <summary>
        /// Like AddUpdateRepair_Acknowledgement, this changes only completed_message and returns
        /// null when no repair has the id.
        /// </summary>
        public async Task<Repair_System> AddRepair_Component(SummaryRepair summaryRepair, string domainname)
        {
            try
            {
                var companyname = domainname + ".mom";
                var company = await _truckContext.company.Where(c => c.domain_name == companyname)
                    .Select(fc => new { connection_string = fc.connection_string }).FirstOrDefaultAsync();
                if (company == null)
                {
                    throw new KeyNotFoundException("Company not found");
                }

                using var child_dbcontext = _childDbContextFactory.CreateDbContext(company.connection_string);
                var repaircomponent_update = await child_dbcontext.repair_Systems.FirstOrDefaultAsync(uc => uc.repair_Id == summaryRepair.repair_id);
                if (repaircomponent_update == null) return null;
                repaircomponent_update.repair_Id = summaryRepair.repair_id;
                repaircomponent_update.completed_message = summaryRepair.completed_message;

                await child_dbcontext.SaveChangesAsync();
                return repaircomponent_update;

             

            }
            catch (Exception ex)
            {
                // Company-not-found and save failures alike reach callers wrapped in this
                // Exception.
                throw new Exception("Error occurred while adding Repair_Component", ex);
            }
        }
    }
}
