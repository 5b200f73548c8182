/*
 * Refreshes a trip's checklist log entry from submitted checklist JSON. The domain name selects a
 * company record, and its connection string opens a per-company child database. The JSON is
 * reduced to pass, major and minor counts, and the newest matching trip log is rewritten from
 * those counts.
 */
using BusinessRepository.GlobalServices.MastefTable_service;
using BusinessRepository.GlobalServices.TripAllocation;
using BusinessRepository.GlobalServices.Trip_services;
using BusinessRepository.IServices.IChecklist;
using DataLayer.Data;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Logs;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.Checklist;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Response.Inspection;
using DataLayer.Models.Response.Repair;
using DataLayer.Models.Response.Vehicle;
using DataLayer.Utilities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;

namespace BusinessRepository.Services.Checklist
{
    public partial class Checklist_Service : IChecklist_Service
    {
        public async Task UpdateIssueChecklist_Action(int? tripId, string ck_json, string domainname)
        {
            // Stored domain names carry a ".mom" suffix, so a domain of "fleet" matches
            // "fleet.mom".
            var connectionstring = await _truckDbContext.company
                .Where(c => c.domain_name == domainname + ".mom")
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (connectionstring == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            // The using declaration disposes the child context when the method returns, including
            // when a later step throws.
            using var _childDbContext = _childDbContextFactory.CreateDbContext(connectionstring.connection_string);

            var (passCount, majorCount, minorCount, reportCount) = CalculateCountsFromJson(ck_json);

            // Both labels are searched because this method rewrites the label either way, and the
            // highest triplogs_Id picks the most recent entry.
            var existing = await _childDbContext.Trip_Logs
                .Where(log => log.trip_id == tripId && (log.label == "Checklist" || log.label == "Checklist Issues"))
                .OrderByDescending(log => log.triplogs_Id)
                .FirstOrDefaultAsync();

            // With no matching log, nothing is created or saved.
            if (existing != null)
            {
                // A majorCount of 2 gives "Checklist Issues" and "Major (2)", while 0 majors with
                // 5 passes and 1 minor gives "Checklist" and "No issue (5), Minor (1)".
                existing.label        = majorCount > 0 ? "Checklist Issues" : "Checklist";
                existing.description  = majorCount > 0
                    ? $"Major ({majorCount})"
                    : $"No issue ({passCount}), Minor ({minorCount})";
                existing.icons        = Icons.Checklist;
                existing.is_Completed = true;
                existing.updated_at   = DateTime.UtcNow;
                await _childDbContext.SaveChangesAsync();
            }
        }
    }
}
