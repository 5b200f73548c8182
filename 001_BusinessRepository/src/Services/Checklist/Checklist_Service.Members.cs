/*
 * Records checklist inspection progress in each company's own database. The fields hold the master
 * context, used to look up a company's connection string, and a factory that opens that company's
 * context. Answer counts are delegated to Trip_OwnDriver. EnsureInspectionStartedLogAsync resolves
 * the company from the domain name. It then adds a one-time "Inspection started" trip log and
 * creates or updates one checklist log with the latest counts, saving both in one call.
 */
using BusinessRepository.IServices.IChecklist;
using BusinessRepository.IServices.IData;
using BusinessRepository.Services.Trip_Driver;
using DataLayer.Models.Child.Logs;
using DataLayer.Models.Enums;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using WebApplication3.Hubs;

namespace BusinessRepository.Services.Checklist
{
    // The fields, the constructor and the helpers that the pieces of the service share.
    public partial class Checklist_Service : IChecklist_Service
    {
        private readonly TruckDbContext _truckDbContext;
        private readonly IChildDbContextFactory _childDbContextFactory;
        private readonly IHubContext<TripNotificationHub> _hubContext;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private const string baseUrl = "https://development-truckingapp-backend.example";
        /// <summary>
        /// Recomputed on every read: the current UTC time converted to the "Asia/Kolkata" system
        /// time zone, so two reads in one call can differ.
        /// </summary>
        private DateTime indian_time => TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "Asia/Kolkata");

        public Checklist_Service(TruckDbContext truckDbContext, IChildDbContextFactory childDbContextFactory, IHubContext<TripNotificationHub> hubContext, IHttpContextAccessor httpContextAccessor)
        {
            _truckDbContext = truckDbContext;
            _childDbContextFactory = childDbContextFactory;
            _hubContext = hubContext;
            _httpContextAccessor = httpContextAccessor;
        }

        // The counts of the answers in ck_json, as the own-driver trips count them.
        private static (int NoIssuesCount, int MajorCount, int MinorCount, int EmptyCount) CalculateCountsFromJson(string jsonString)
            => Trip_OwnDriver.CalculateCountsFromJson(jsonString);

        // The ck_json as read from the table, ready to parse (empty when there is nothing).
        private static string CleanJson(string json)
        {
            return json?.Trim();
        }

        /// <summary>
        /// Unlike CleanJson, which passes null through, this turns null into an empty string, so
        /// the result is never null.
        /// </summary>
        private static string SanitizeJson(string json)
        {
            return json?.Trim() ?? string.Empty;
        }

        // After an answer is recorded: the trip log has its "Inspection started" step and a checklist step with the counts.
        private async Task EnsureInspectionStartedLogAsync(int? tripId, int noIssuesCount, int minorCount, int majorCount, string ck_json, string domainname)
        {
            // The company row is matched on the domain name plus ".mom", so "north" looks up
            // "north.mom", and only its connection string is read.
            var company = await _truckDbContext.company
                .Where(c => c.domain_name == domainname + ".mom")
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            using var _childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            // Checking first keeps one "Inspection started" row per trip across repeated answers.
            if (!await _childDbContext.Trip_Logs.AnyAsync(log => log.trip_id == tripId && log.label == "Inspection started"))
            {
                _childDbContext.Trip_Logs.Add(new Trip_Logs
                {
                    trip_id = tripId ?? 0,
                    label = "Inspection started",
                    description = $"Inspection started at {DateTime.UtcNow:MM-dd-yyyy hh:mm tt}",
                    icons = Icons.Completed,
                    is_Completed = true,
                    created_at = DateTime.UtcNow
                });
            }

            // The newest checklist row under either label, by highest triplogs_Id, is reused, so
            // repeated answers update one row instead of adding more.
            var checklistLog = await _childDbContext.Trip_Logs
                .Where(log => log.trip_id == tripId && (log.label == "Checklist" || log.label == "Checklist Issues"))
                .OrderByDescending(log => log.triplogs_Id)
                .FirstOrDefaultAsync();

            if (checklistLog == null)
            {
                checklistLog = new Trip_Logs { trip_id = tripId ?? 0, created_at = DateTime.UtcNow };
                _childDbContext.Trip_Logs.Add(checklistLog);
            }
            // Major answers decide the label. majorCount 2 gives "Checklist Issues" with "Major
            // (2)". majorCount 0, noIssuesCount 5 and minorCount 1 give "Checklist" with "No issue
            // (5), Minor (1)".
            checklistLog.label = majorCount > 0 ? "Checklist Issues" : "Checklist";
            checklistLog.description = majorCount > 0
                ? $"Major ({majorCount})"
                : $"No issue ({noIssuesCount}), Minor ({minorCount})";
            checklistLog.icons = Icons.Checklist;
            checklistLog.is_Completed = true;
            checklistLog.updated_at = DateTime.UtcNow;
            // One save writes the new start log and the new or updated checklist row together.
            await _childDbContext.SaveChangesAsync();
        }
    }
}
