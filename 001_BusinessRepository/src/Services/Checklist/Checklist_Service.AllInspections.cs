/*
 * Returns one page of a tenant's inspections for a dashboard list, together with the total number
 * of rows that passed the search. It finds the tenant's database through the company's domain name
 * and joins inspections to their user, vehicle and optional trip. The whole joined set is then
 * loaded, and the search, sort and paging run in memory. Each row on the page has its stored
 * ck_json checklist document parsed into per-checklist answer counts and a completion flag. Stored
 * status enums become display labels, and stored image paths get `baseUrl` put in front of them.
 */
using BusinessRepository.IServices.IChecklist;
using BusinessRepository.Utilities.Gateways.Gateways.Stripe;
using DataLayer;
using System;
using BCrypt.Net;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using DataLayer.Filter;
using MailKit.Net.Smtp;
using MimeKit;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Child.Chk;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Master.Roles;
using DataLayer.Models.Response.Checklist;
using DataLayer.Models.Response.Compliant;
using DataLayer.Models.Response.Company;
using DataLayer.Models.Response.Inspection;
using DataLayer.Models.Response.Schedule;
using DataLayer.Models.Response.Trip;
using DataLayer.Models.Response.User;
using DataLayer.Models.Response.Utils;
using DataLayer.Models.Response.Vehicle;
using DataLayer.Models.Response.Vendors;
using DataLayer.Utilities;
using DataLayer.Utilities.PollyPolicies;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.EntityFrameworkCore;
using Stripe;
using Microsoft.AspNetCore.SignalR;
using FirebaseAdmin.Messaging;
using System.IO.Compression;
using BusinessRepository.JWT;
using DataLayer.Master;
using System.Collections.Concurrent;
using DataLayer.Models;
using Microsoft.AspNetCore.Http;
using DataLayer.Models.Enum;
using Newtonsoft.Json;
using DataLayer.Utilities.Faillog;
using DataLayer.Utilities.Helpers;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Routing;
using MySqlConnector;
using Stripe.FinancialConnections;
using BusinessRepository.Services.Notification;
using BusinessRepository.Services.Utils;
using DataLayer.Models.Master.Vehicle;
using DataLayer.Models.Response.Location;
using DataLayer.Models.Response.TrailerInspection;
using DataLayer.Models.Response.Trailer;
using Microsoft.VisualBasic;
using Microsoft.EntityFrameworkCore.Migrations;
using System.Runtime.Intrinsics.Arm;
using DataLayer.Models.Master.WorkNumber;
using DataLayer.Models.Response.PM;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using DataLayer.Models.Master;
using System.Text.Json;
using DataLayer.Dtos.Response.User;
using DataLayer.Dtos.Request.Notification;
using DataLayer.Models.Dtos.Request.DVIRs;
using DataLayer.Dtos.Request.Master.Chk;
using DataLayer.Models.Request.Audit;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using DataLayer.Models.Request.Inspections.Rectify;
using DataLayer.Models.Request.Admin.User;
using DataLayer.Models.Request.Checklist;
using DataLayer.Models.Child.Storage;
using System.Linq.Dynamic.Core;
using DataLayer.Models.Dtos.Response.Chk;
using DataLayer.Models.Response.Inspections;
using DataLayer.Models.Response.Report;
using System.ComponentModel.Design;
using System.Linq.Expressions;
using DataLayer.Models.Master.Chk;
using DataLayer.Models.Response.Reminder;
using DataLayer.Models.Child.Report;
using DataLayer.Models.Request.Reports.Log;
using DataLayer.Models.Request.Reports.Audit;
using DataLayer.Utilities.Helpers.Master;
using Microsoft.AspNetCore.Http.Features;
using System.Net.Http.Headers;
using DataLayer.Models.Response.Storage;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization;
using DataLayer.Models.Response.Appointment;
using BusinessRepository.CustomeMapper.Repository;
using DataLayer.Models.Dtos.Response.Schedule;
using DataLayer.Models.Mappers;
using DataLayer.Models.Request.Checklist.Master;
using DataLayer.Models.Master.Vehicle.Rectify;
using BusinessRepository.CustomeMapper.Response;
using DataLayer.Models.Response.Settings;
using DataLayer.Models.Response.Preference;
using DataLayer.Models.Response.Settings.Checklist;
using Microsoft.EntityFrameworkCore.Storage;
using DataLayer.Models.Response.Product;
using System.Collections.Specialized;
using static System.Collections.Specialized.BitVector32;
using BusinessRepository.Mapper;
using DataLayer.Models.Dtos;
using DataLayer.Models.Response.Export;
using DataLayer.Models.Response.Fleet.Insights;
using DataLayer.Models.Child.Utils.Flag;
using DataLayer.Models.Filters;
using DataLayer.Models.Dtos.Response.Vehicle;
using DataLayer.Models.Dtos.Request.Report;
using DataLayer.Models.Request.Fleet.Insights;

