/*
 * Stores and updates repair components and their invoice lines in a separate database for each
 * company. Every method first turns the domain name into a company key by appending ".mom". It
 * then reads that company's connection string from the truck context and throws
 * KeyNotFoundException when no company matches. With the string found, it opens a short-lived
 * child context through the factory, does one query or write, and disposes the context when the
 * using block ends. New rows get a reference id built from the highest existing primary key plus
 * one.
 */
using BusinessRepository.IServices.IData;
using BusinessRepository.IServices.IRepair;
using DataLayer.Data;
using DataLayer.Models.Child.Invoice;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.Invoices;
using DataLayer.Models.Request.Repair;
using DataLayer.Models.Enum;
using Microsoft.EntityFrameworkCore;

namespace BusinessRepository.Services.Repair
{
    /// <summary>
    /// Holds no per-request state. The company is chosen on each call from the domain name, and
    /// each call opens its own child database connection.
    /// </summary>
    public class RepairComponent_Service : IRepairComponent_Service
    {
        private readonly TruckDbContext _truckContext;
        private readonly Child_dbcontext _child_Dbcontext;
        private readonly IDatabaseConnectionService _databaseConnectionService;
        private readonly IChildDbContextFactory _childDbContextFactory;

        /// <summary>
        /// Dependencies are supplied by the caller, typically dependency injection, and stored
        /// unchanged.
        /// </summary>
        public RepairComponent_Service(TruckDbContext truckDbContext, Child_dbcontext child_Dbcontext, IDatabaseConnectionService databaseConnectionService, IChildDbContextFactory childDbContextFactor)
        {
            _truckContext = truckDbContext;
            _child_Dbcontext = child_Dbcontext;
            _databaseConnectionService = databaseConnectionService;
            _childDbContextFactory = childDbContextFactor;
        }

        /// <summary>
        /// Adds one OPEN component under the given repair. For example, domain "fleet" is looked up
        /// as "fleet.mom" in the company table.
        /// </summary>
        public async Task<RepairComponents> CreateRepairComponent(RepairComponents_Create repairComponents_Create, int repair_id, string domainname)
        {
            // Get the connection string for the child database
            var companyName = domainname + ".mom";
            // Projects only the connection string, so no full company entity is loaded.
            // FirstOrDefaultAsync yields null when no domain_name matches.
            var conn = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (conn == null)
                throw new KeyNotFoundException("Company not found");

            // This local context shadows the field of the same name. It points at the company's
            // own database and is disposed when the block exits, so returned entities are no
            // longer tracked.
            using (var _child_Dbcontext = _childDbContextFactory.CreateDbContext(conn.connection_string))
            {
                // Takes the row with the largest repair_component_id. It is read before the
                // insert, so the reference comes from the previous maximum, not from the new row's
                // own key.
                var LastRepaircomponent = await _child_Dbcontext.repair_Components
                .OrderByDescending(t => t.repair_component_id)
                .FirstOrDefaultAsync();

                // An empty table gives "REPCOMP-1". If the last id is 41, the result is
                // "REPCOMP-42".
                string nextRepairrefid = LastRepaircomponent == null
                    ? "REPCOMP-1"
                    : $"REPCOMP-{LastRepaircomponent.repair_component_id + 1}";
                // Component and issue come from the request. The repair link comes from the
                // repair_id argument, and the status always starts as OPEN.
                var repaircomp = new RepairComponents
                {
                    repair_component_Refid = nextRepairrefid,
                    component = repairComponents_Create.component,
                    issue = repairComponents_Create.issue,
                    repair_id = repair_id,  
                    status = RepairComponentStatus.OPEN,
                };
                _child_Dbcontext.repair_Components.Add(repaircomp);
                await _child_Dbcontext.SaveChangesAsync();
                return repaircomp;
            }
        }

        /// <summary>
        /// Changes only the status of one component. Any other values in the request are not
        /// applied.
        /// </summary>
        public async Task<RepairComponents> UpdateRepairComponentAsync(RepairComponent_Update repairComponent_update, string domainname)
        {
            // Get the connection string for the child database
            var companyName = domainname + ".mom";
            var conn = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (conn == null)
                throw new KeyNotFoundException("Company not found");

            using (var _child_Dbcontext = _childDbContextFactory.CreateDbContext(conn.connection_string))
            {
                // The entity is found by repair_component_id and is tracked by this context.
                // Setting a property below is enough for SaveChangesAsync to write it.
                var repaircomponent = await _child_Dbcontext.repair_Components.FirstOrDefaultAsync(uc => uc.repair_component_id == repairComponent_update.repair_component_id);
                
                repaircomponent.status = repairComponent_update.status;
                
                await _child_Dbcontext.SaveChangesAsync();
                return repaircomponent;
            }
        }

