/*
 * Appends one Audit_Log row to a company's child database. It finds the company's connection
 * string in the master TruckDbContext by domain name, opens a child context from the factory, and
 * stores the action, entity type name, selected id, actor, UTC time, trip serial number and the
 * entity serialized to JSON, saving before the context is disposed.
 */
using BusinessRepository.IServices;
using BusinessRepository.IServices.IData;
using DataLayer.Models.Child.Audit;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace BusinessRepository.Services.AuditLog
{
    // Writes what was done to a record into the company's audit log.
    public class AuditLog_Service : IAuditLog_Service
    {
        private readonly TruckDbContext _truckContext;
        private readonly IChildDbContextFactory _childDbContextFactory;

        public AuditLog_Service(TruckDbContext truckContext, IChildDbContextFactory childDbContextFactory)
        {
            _truckContext = truckContext;
            _childDbContextFactory = childDbContextFactory;
        }

        /// <summary>
        /// entityIdSelector pulls the int key out of whatever entity is logged; entity_name records
        /// typeof(T).Name, the compile-time type argument, so logging a subclass through a
        /// base-typed T stores the base name.
        /// </summary>
        public async Task CreateAuditLog<T>(string action, int? performedBy, T entity, Func<T, int> entityIdSelector, string domainName, string tripSerialNumber)
        {
            // Company rows carry a ".mom" suffix on domain_name, so domain "fleet" is looked up as
            // "fleet.mom"; no match throws KeyNotFoundException before anything is written.
            var companyName = domainName + ".mom";
            var company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync() ?? throw new KeyNotFoundException("Company not found");

            using var child_dbcontext = _childDbContextFactory.CreateDbContext(company.connection_string);
            child_dbcontext.Audit_Logs.Add(new Audit_Log
            {
                action = action,
                entity_name = typeof(T).Name,
                entity_id = entityIdSelector(entity),
                performed_by = performedBy,
                performed_at = DateTime.UtcNow,
                trip_serial_number = tripSerialNumber,
                entity_data = JsonConvert.SerializeObject(entity)
            });
            await child_dbcontext.SaveChangesAsync();
        }
    }
}
