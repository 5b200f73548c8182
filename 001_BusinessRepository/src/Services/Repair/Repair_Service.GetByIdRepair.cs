/*
 * Builds the detail view of one repair in the tenant database that the domain selects. One joined
 * query covers the repair, its inspection, the inspection's trip, that trip's vehicle and the
 * repair's user. From these it fills a response with vehicle and manager details, readable status
 * labels and URLs built from baseUrl. The repair's component rows are then attached. The
 * inspection's checklist JSON is walked to count completed answers by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using MySqlConnector;
using Newtonsoft.Json;
using MimeKit;
using MailKit.Net.Smtp;
using BusinessRepository.IServices.IRepair;
using BusinessRepository.Services.MasterContext;
using DataLayer;
using DataLayer.Enums;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Master.User;
using DataLayer.Models.Request;
using DataLayer.Models.Request.Clients;
using DataLayer.Models.Request.email;
using DataLayer.Models.Request.HR.Employee;
using DataLayer.Models.Request.HR.EmployeeBenefits;
using DataLayer.Models.Request.HR.EmployeeExperience;
using DataLayer.Models.Request.ManageDriver;
using DataLayer.Models.Request.ManagementStructure;
using DataLayer.Models.Request.Trip;
using DataLayer.Models.Response;
using DataLayer.Models.Response.Branch;
using DataLayer.Models.Response.Business_Location;
using DataLayer.Models.Response.Business_Locationcontroll;
using DataLayer.Models.Response.Channel;
using DataLayer.Models.Response.Clients;
using DataLayer.Models.Response.companyContext;
using DataLayer.Models.Response.corporater;
using DataLayer.Models.Response.CorporateSavedSearch;
using DataLayer.Models.Response.Drivers;
using DataLayer.Models.Response.External;
using DataLayer.Models.Response.FuelTracking;
using DataLayer.Models.Response.Fuelvendors;
using DataLayer.Models.Response.HR.Employee;
using DataLayer.Models.Response.HR.EmployeeBenefits;
using DataLayer.Models.Response.HR.EmployeeExperience;
using DataLayer.Models.Response.HR.EmployeeLeave;
using DataLayer.Models.Response.ManageRoles;
using DataLayer.Models.Response.OrderDispatchManagement;
using DataLayer.Models.Response.Sales;
using DataLayer.Models.Response.ManageTrips;
using DataLayer.Models.Response.Notifications;
using DataLayer.Models.Response.Orders_Management;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Child.User;
using DataLayer.Models.Response.Repair;
using DataLayer.Models.Enum;

namespace BusinessRepository.Services.Repair
{
    public partial class Repair_Service : IRepair_service
    {
        /// <summary>
        /// Returns null when no row matches the id, including when any joined inspection, trip,
        /// vehicle or user is missing. It throws KeyNotFoundException only when the company is
        /// unknown.
        /// </summary>
        public async Task<Repair_GetById> GetBy_Id_Repair(int repair_id, string domainname, string baseUrl)
        {
            var companyName = domainname + ".mom";
            var company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();
            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            using (var childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string))
            {
                // All of these are inner joins. A repair shows up only if its inspection has a
                // trip and that trip's vehicle exists. The vehicle is reached through the trip,
                // not through the inspection.
                var query = (from repair in childDbContext.repair_Systems
                             join insp in childDbContext.Inspection_Creations
                             on repair.Inspec_Id equals insp.Inspec_Id
                             join trip in childDbContext.Trip_Creations
                                 on insp.trip_id equals trip.trip_id
                             join vehicle in childDbContext.vehicle_creations
                                 on trip.vc_id equals vehicle.vc_id
                             join user in childDbContext.user_creations
                                 on repair.user_id equals user.user_id
                             select new { repair, insp, trip, vehicle, user }).Distinct().AsQueryable();

                // Filtering by repair_Id after Distinct still yields at most one row per joined
                // combination. FirstOrDefaultAsync takes the first of them.
                var repairSystem = await query
                                          .Where(c => c.repair.repair_Id == repair_id)
                                          .Select(c => new Repair_GetById
                                          {
                                              Inspec_Id = c.repair.Inspec_Id,
                                              repair_refid = c.repair.repair_refid,
                                              vehicle_Id = c.vehicle.vc_id,
                                              inspection_refid = c.insp.inspection_refid,
                                              vehicle_refid = c.vehicle.vc_refid,
                                              vehicle_number = c.vehicle.license_plate,
                                              vehicle_name = c.vehicle.vehicle_name,
                                              vehicle_image = string.IsNullOrEmpty(c.vehicle.vehicle_image) ? null : $"{baseUrl}{c.vehicle.vehicle_image}",
                                              service_managername = c.user.firstname,
                                              service_managerimage = string.IsNullOrEmpty(c.user.profile_Image) ? null : $"{baseUrl}{c.user.profile_Image}",
                                              service_managersignature = string.IsNullOrEmpty(c.user.profile_signature) ? null : $"{baseUrl}{c.user.profile_signature}",
                                              InspectionStatus = c.insp.inspection_status.HasValue
                                                          ? (c.insp.inspection_status.Value == InspectionStatus.ToDo ? "To Do" :
                                                             c.insp.inspection_status.Value == InspectionStatus.InProgress ? "In Progress" :
                                                             c.insp.inspection_status.Value == InspectionStatus.Completed ? "Completed" :
                                                             c.insp.inspection_status.Value.ToString())
                                                          : null,
                                              status = c.insp.vehicleonroad_status.HasValue
                                                   ? (c.insp.vehicleonroad_status.Value == VehicleOnroadStatus.NoIssues ? "No Issues" :
                                                      c.insp.vehicleonroad_status.Value == VehicleOnroadStatus.Major ? "Major" :
                                                      c.insp.vehicleonroad_status.Value == VehicleOnroadStatus.Minor ? "Minor" :
                                                      c.insp.vehicleonroad_status.Value.ToString())
                                                   : null,
                                              repair_name = c.repair.repair_name,
                                              repair_description = c.repair.complaint,
                                              repair_status = c.repair.repair_status,
                                              repair_startdate = c.repair.repair_startdate,
                                              repair_enddate = c.repair.repair_enddate,
                                              is_acknowledged = c.repair.is_acknowledged,
                                              completed_message = c.repair.completed_message
                                          }).FirstOrDefaultAsync();

                // Components and answer counts are added only for a found repair. Otherwise the
                // method returns null.
                if (repairSystem != null)
                {
                    // Every component row with this repair_id is attached as it is stored, without
                    // projection.
                    var components = await childDbContext.repair_Components
                        .Where(p => p.repair_id == repair_id)
                        .ToListAsync();

                    repairSystem.repairComponents = components;
                    // The checklist JSON is read by a separate query, using the Inspec_Id returned
                    // in the projection.
                    var ckJson = await childDbContext.Inspection_Creations.Where(i => i.Inspec_Id == repairSystem.Inspec_Id).Select(i => i.ck_json).FirstOrDefaultAsync();
                    if (ckJson != null)
                    {
                        // The JSON is read dynamically and must contain an "inspection" array.
                        // Each element has "items", and each of those has "subitem" entries with
                        // "subitem_complete" and "answer" fields.
                        dynamic inspection = JsonConvert.DeserializeObject<dynamic>(ckJson);
                        if (inspection != null)
                        {
                            // These four tallies are the only output of the walk. Answers other
                            // than "-1" to "2" are counted nowhere.
                            int noissue = 0, minor = 0, major = 0, empty = 0;
                            foreach (var item in inspection.inspection)
                            {

                                foreach (var section in item.items)
                                {
                                    foreach (var subitem in section.subitem)
                                    {
                                        // A subitem counts only when subitem_complete is present
                                        // and true, so unfinished or unflagged entries are
                                        // ignored.
                                        if (subitem.subitem_complete != null && (bool)subitem.subitem_complete)
                                        {
                                            // The answers are compared as strings. "-1" counts as
                                            // empty, "0" as no issue, "1" as minor and "2" as
                                            // major. For example, answers "0", "2", "2" on three
                                            // completed subitems give NoIssues 1 and Major 2.
                                            if (subitem.answer == "-1")
                                                empty++;

                                            if (subitem.answer == "0")
                                                noissue++;

                                            if (subitem.answer == "1")
                                                minor++;

                                            if (subitem.answer == "2")
                                                major++;
                                        }
                                    }
                                }
                            }

                            // The counts are set only when the checklist JSON exists and parses.
                            // Otherwise they keep the response model's defaults.
                            repairSystem.NoIssuesCount = noissue;
                            repairSystem.MinorCount = minor;
                            repairSystem.MajorCount = major;
                            repairSystem.EmptyCount = empty;
                        }
                    }
                }
                else return null;

                return repairSystem;
            }
        }
    }
}