        /// <summary>
        /// The argument is compared with repair_component_id, not with the parent repair_id. The
        /// result is one component, or null when none matches.
        /// </summary>
        public async Task<RepairComponents> GetRepairComponentByIdNormal(int repair_id, string domainname)
        {
            // Get the connection string for the child database
            var companyName = domainname + ".mom";
        var conn = await _truckContext.company
            .Where(c => c.domain_name == companyName)
            .Select(c => new { c.connection_string })
            .FirstOrDefaultAsync();

        if (conn == null)
            throw new KeyNotFoundException("Company not found");

            using (var _child_Dbcontext = _childDbContextFactory.CreateDbContext(conn.connection_string))
            {
                var repairComponent = await _child_Dbcontext.repair_Components.Where(p=>p.repair_component_id==repair_id).FirstOrDefaultAsync();
                return repairComponent;
            }
    }
    /// <summary>
    /// Returns every component whose repair_id matches. The list is empty when the repair has none.
    /// </summary>
    public async Task<List<RepairComponents>> GetRepairComponentByRepairId(int repair_id, string domainname)
    {
        // Get the connection string for the child database
        var companyName = domainname + ".mom";
        var conn = await _truckContext.company
            .Where(c => c.domain_name == companyName)
            .Select(c => new { c.connection_string })
            .FirstOrDefaultAsync();

        if (conn == null)
            throw new KeyNotFoundException("Company not found");

        using (var _child_Dbcontext = _childDbContextFactory.CreateDbContext(conn.connection_string))
        {
            var repairComponent = await _child_Dbcontext.repair_Components.Where(p=>p.repair_id==repair_id).ToListAsync();
            return repairComponent;
        }
    }
        /// <summary>
        /// Adds one invoice line for a repair component. The invoice and component links, amount,
        /// cost and quantity are all taken from the request object.
        /// </summary>
        public async Task<Invoice_repaircomponents> CreateInvoicerepaircomponent(Create_Invoicerepaicomp create_Invoicerepaicomp, int invoiceid, string domainname)
        {
            // Get the connection string for the child database
            var companyName = domainname + ".mom";
            var conn = await _truckContext.company
            .Where(c => c.domain_name == companyName)
            .Select(c => new { c.connection_string })
            .FirstOrDefaultAsync();

            if (conn == null)
                throw new KeyNotFoundException("Company not found");
            using (var _child_Dbcontext = _childDbContextFactory.CreateDbContext(conn.connection_string))
            {

                // Uses the same numbering as repair components, keyed on inv_repairid. An empty
                // table gives "INVREPCOMP-1", and a last id of 7 gives "INVREPCOMP-8".
                var lastInvoiceComponent = await _child_Dbcontext.Invoice_Repaircomponents
                     .OrderByDescending(t => t.inv_repairid)
                     .FirstOrDefaultAsync();

                string nextInvoiceComponentRefid = lastInvoiceComponent == null
                    ? "INVREPCOMP-1"
                    : $"INVREPCOMP-{lastInvoiceComponent.inv_repairid + 1}";

                var repairinvoicecomp = new Invoice_repaircomponents
                {
                    inv_repairRefid = nextInvoiceComponentRefid,
                    component = create_Invoicerepaicomp.component,
                    amount = create_Invoicerepaicomp.amount,
                    cost = create_Invoicerepaicomp.cost,
                    invoice_Id = create_Invoicerepaicomp.invoice_Id,
                    repcomponent_Id = create_Invoicerepaicomp.repcomponent_Id,
                    quantity = create_Invoicerepaicomp.quantity
                };
                _child_Dbcontext.Invoice_Repaircomponents.Add(repairinvoicecomp);
                await _child_Dbcontext.SaveChangesAsync();
                return repairinvoicecomp;
            }
        }
        /// <summary>
        /// Overwrites component, cost and amount on an existing invoice line. Quantity and the
        /// invoice and component links keep their stored values.
        /// </summary>
        public async Task<Invoice_repaircomponents> UpdateInvoicerepaircomponent(Update_Invoicerepaicomp update_Invoicerepaicomp, string domainname)
        {
            // Get the connection string for the child database
            var companyName = domainname + ".mom";
            var conn = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (conn == null)
                throw new KeyNotFoundException("Company not found");
            using (var _child_Dbcontext = _childDbContextFactory.CreateDbContext(conn.connection_string))
            {
                // The line is looked up by its primary key inv_repairid. It stays tracked, so the
                // three assignments that follow are persisted by the single SaveChangesAsync call.
                var invoicecomponent = await _child_Dbcontext.Invoice_Repaircomponents.FirstOrDefaultAsync(uc => uc.inv_repairid == update_Invoicerepaicomp.inv_repairid);
                invoicecomponent.component = update_Invoicerepaicomp.component;
                invoicecomponent.cost = update_Invoicerepaicomp.cost;
                invoicecomponent.amount = update_Invoicerepaicomp.amount;
                await _child_Dbcontext.SaveChangesAsync();
                return invoicecomponent;
            }
        }

    }
}
