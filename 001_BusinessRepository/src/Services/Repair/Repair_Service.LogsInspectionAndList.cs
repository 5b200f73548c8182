/*
 * Reads repair data from the tenant database that the domain selects. Every method resolves the
 * tenant connection string from the master company table first. Repair_getLogByid returns a
 * repair's log steps. Repair_GetRepairByInspection lists a trip's inspections and links each to a
 * repair record for the same trip. Repair_Get returns one page of repairs joined to inspection,
 * trip, vehicle, driver and manager, plus the full matching count, and attaches each row's
 * inspection entity.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using DataLayer.Data;
using DataLayer.Context;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Response.Repair;
using BusinessRepository.IServices.IRepair;
using DataLayer.Mt.Repository.GenericInterface;
using Microsoft.AspNetCore.Http;
using System.Linq.Dynamic.Core;
using Microsoft.AspNetCore.Identity;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using BCrypt.Net;
using Quartz;
using Stripe;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.SignalR;
using DataLayer.Models.Request.Signalr;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Trip;
using DataLayer.Models.Response.Trip;
using System.Data.SqlTypes;
using DataLayer.Models.Response.Company_Notification;
using Microsoft.Extensions.Configuration;
using System.Security.Claims;
using MySqlConnector;
using FirebaseAdmin.Messaging;
using System.Net.Http.Headers;
using DataLayer.Models.Request.Vehicle;
using DataLayer.Models.Response.Vehicle;
using DataLayer.Models.Response.Inspection;
using DataLayer.Models.Response.User;
using MimeKit;
using MailKit.Net.Smtp;
using DataLayer.Models.Request.Inspection;
using System.Security.Cryptography;
using Project2_repo.Dtos;
using Microsoft.Extensions.Http;
using DataLayer.Models.Application;
using System.Net.Http;
using static BusinessRepository.Services.Repair.Repair_Service;
using System.Text.Json;
using DataLayer.Mt.Repository.Implementaion;
using DataLayer.Models.Response.Filter;
using DataLayer.Models.Request.ChatBot;

namespace BusinessRepository.Services.Repair
{
    public partial class Repair_Service : IRepair_service
    {
        /// <summary>
        /// Returns every log row whose repair_id matches, in the order the database gives them. An
        /// unknown repair yields an empty list.
        /// </summary>
        public async Task<List<Repair_Logs>> Repair_getLogByid(int repairid, string domainname)
        {
            var companyname = $"{domainname}.mom";
            var company = await _truckContext.company
                 .Where(c => c.domain_name == companyname)
                 .Select(c => new { c.connection_string })
                 .FirstOrDefaultAsync() ?? throw new KeyNotFoundException("Company not found");

            using var _dbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            var UserConfigg = await _dbContext.Repair_Logs
                .Where(uc => uc.repair_id == repairid).ToListAsync();

            return UserConfigg;
        }

        /// <summary>
        /// Despite the parameter name, tripId filters both inspections and repairs by trip. Each
        /// inspection gets at most one repair, matched on s2_inspection_id, and the two objects are
        /// cross-linked.
        /// </summary>
        public async Task<List<inspectionList_repair>> Repair_GetRepairByInspection(int tripId, string domainname)
        {
            var companyname = $"{domainname}.mom";
            var company = await _truckContext.company
                 .Where(c => c.domain_name == companyname)
                 .Select(c => new { c.connection_string })
                 .FirstOrDefaultAsync() ?? throw new KeyNotFoundException("Company not found");

            using var _dbContext = _childDbContextFactory.CreateDbContext(company.connection_string);
            // Only the id, repair status, idle run time and trip id of each inspection are loaded.
            var properties = await _dbContext.Inspection_Creation
                .Where(o => o.trip_id == tripId).Select(s => new inspectionList_repair
                {
                    id = s.id,
                    repair_status = s.repair_status,
                    idleRunTime = s.idleRunTime,
                    trip_id = s.trip_id,

                }).ToListAsync();
            var propertiess = await _dbContext.Repair_System
              .Where(o => o.trip_id == tripId)
              .Select(o => new Repair_GetAll
              {
                  s1_repair_at = o.s1_repair_at,
                  s1_repair_odometer = o.s1_repair_odometer,
                  s1_mechanic_comment = o.s1_mechanic_comment,
                  s1_repair_Indicator = o.s1_repair_Indicator,
                  s2_inspection_id = o.s2_inspection_id ?? 00,
                  s2_repair_cost = o.s2_repair_cost ?? 0,
                  s2_repair_manager_comment = o.s2_repair_manager_comment,
                  s2_repair_status = o.s2_repair_status ?? 0,
                  s2_repair_odometer = o.s2_repair_odometer,
                  user_id = o.user_id,
                  s3_repair_status = o.s3_repair_status,
                  s3_repair_manager_comment = o.s3_repair_manager_comment,


              }).ToListAsync();


            // Repairs are grouped by inspection id and the last one in query order wins. For
            // example, repairs A and B both pointing at inspection 5 leave only B mapped to 5.
            var inspectionMap = propertiess.GroupBy(d => d.s2_inspection_id).ToDictionary(g => g.Key, g => g.Last());
            var mergedList = properties
                .Select(inspection =>
                {
                    // Inspections without a matching repair are still returned, with repair_data
                    // left unset.
                    if (inspectionMap.TryGetValue(inspection.id, out var repairGetAll))
                    {
                        repairGetAll.inspection = inspection;
                        inspection.repair_data = repairGetAll;
                    }
                    return inspection;
                })
                .ToList();

            return mergedList;
        }






        /// <summary>
        /// Returns a page of repairs, newest id first, together with the total count of matching
        /// rows before paging.
        /// </summary>
        public async Task<(List<Repair_GetAll> Data, int TotalCount)> Repair_Get(CompanyRequest queryParameters, string domainname)
        {
            var companyname = $"{domainname}.mom";
            var company = await _truckContext.company
                 .Where(c => c.domain_name == companyname)
                 .Select(c => new { c.connection_string })
                 .FirstOrDefaultAsync() ?? throw new KeyNotFoundException("Company not found");

            using var _dbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            // These inner joins drop any repair whose inspection, trip, vehicle, driver or manager
            // row is missing. The driver comes from the trip and the manager from the repair's
            // user_id.
            var UserConfigg = _dbContext.Repair_System
                 .Join(_dbContext.Inspection_Creation,
          urc => urc.s2_inspection_id, uc => uc.id,
          (urc, uc) => new { urc, uc })
                 .Join(_dbContext.Trip_Creations.Where(a => a.driver_id != 0),
              comb => comb.uc.trip_id,
              tc => tc.id,
              (comb, tc) => new { comb.urc, comb.uc, tc })
               .Join(_dbContext.vehicle_creation,
              comb => comb.uc.vehicle_id,
              vc => vc.id,
              (comb, vc) => new { comb.urc, comb.uc, comb.tc, vc })
                .Join(_dbContext.User_Creation,
                   comb => comb.tc.driver_id,
                   driver => driver.id,
                   (comb, driver) => new { comb.urc, comb.tc, comb.uc, comb.vc, driver })
            .Join(_dbContext.User_Creation,
                comb => comb.urc.user_id,
                manager => manager.id,
                (comb, manager) => new { comb.urc, comb.tc, comb.uc, comb.vc, comb.driver, manager });


            var result = await UserConfigg.OrderByDescending(comb => comb.urc.id).Select(comb => new Repair_GetAll
            {
                id = comb.urc.id,
                inspection_id = comb.urc.s2_inspection_id ?? 0,
                s1_repair_odometer = comb.urc.s1_repair_odometer,
                s2_repair_odometer = comb.urc.s2_repair_odometer,
                gps_Lat = comb.uc.gps_Lat,
                gps_Log = comb.uc.gps_Log,
                defects = comb.urc.s1_repair_Indicator,
                vehicle_id = comb.uc.vehicle_id,
                user_id = comb.urc.user_id,
                s1_repair_at = comb.urc.s1_repair_at,
                s1_mechanic_comment = comb.urc.s1_mechanic_comment,
                s2_repair_manager_comment = comb.urc.s2_repair_manager_comment,
                vehicle_number = comb.vc.vehicle_number,
                TripNumber = comb.tc.TripNumber,
                Trip_id = comb.tc.id,
                inspection_status = comb.uc.inspection_status,
                inspection_time = comb.uc.inspection_time,
                repair_image = comb.uc.repair_image,
                updated_date = comb.uc.updated_date,
                driver_name = !string.IsNullOrEmpty(comb.driver.middle_name)
                ? Project2_repo.Dtos.Extensions.CustomExtensions.GetFullName(comb.driver.first_name, comb.driver.middle_name, comb.driver.last_name)
                : $"{comb.driver.first_name} {comb.driver.last_name}",
                manager_name = !string.IsNullOrEmpty(comb.manager.middle_name)
                ? Project2_repo.Dtos.Extensions.CustomExtensions.GetFullName(comb.manager.first_name, comb.manager.middle_name, comb.manager.last_name)
                : $"{comb.manager.first_name} {comb.manager.last_name}",

                manager_id = comb.tc.manager_id,
                driver_id = comb.tc.driver_id,
                s2_repair_status = comb.urc.s2_repair_status ?? 0,
                s2_repair_cost = comb.urc.s2_repair_cost ?? 0,
                s3_repair_status = comb.urc.s3_repair_status,
                s3_repair_manager_comment = comb.urc.s3_repair_manager_comment,
                repair_status = comb.uc.repair_status

            })
            .Skip((queryParameters.PageNumber - 1) * queryParameters.ObjectCount)
            .Take(queryParameters.ObjectCount).ToListAsync();

            // The inspection ids of this page are gathered so their full inspection entities can
            // be fetched in one query.
            var inspectionTableIds = result.Select(r => r.inspection_id).ToList();

            
            var inspectionData = await _dbContext.Inspection_Creation
                                    .Where(ic => inspectionTableIds.Contains(ic.id))
                                    .ToListAsync();

            foreach (var repair in result)
            {
                repair.inspection=inspectionData.FirstOrDefault(s => s.id == repair.inspection_id) ?? null;
            }

            // CountAsync runs on the joined query without ordering or paging, so TotalCount covers
            // every match rather than just this page.
            return (Data: result, TotalCount: await UserConfigg.CountAsync());
        }
    }
}
