/*
 * Appends a numbered log step to an existing repair in the tenant's database.
 */
using BusinessRepository.IServices.IRepair;
using DataLayer.Models.Child.Repair;
using Microsoft.EntityFrameworkCore;

namespace BusinessRepository.Services.Repair
{
    public partial class Repair_Service : IRepair_service
    {
        // Adds a step to a repair's log, numbered like the first one (RLog-n).
        public async Task<Repair_Logs> Add_Repair_Logs(Add_Repair add_Repair, string domainname)
        {
            var companyName = domainname + ".mom";
            var company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync() ?? throw new KeyNotFoundException("Company not found");

            using var _childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            // The reference comes from the highest repairlogs_Id plus one, the same scheme
            // Create_Repair uses. With a top id of 12 the step gets "RLog-13"; an empty table
            // gives "RLog-1".
            var latestRepairLogs = await _childDbContext.Repair_Logs
               .OrderByDescending(t => t.repairlogs_Id)
               .FirstOrDefaultAsync();

            var repair_log = new Repair_Logs
            {
                repairlogs_refid = latestRepairLogs == null ? "RLog-1" : $"RLog-{latestRepairLogs.repairlogs_Id + 1}",
                repair_id = add_Repair.repair_id,
                label = add_Repair.label,
                description = add_Repair.description,
                icons = add_Repair.icons,
                is_Completed = add_Repair.is_Completed,
                created_at = DateTime.UtcNow,
                created_by = add_Repair.created_by
            };
            _childDbContext.Repair_Logs.Add(repair_log);
            await _childDbContext.SaveChangesAsync();
            // The returned entity holds the key assigned by the save.
            return repair_log;
        }
    }
}