namespace BusinessRepository.Services.Checklist
{
    public partial class Checklist_Service: IChecklist_Service
    {
        public async Task<(List<inspectionList> Data, int TotalCount)> GetAllInspectionNew(QueryParameters queryParameters, string domainname)
        {
            // The master list of vehicle types is loaded once before the loop, so the type-name
            // lookup for each row does not need another database query.
            var vehicle_types = await _truckDbContext.vehicle_types.AsQueryable().Select(vt=> new { vt.id, vt.type_name }).ToListAsync();

            // The tenant is found by the stored domain name, which is the incoming name with
            // ".mom" added, so "fleet" is looked up as "fleet.mom".
            var companyName = $"{domainname}.mom";

            var Company = await _truckDbContext.company.Where(c => c.domain_name == companyName).Select(c => new { c.connection_string }).FirstOrDefaultAsync();

            // An unknown domain throws KeyNotFoundException instead of returning an empty page.
            if (Company == null)
                throw new KeyNotFoundException("Company not found");

            // A context for this tenant is built from the company's connection string, and the
            // `using` declaration disposes it when the method returns.
            using var childDbContext = _childDbContextFactory.CreateDbContext(Company.connection_string);

            // Users and vehicles are inner joins, so an inspection with no matching user_id or
            // vc_id is dropped. Trips are a left join through GroupJoin plus DefaultIfEmpty, so
            // `trip` is null when trip_id matches no trip.
            var query = childDbContext.Inspection_Creations
                .Join(
                    childDbContext.user_creations,
                    inspection => inspection.user_id,
                    user => user.user_id,
                    (inspection, user) => new { inspection, user }
                )
                .Join(
                    childDbContext.vehicle_creations,
                    inspectionUser => inspectionUser.inspection.vc_id,
                    vehicle => vehicle.vc_id,
                    (inspectionUser, vehicle) => new { inspectionUser.inspection, inspectionUser.user, vehicle }
                )
                .GroupJoin(
                    childDbContext.Trip_Creations,
                    inspectionVehicleUser => inspectionVehicleUser.inspection.trip_id,
                    trip => trip.trip_id,
                    (inspectionVehicleUser, trips) => new { inspectionVehicleUser.inspection, inspectionVehicleUser.user, inspectionVehicleUser.vehicle, trips }
                )
                .SelectMany(
                    x => x.trips.DefaultIfEmpty(),
                    (inspectionVehicleUser, trip) => new { inspectionVehicleUser.inspection, inspectionVehicleUser.user, inspectionVehicleUser.vehicle, trip, InspectionDate = inspectionVehicleUser.inspection.inspection_date }
                );

            // The full joined result is loaded here, so the search, the sort and the paging below
            // all run over in-memory lists.
            var data = await query.ToListAsync();

            if (!string.IsNullOrWhiteSpace(queryParameters.SearchTerm))
            {
                // The search term is trimmed and lowercased. Reference id and vehicle name match
                // on a substring, but the driver's first name must equal the term exactly,
                // ignoring case. For example, "jo" finds vehicle "Jones Truck" but not driver
                // "John".
                var searchTerm = queryParameters.SearchTerm.Trim().ToLower();
                data = data.Where(c => c.inspection.inspection_refid.ToLower().Contains(searchTerm) || c.vehicle.vehicle_name.ToLower().Contains(searchTerm) || c.user.firstname.ToLower() == searchTerm).ToList();
            }

            // SortBy is trimmed and lowercased first, so " Vehicle_Name " selects the vehicle-name
            // case. A null or unknown value falls through to the default.
            switch (queryParameters.SortBy?.Trim().ToLower())
            {
                case "inspection_refid":
                    data = queryParameters.SortDescending ? data.OrderByDescending(c => c.inspection.inspection_refid).ToList() : data.OrderBy(c => c.inspection.inspection_refid).ToList();
                    break;

                case "vehicle_name":
                    data = queryParameters.SortDescending ? data.OrderByDescending(c => c.vehicle.vehicle_name).ToList() : data.OrderBy(c => c.vehicle.vehicle_name).ToList();
                    break;

                case "firstname":
                    data = queryParameters.SortDescending ? data.OrderByDescending(c => c.user.firstname).ToList() : data.OrderBy(c => c.user.firstname).ToList();
                    break;

                case "inspection_date":
                    data = queryParameters.SortDescending ? data.OrderByDescending(c => c.InspectionDate).ToList() : data.OrderBy(c => c.InspectionDate).ToList();
                    break;

                case "inspection_status":
                    // When a row has no trip, its key here is null, and the default comparer puts
                    // those rows first when ascending and last when descending.
                    data = queryParameters.SortDescending ? data.OrderByDescending(c => c.trip?.inspection_status).ToList() : data.OrderBy(c => c.trip?.inspection_status).ToList();
                    break;

                case "vehicleonroad_status":
                    data = queryParameters.SortDescending ? data.OrderByDescending(c => c.inspection.vehicleonroad_status).ToList() : data.OrderBy(c => c.inspection.vehicleonroad_status).ToList();
                    break;

                default:
                    // With no recognized sort column, rows are shown newest first by inspection
                    // id.
                    data = data.OrderByDescending(c => c.inspection.Inspec_Id).ToList();
                    break;
            }

            // PageNumber is 1-based. For PageNumber 3 and PageSize 10, 20 rows are skipped and 10
            // are taken. A page past the end gives an empty list.
            var pagedData = data.Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize).Take(queryParameters.PageSize).ToList();
            // The count is taken after the search filter but before paging, so it is the total of
            // matching rows, not the size of this page.
            var count = data.Count;

