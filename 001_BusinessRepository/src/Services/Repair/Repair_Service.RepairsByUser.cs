/*
 * Returns one page of a given user's repairs from a company's own database, together with the
 * number of rows that matched before paging. The company is found in the master context by domain
 * name, and its connection string opens a per-company context that lives only inside this method.
 * Each repair is inner-joined to its assigned user, inspection, trip, vehicle and creating user,
 * and filtered by user id. The rows are then narrowed by an optional search term, ordered,
 * counted, and projected into Repair_GetAll rows that carry readable status texts and absolute
 * image URLs built from baseUrl.
 */
using BusinessRepository.IServices.IRepair;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Enum;
using DataLayer.Models.Response.Repair;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Repair;

/// <summary>
/// This service Used to Implement the Repairs methos to deal with our database
/// </summary>
public partial class Repair_Service : IRepair_service
{
    /// <summary>
    /// queryParameters supplies user_id, SearchTerm, SortBy, SortDescending, PageNumber and
    /// PageSize. The second tuple item is the count taken before paging, so a caller can work out
    /// the number of pages from it.
    /// </summary>
    public async Task<(List<Repair_GetAll>, int)> GetRepairsByUserIdAsync(CompanyRequestservice queryParameters, string domainname, string baseUrl)
    {
        // The domain name gets a fixed suffix and must then match the stored domain_name exactly.
        var companyName = domainname + ".mom";
        var company = await _truckContext.company
            .Where(c => c.domain_name == companyName)
            .Select(c => new { c.connection_string })
            .FirstOrDefaultAsync();
        // An unknown domain ends the call with KeyNotFoundException before any company database is
        // opened.
        if (company == null)
        {
            throw new KeyNotFoundException("Company not found");
        }

        // The company context is disposed when this block closes, so the query has to be run here,
        // by CountAsync and ToListAsync, and not handed back unexecuted.
        using (var dyncontext = _childDbContextFactory.CreateDbContext(company.connection_string))
        {
            // All five joins are inner joins. A repair with no matching user, inspection, trip
            // (through the inspection's trip_id), vehicle (through the inspection's vc_id) or
            // creator (through created_by) drops out of both the list and the count.
            // user_creations is joined twice, once as the assigned user and once as the creator.
            var query = dyncontext.repair_Systems
                .Join(dyncontext.user_creations,
                    repair => repair.user_id,
                    user => user.user_id,
                    (repair, user) => new { repair, user })
                .Join(dyncontext.Inspection_Creations,
                    repairUser => repairUser.repair.Inspec_Id,
                    insp => insp.Inspec_Id,
                    (repairUser, insp) => new { repairUser.repair, repairUser.user, insp })
                .Join(dyncontext.Trip_Creations,
                    repairInsp => repairInsp.insp.trip_id,
                    trip => trip.trip_id,
                    (repairInsp, trip) => new { repairInsp.repair, repairInsp.user, repairInsp.insp, trip })
                .Join(dyncontext.vehicle_creations,
                    repairInspTrip => repairInspTrip.insp.vc_id,
                    vehicle => vehicle.vc_id,
                    (repairInspTrip, vehicle) => new { repairInspTrip.repair, repairInspTrip.user, repairInspTrip.insp, repairInspTrip.trip, vehicle })
                .Join(dyncontext.user_creations,
                    repairInspTripVehicle => repairInspTripVehicle.repair.created_by,
                    createdByUser => createdByUser.user_id,
                    (repairInspTripVehicle, createdByUser) => new { repairInspTripVehicle.repair, repairInspTripVehicle.user, repairInspTripVehicle.insp, repairInspTripVehicle.trip, repairInspTripVehicle.vehicle, createdByUser })
                .Where(result => result.user.user_id == queryParameters.user_id)
                .Distinct()
                .AsQueryable();

            // A term is used either as a date or as text, never both. A term that
            // DateTime.TryParse accepts under the current culture keeps only the repairs created
            // on that calendar day. Any other term, such as "brake", is matched as a substring.
            if (!string.IsNullOrWhiteSpace(queryParameters.SearchTerm))
            {
                // Both the term and each searched column are lowered, so "Brake" and "BRAKE" find
                // the same rows.
                var searchTerm = queryParameters.SearchTerm.Trim().ToLower();
                if (DateTime.TryParse(searchTerm, out DateTime parsedDate))
                {
                    query = query.Where(c => c.repair.created_at.HasValue && c.repair.created_at.Value.Date == parsedDate.Date);
                }
                else
                {
                    // Each column is null-checked before Contains. Only the trip and repair
                    // reference ids, complaint, repair name, the assigned user's first and last
                    // name, and the creator's first name are searched.
                    query = query.Where(c =>
                        (c.trip.trip_refid != null && c.trip.trip_refid.ToLower().Contains(searchTerm)) ||
                        (c.repair.repair_refid != null && c.repair.repair_refid.ToLower().Contains(searchTerm)) ||
                        (c.repair.complaint != null && c.repair.complaint.ToLower().Contains(searchTerm)) ||
                        (c.repair.repair_name != null && c.repair.repair_name.ToLower().Contains(searchTerm)) ||
                        (c.user.firstname != null && c.user.firstname.ToLower().Contains(searchTerm)) ||
                        (c.user.lastname != null && c.user.lastname.ToLower().Contains(searchTerm)) ||
                        (c.createdByUser.firstname != null && c.createdByUser.firstname.ToLower().Contains(searchTerm)));
                }
            }

            // SortBy is trimmed and lowered, so " Repair_Name " selects the repair_name arm. An
            // unrecognised value falls back to repair_Id in the requested direction.
            if (!string.IsNullOrWhiteSpace(queryParameters.SortBy))
            {
                var sortBy = queryParameters.SortBy.Trim().ToLower();
                var sortDescending = queryParameters.SortDescending;
                query = sortBy switch
                {
                    "repair_refid" => sortDescending ? query.OrderByDescending(c => c.repair.repair_refid) : query.OrderBy(c => c.repair.repair_refid),
                    "type_of_repair" => sortDescending ? query.OrderByDescending(c => c.repair.type_of_repair) : query.OrderBy(c => c.repair.type_of_repair),
                    "trip_refid" => sortDescending ? query.OrderByDescending(c => c.trip.trip_refid) : query.OrderBy(c => c.trip.trip_refid),
                    "inspection_refid" => sortDescending ? query.OrderByDescending(c => c.insp.inspection_refid) : query.OrderBy(c => c.insp.inspection_refid),
                    "repair_name" => sortDescending ? query.OrderByDescending(c => c.repair.repair_name) : query.OrderBy(c => c.repair.repair_name),
                    "complaint" => sortDescending ? query.OrderByDescending(c => c.repair.complaint) : query.OrderBy(c => c.repair.complaint),
                    "repair_startdate" => sortDescending ? query.OrderByDescending(c => c.repair.repair_startdate) : query.OrderBy(c => c.repair.repair_startdate),
                    "repair_enddate" => sortDescending ? query.OrderByDescending(c => c.repair.repair_enddate) : query.OrderBy(c => c.repair.repair_enddate),
                    "repair_status" => sortDescending ? query.OrderByDescending(c => c.repair.repair_status) : query.OrderBy(c => c.repair.repair_status),
                    _ => sortDescending ? query.OrderByDescending(c => c.repair.repair_Id) : query.OrderBy(c => c.repair.repair_Id)
                };
            }
            else
            {
                // With no SortBy, the highest repair_Id comes first, which gives Skip and Take a
                // fixed order to page over.
                query = query.OrderByDescending(c => c.repair.repair_Id);
            }

            // The count is taken after filtering but before Skip and Take, so it covers every
            // matching row and not just one page.
            var totalCount = await query.CountAsync();

            // The projection stays part of the query until ToListAsync runs. Empty or null image
            // paths become null rather than a bare baseUrl. Enum statuses without a listed text
            // fall back to the enum name. type_of_repair 1 reads "Normal", 2 reads "Inspection
            // Service", and any other number is shown as its digits. A null created_by becomes 0.
            var result = query.Select(c => new Repair_GetAll
            {
                Inspec_Id = c.repair.Inspec_Id,
                vehicle_Id = c.vehicle.vc_id,
                inspection_refid = c.insp.inspection_refid,
                trip_refid = c.trip.trip_refid,
                trip_title = c.trip.trip_name,
                vehicle_refid = c.vehicle.vc_refid,
                vehicle_name = c.vehicle.vehicle_name,
                vehicle_image = string.IsNullOrEmpty(c.vehicle.vehicle_image) ? null : $"{baseUrl}{c.vehicle.vehicle_image}",
                service_managername = c.user.firstname,
                service_managerimage = string.IsNullOrEmpty(c.user.profile_Image) ? null : $"{baseUrl}{c.user.profile_Image}",
                created_by = c.repair.created_by ?? 0,
                created_by_name = c.createdByUser.firstname,
                created_by_image = string.IsNullOrEmpty(c.createdByUser.profile_Image) ? null : $"{baseUrl}{c.createdByUser.profile_Image}",
                created_by_address = c.createdByUser.address,
                InspectionStatus = c.insp.inspection_status.HasValue
                    ? (c.insp.inspection_status.Value == InspectionStatus.ToDo ? "To Do"
                        : c.insp.inspection_status.Value == InspectionStatus.InProgress ? "In Progress"
                        : c.insp.inspection_status.Value == InspectionStatus.Completed ? "Completed"
                        : c.insp.inspection_status.Value.ToString())
                    : null,
                status = c.insp.vehicleonroad_status.HasValue
                    ? (c.insp.vehicleonroad_status.Value == VehicleOnroadStatus.NoIssues ? "no issues"
                        : c.insp.vehicleonroad_status.Value == VehicleOnroadStatus.Major ? "major"
                        : c.insp.vehicleonroad_status.Value == VehicleOnroadStatus.Minor ? "minor"
                        : c.insp.vehicleonroad_status.Value.ToString())
                    : null,
                Repair_System = new Repair_all
                {
                    repair_Id = c.repair.repair_Id,
                    repair_refid = c.repair.repair_refid,
                    repair_name = c.repair.repair_name,
                    complaint = c.repair.complaint,
                    components = c.repair.components,
                    completed_message = c.repair.completed_message,
                    type_of_repair = c.repair.type_of_repair.HasValue
                        ? (c.repair.type_of_repair.Value == 1 ? "Normal"
                            : c.repair.type_of_repair.Value == 2 ? "Inspection Service"
                            : c.repair.type_of_repair.Value.ToString())
                        : null,
                    repair_enddate = c.repair.repair_enddate,
                    repair_startdate = c.repair.repair_startdate,
                    repair_status = c.repair.repair_status.HasValue
                        ? (c.repair.repair_status.Value == RepairStatus.pending ? "Initiated"
                            : c.repair.repair_status.Value == RepairStatus.serviceInprogress ? "In Progress"
                            : c.repair.repair_status.Value == RepairStatus.partsOrdered ? "Parts Ordered"
                            : c.repair.repair_status.Value == RepairStatus.repairReceived ? "Parts Received"
                            : c.repair.repair_status.Value == RepairStatus.serviceCompleted ? "Completed"
                            : c.repair.repair_status.Value.ToString())
                        : null
                }
            });

            // A PageSize of -1 returns every row. Otherwise PageNumber is 1-based: page 3 with
            // size 10 skips (3 - 1) * 10 = 20 rows and takes the next 10.
            List<Repair_GetAll> repairs = queryParameters.PageSize == -1
                ? await result.ToListAsync()
                : await result.Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize).Take(queryParameters.PageSize).ToListAsync();

            // The list holds at most PageSize rows, while totalCount is the unpaged count.
            return (repairs, totalCount);
        }
    }
}
