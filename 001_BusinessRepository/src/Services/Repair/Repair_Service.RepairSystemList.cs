/*
 * Builds the paged repair list for one tenant. It finds the tenant's connection string in the
 * shared company table by the domain name plus ".mom", opens that tenant's context, and joins each
 * repair to its inspection, trip, vehicle, the inspection's assigned user and the repair's
 * creator. An optional search term narrows the rows either by creation date or by text across
 * several columns, and an optional sort key picks the order. The total is counted before paging.
 * Rows are then projected into response objects with absolute image URLs and readable status
 * labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using BusinessRepository.IServices.IRepair;
using DataLayer.Models.Enum;
using DataLayer.DbConn.CompanyConnDb;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Response.Driver;
using DataLayer.Models.Response.Inspection;
using DataLayer.Models.Response.Repair;
using DataLayer.Models.Response.Reports;
using DataLayer.Models.Response.Role_and_Authorizations;
using DataLayer.Models.Request.Paging;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace BusinessRepository.Services.Repair
{
    public partial class Repair_Service : IRepair_service
    {
        /// <summary>
        /// Returns the requested page together with the count of every row that passed the search,
        /// so the total stays correct whichever page is asked for. baseUrl is put in front of
        /// stored image paths.
        /// </summary>
        public async Task<(List<Repair_GetAll>, int)> GetRepairSystemAsync(string domainname, string baseUrl, Query_Parameters queryParameters)
        {
            // The tenant's company row is keyed by its domain with the ".mom" suffix added.
            string companyName = domainname + ".mom";
           
            var company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    c.connection_string
                }).FirstOrDefaultAsync();

            // An unknown domain ends the call with KeyNotFoundException before any tenant database
            // is opened.
            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            // The using declaration keeps this context alive until the method returns, which
            // covers every awaited query below.
            using var _context = _childDbContextFactory.CreateDbContext(company.connection_string);

            // The joins are inner and keyed by Inspec_Id, trip_id, vc_id and user_id, so a repair
            // whose inspection, trip, vehicle, assigned user or creator cannot be found is left
            // out entirely. The creator join matches repair.created_by against user_id, separately
            // from the join on the inspection's user_id. Distinct removes duplicate combined rows
            // before any search or sorting is added.
            var query = _context.repair_Systems
                .Join(_context.Inspection_Creations,
                    repair => repair.Inspec_Id,
                    insp => insp.Inspec_Id,
                    (repair, insp) => new
                    {
                        repair,
                        insp
                    })
                .Join(_context.Trip_Creations,
                    repairInsp => repairInsp.insp.trip_id,
                    trip => trip.trip_id,
                    (repairInsp, trip) =>
                    new
                    {
                        repair = repairInsp.repair,   // Repair_System
                        insp = repairInsp.insp,       // Inspection_Creation
                        trip = trip                   // Trip_Creation
                    })
                .Join(_context.vehicle_creations,
                    repairInspTrip => repairInspTrip.insp.vc_id,
                    vehicle => vehicle.vc_id,
                    (repairInspTrip, vehicle) => new
                    {
                        repair = repairInspTrip.repair,   
                        insp = repairInspTrip.insp,       
                        trip = repairInspTrip.trip,
                        vehicle = vehicle                  
                    })
                .Join(_context.user_creations,
                      repairInspTripVehicle => repairInspTripVehicle.insp.user_id,
                      user => user.user_id,
                      (repairInspTripVehicle, user) => new
                      {
                          repair = repairInspTripVehicle.repair,
                          insp = repairInspTripVehicle.insp,
                          trip = repairInspTripVehicle.trip,
                          vehicle = repairInspTripVehicle.vehicle,
                          user = user
                      })
                    .Join(_context.user_creations,
                      repairUser => repairUser.repair.created_by,
                      createdByUser => createdByUser.user_id,
                      (repairUser, createdByUser) => new
                      {
                          repair = repairUser.repair,
                          insp = repairUser.insp,
                          trip = repairUser.trip,
                          vehicle = repairUser.vehicle,
                          user = repairUser.user,
                          createdByUser = createdByUser
                      })
                 .Distinct()
                .AsQueryable();


            // Searching
            if (!string.IsNullOrWhiteSpace(queryParameters.SearchTerm))
            {
                // The term is trimmed and lowercased once here, and the text filter lowercases
                // each column as well. The match therefore ignores case: the search "brake " finds
                // a repair_name containing "Brake".
                var searchTerm = queryParameters.SearchTerm.Trim().ToLower();

                // Try parsing searchTerm as a date
                if (DateTime.TryParse(searchTerm, out var parsedDate))
                {
                    // When the whole term parses as a date, only the date part of created_at is
                    // compared. Any repair created on that day matches, repairs with no created_at
                    // are excluded, and the text columns are not searched.
                    query = query.Where(c => c.repair.created_at.HasValue && c.repair.created_at.Value.Date == parsedDate.Date);
                }
                else
                {
                    // Otherwise a row matches when any of these seven columns contains the term.
                    // Each column is checked for null first, so a null column simply fails to
                    // match. The creator is matched on first name only, while the assigned user is
                    // matched on both names.
                    query = query.Where(c =>
                               (c.trip.trip_refid != null && c.trip.trip_refid.ToLower().Contains(searchTerm)) ||
                               (c.repair.repair_refid != null && c.repair.repair_refid.ToLower().Contains(searchTerm)) ||
                               (c.repair.complaint != null && c.repair.complaint.ToLower().Contains(searchTerm)) ||
                               (c.repair.repair_name != null && c.repair.repair_name.ToLower().Contains(searchTerm)) ||
                               (c.user.firstname != null && c.user.firstname.ToLower().Contains(searchTerm)) ||
                               (c.user.lastname != null && c.user.lastname.ToLower().Contains(searchTerm)) ||
                               (c.createdByUser.firstname != null && c.createdByUser.firstname.ToLower().Contains(searchTerm))
                           );
                }
            }

            //Sorting
            if (!string.IsNullOrWhiteSpace(queryParameters.SortBy))
            {
                // The key is trimmed and lowercased, so sort names match regardless of case or
                // surrounding spaces.
                var sortBy = queryParameters.SortBy.Trim().ToLower();
                var isDescending = queryParameters.SortDescending;

                // Each known key maps to one column in the chosen direction. Any other key falls
                // back to repair_Id, so an unrecognised SortBy still gives a defined order instead
                // of an error.
                query = sortBy switch
                {
                    "repair_refid" => isDescending ? query.OrderByDescending(c => c.repair.repair_refid) : query.OrderBy(c => c.repair.repair_refid),
                    "type_of_repair" => isDescending ? query.OrderByDescending(c => c.repair.type_of_repair) : query.OrderBy(c => c.repair.type_of_repair),
                    "repair_startdate" => isDescending ? query.OrderByDescending(c => c.repair.repair_startdate) : query.OrderBy(c => c.repair.repair_startdate),
                    "repair_enddate" => isDescending ? query.OrderByDescending(c => c.repair.repair_enddate) : query.OrderBy(c => c.repair.repair_enddate),
                    "trip_refid" => isDescending ? query.OrderByDescending(c => c.trip.trip_refid) : query.OrderBy(c => c.trip.trip_refid),
                    "repair_name" => isDescending ? query.OrderByDescending(c => c.repair.repair_name) : query.OrderBy(c => c.repair.repair_name),
                    "complaint" => isDescending ? query.OrderByDescending(c => c.repair.complaint) : query.OrderBy(c => c.repair.complaint),
                    "inspection_refid" => isDescending ? query.OrderByDescending(c => c.insp.inspection_refid) : query.OrderBy(c => c.insp.inspection_refid),
                    "repair_status" => isDescending ? query.OrderByDescending(c => c.repair.repair_status) : query.OrderBy(c => c.repair.repair_status),
                    _ => isDescending ? query.OrderByDescending(c => c.repair.repair_Id) : query.OrderBy(c => c.repair.repair_Id)
                };
            }
            else           
            {           
                // Without a sort key, the newest repair id comes first.
                query = query.OrderByDescending(c => c.repair.repair_Id);            
            }

            // The count is taken after search and ordering are applied but before projection and
            // paging, so it is the number of matching rows across all pages.
            var totalRecords = await query.CountAsync();

            // The projection is composed on the query and runs in the same database call as the
            // page. Image fields get baseUrl in front, or null when the stored path is null or
            // empty. Enum statuses become labels, such as RepairStatus.partsOrdered to "Parts
            // Ordered"; any unlisted value falls back to its ToString text, and a missing value
            // gives null. A type_of_repair of 1 becomes "Normal" and 2 becomes "Inspection
            // Service".
            var queryResult = query.Select(c => new Repair_GetAll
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

                created_by = (c.repair.created_by) ?? 0,
                created_by_name = c.createdByUser.firstname,
                created_by_image = string.IsNullOrEmpty(c.createdByUser.profile_Image) ? null : $"{baseUrl}{c.createdByUser.profile_Image}",
                created_by_address = c.createdByUser.address,

                InspectionStatus = c.insp.inspection_status.HasValue
                            ? c.insp.inspection_status.Value == InspectionStatus.ToDo ? "To Do"
                            : c.insp.inspection_status.Value == InspectionStatus.InProgress ? "In Progress"
                            : c.insp.inspection_status.Value == InspectionStatus.Completed ? "Completed"
                            : c.insp.inspection_status.Value.ToString()
                            : null,
                status = c.insp.vehicleonroad_status.HasValue
                        ? c.insp.vehicleonroad_status.Value == VehicleOnroadStatus.NoIssues ? "no issues"
                        : c.insp.vehicleonroad_status.Value == VehicleOnroadStatus.Major ? "major"
                        : c.insp.vehicleonroad_status.Value == VehicleOnroadStatus.Minor ? "minor"
                        : c.insp.vehicleonroad_status.Value.ToString()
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
                ? c.repair.type_of_repair.Value == 1 ? "Normal" :
                  c.repair.type_of_repair.Value == 2 ? "Inspection Service" :
                  c.repair.type_of_repair.Value.ToString()
                : null,
                    repair_enddate = c.repair.repair_enddate,
                    repair_startdate = c.repair.repair_startdate,
                    repair_status = c.repair.repair_status.HasValue
         ? c.repair.repair_status.Value == RepairStatus.pending ? "Initiated" :
           c.repair.repair_status.Value == RepairStatus.serviceInprogress ? "In Progress" :
           c.repair.repair_status.Value == RepairStatus.partsOrdered ? "Parts Ordered" :
           c.repair.repair_status.Value == RepairStatus.repairReceived ? "Parts Received" :
           c.repair.repair_status.Value == RepairStatus.serviceCompleted ? "Completed" :
           c.repair.repair_status.Value.ToString()
         : null
                }
            });

            // A PageSize of -1 returns every matching row; any other size returns one page. For
            // example, PageNumber 2 with PageSize 25 skips 25 rows and takes the next 25.
            var repair_systems = queryParameters.PageSize == -1
                ? await queryResult.ToListAsync()
                : await queryResult
                    .Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize)
                    .Take(queryParameters.PageSize)
                    .ToListAsync();

            // The second value is the total before paging, not the length of the returned list.
            return (repair_systems, totalRecords);
        }
    }
}