            var results = new List<inspectionList>();

            foreach (var item in pagedData)
            {

                // The type name is null when the vehicle's type id has no entry in the master
                // list.
                var vehType = vehicle_types.FirstOrDefault(vt => vt.id == item.vehicle.vehicle_typeid)?.type_name;

                // Both branches map the inspection status pending, inprogress and completed to "To
                // Do", "In Progress" and "Completed", and any other value to its enum name. The
                // on-road status no_issues, defected and minor becomes "No Issues", "Major" and
                // "Minor". A null status stays null, and an empty image or signature path becomes
                // null instead of a bare baseUrl.
                if (item.inspection != null)
                {
                    // ck_json holds a list of checklist entries. Entries that share a ck_id are
                    // merged into one counter record, so a checklist that appears twice has its
                    // answers added together.
                    var inspections = JsonConvert.DeserializeObject<InspectionJson>(item.inspection.ck_json);

                    var uniqueCks = new Dictionary<int, InspectionDto_Dash>();

                    foreach (var chk in inspections.Inspection)
                    {
                        // A new record starts with all counts at zero and as complete. Any
                        // incomplete item, blank answer or incomplete sub-item found later turns
                        // the flag off for good.
                        if (!uniqueCks.ContainsKey(chk.ck_id))
                        {
                            uniqueCks[chk.ck_id] = new InspectionDto_Dash
                            {
                                inspection_refid = item.inspection.inspection_refid,
                                ck_id = chk.ck_id,
                                NoIssuesCount = 0,
                                MajorCount = 0,
                                MinorCount = 0,
                                EmptyAnswerCount = 0,
                                checklist_completed = true
                            };
                        }

                        // The record is taken from the dictionary so that the updates below change
                        // the shared entry for this ck_id.
                        var currentck = uniqueCks[chk.ck_id];

                        foreach (var itemx in chk.items)
                        {

                            // An item not marked complete makes the whole checklist incomplete,
                            // even if every one of its sub-items is answered.
                            if (!itemx.item_completed)
                            {
                                currentck.checklist_completed = false;
                            }


                            foreach (var subitem in itemx.subitem)
                            {
                                // A blank or whitespace answer is counted in no bucket and only
                                // marks the checklist incomplete.
                                if (string.IsNullOrWhiteSpace(subitem.answer))
                                {
                                    currentck.checklist_completed = false;
                                }
                                else
                                {
                                    // Answer codes go into buckets as follows: "-1" is an empty
                                    // answer, "0" means no issues, "1" is minor and "2" is major.
                                    // Any other text is ignored. For example, the answers "0",
                                    // "2", "-1" and "x" give NoIssues 1, Major 1, Empty 1 and
                                    // Minor 0.
                                    var answer = subitem.answer.ToLower();
                                    switch (answer)
                                    {
                                        case "-1": currentck.EmptyAnswerCount++; break;
                                        case "0": currentck.NoIssuesCount++; break;
                                        case "1": currentck.MinorCount++; break;
                                        case "2": currentck.MajorCount++; break;
                                    }
                                }

                                // A sub-item's own complete flag is checked apart from its answer,
                                // so an answered sub-item that is not flagged complete still marks
                                // the checklist incomplete.
                                if (!subitem.subitem_complete)
                                {
                                    currentck.checklist_completed = false;
                                }
                            }
                        }
                    }

                    // Final list
                    results.Add(
                        new inspectionList
                        {
                            Trip_Id = item.trip?.trip_refid,
                            Comments = item.trip?.trip_description,
                            Vehicle = new VehicleDetails
                            {
                                vc_id = item.vehicle.vc_id,
                                vc_refid = item.vehicle.vc_refid,
                                vehicle_name = item.vehicle.vehicle_name,
                                vehicle_image = string.IsNullOrEmpty(item.vehicle.vehicle_image) ? null : baseUrl + item.vehicle.vehicle_image,
                                vin_number = item.vehicle.vin_number,
                                vehical_number = item.vehicle.license_plate,
                                vehicle_description = item.vehicle.vehicle_description,
                                year = item.vehicle.year,
                                model = item.vehicle.model,
                                make = item.vehicle.make,
                                vehical_typeid = item.vehicle.vehicle_typeid,
                                vehical_typename = vehType,
                            },      
                            Driver = item.user.firstname,
                            Driver_signatureImage = string.IsNullOrEmpty(item.user.profile_signature) ? null : baseUrl + item.user.profile_signature,
                            Inspection_Status = item.inspection.inspection_status != null ? (item.inspection.inspection_status.Value == InspectionStatus.pending ? "To Do" : (item.inspection.inspection_status.Value == InspectionStatus.inprogress ? "In Progress" : (item.inspection.inspection_status.Value == InspectionStatus.completed ? "Completed" : item.inspection.inspection_status.Value.ToString()))) : null,
                            Status = item.inspection.vehicleonroad_status != null ? (item.inspection.vehicleonroad_status.Value == VehicleOnroadStatus.no_issues ? "No Issues" : (item.inspection.vehicleonroad_status.Value == VehicleOnroadStatus.defected ? "Major" : (item.inspection.vehicleonroad_status.Value == VehicleOnroadStatus.minor ? "Minor" : item.inspection.vehicleonroad_status.Value.ToString()))) : null,
                            InspectionCounts = uniqueCks.Values.ToList(),
                            Insp_Id = item.inspection.Inspec_Id,
                            Inspection_refid = item.inspection.inspection_refid,
                            Inspection_Date = item.InspectionDate??DateTime.MinValue,

                        }
                    );

                }
                else
                {
                    // This branch is used when the joined row carries no inspection. It reports an
                    // empty counts list and the default DateTime, while the parsed branch uses the
                    // stored date or DateTime.MinValue when that date is null.
                    results.Add(
                       new inspectionList
                       {
                           Trip_Id = item.trip.trip_refid,
                           Comments = item.trip.trip_description,
                           Vehicle = new VehicleDetails
                           {
                               vc_id = item.vehicle.vc_id,
                               vc_refid = item.vehicle.vc_refid,
                               vehicle_name = item.vehicle.vehicle_name,
                               vehicle_image = string.IsNullOrEmpty(item.vehicle.vehicle_image) ? null : baseUrl + item.vehicle.vehicle_image,
                               vin_number = item.vehicle.vin_number,
                               vehical_number = item.vehicle.license_plate,
                               vehicle_description = item.vehicle.vehicle_description,
                               year = item.vehicle.year,
                               model = item.vehicle.model,
                               make = item.vehicle.make,
                               vehical_typeid = item.vehicle.vehicle_typeid,
                               vehical_typename = vehType,
                               
                           },
                           Driver = item.user.firstname,
                           Driver_signatureImage = string.IsNullOrEmpty(item.user.profile_signature) ? null : baseUrl + item.user.profile_signature,
                           Inspection_Status = item.inspection.inspection_status != null ? (item.inspection.inspection_status.Value == InspectionStatus.pending ? "To Do" : (item.inspection.inspection_status.Value == InspectionStatus.inprogress ? "In Progress" : (item.inspection.inspection_status.Value == InspectionStatus.completed ? "Completed" : item.inspection.inspection_status.Value.ToString()))) : null,
                           Status = item.inspection.vehicleonroad_status != null ? (item.inspection.vehicleonroad_status.Value == VehicleOnroadStatus.no_issues ? "No Issues" : (item.inspection.vehicleonroad_status.Value == VehicleOnroadStatus.defected ? "Major" : (item.inspection.vehicleonroad_status.Value == VehicleOnroadStatus.minor ? "Minor" : item.inspection.vehicleonroad_status.Value.ToString()))) : null,
                           InspectionCounts = new List<InspectionDto_Dash>(),
                           Insp_Id = item.inspection.Inspec_Id,
                           Inspection_refid = item.inspection.inspection_refid,
                           Inspection_Date = default(DateTime),

                       }
                   );
                }


            }



            // The tuple holds only the current page of mapped rows, together with the filtered
            // total used for paging.
            return (results, count);
        }

    }
}
