/*
 * Both methods open the tenant database the same way. They look up the company row whose
 * domain_name is the given domain plus ".mom", then build a child context from its connection
 * string. Update_Invoicestatus writes the requested status onto the invoice. For Created and
 * Pending it also appends an Invoice_Log row whose reference number follows the highest log id in
 * the table. Get_Invoicebyid joins the invoice to its repair, the repair owner, its component rows
 * and its send_to user to build a header, then loads the component details and totals cost times
 * quantity.
 */
using BusinessRepository.Global;
using BusinessRepository.IServices.IInvoice;
using BusinessRepository.IServices.IRepair;
using DataLayer.Data;
using DataLayer.Models.Child.Access;
using DataLayer.Models.Child.Invoice;
using DataLayer.Models.Child.Notification;
using DataLayer.Models.Child.User;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.Invoices;
using DataLayer.Models.Response.Invoice;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Invoice
{
    public partial class Invoice_Service : IInvoice_Service
    {

        public async Task<Invoice_Creation> Update_Invoicestatus(Invoice_Status invoice_Status, string domainname)
        {


            // Only connection_string is projected from the company row. A domain of "demo" is
            // looked up as "demo.mom".
            var companyName = domainname + ".mom";


            var company = await _truckContext.company
                    .Where(c => c.domain_name == companyName)
                    .Select(c => new
                    {
                        c.connection_string
                    })
                    .FirstOrDefaultAsync();

            if (company == null)
                throw new KeyNotFoundException("Company not found");

            // One context is created per call and disposed when the method returns, so the
            // returned invoice is no longer tracked afterwards.
            using var _context = _childDbContextFactory.CreateDbContext(company.connection_string);

            var existinginvoice = await _context.Invoice_Creations
                    .FirstOrDefaultAsync(uc => uc.invoice_Id == invoice_Status.invoiceid);
            if (existinginvoice == null)
                throw new KeyNotFoundException("Invoice not found");

            // The user is found through the invoice's send_to, not through whoever makes the
            // request. Its roles value is read only in the Created branch.
            var currentusr = await _context.user_creations.FirstOrDefaultAsync(uc => uc.user_id == existinginvoice.send_to);

            // The status matches at most one of these independent ifs, so only one branch runs.
            // Any other status value saves nothing, and the invoice comes back unchanged.
            if (invoice_Status.status == Inovice_Status.Approved)
            {
                existinginvoice.invoice_status = Inovice_Status.Approved;
                // Approved only changes the status and writes no log entry.
                await _context.SaveChangesAsync();
            }

            if (invoice_Status.status == Inovice_Status.Created)
            {
                existinginvoice.invoice_status = Inovice_Status.Created;
                // The status is saved before the log entry is built, so it stays stored even if
                // the log insert later throws.
                await _context.SaveChangesAsync();

                // The newest log is taken across all invoices, not just this one, so the TLog
                // numbering runs across the whole table.
                var invoicelog = await _context.Invoice_Logs.OrderByDescending(t => t.invlogs_Id).FirstOrDefaultAsync();

                // A roles value of 3 gets the "Fleet Manager Approval" label and 1 gets "Admin
                // Approval". Any other role changes the status but adds no log.
                if (currentusr.roles == 3)
                {
                    // If the highest invlogs_Id is 41, the reference becomes "TLog-42". An empty
                    // log table gives "TLog-1".
                    var refIds = invoicelog == null ? "TLog-1" : $"TLog-{invoicelog.invlogs_Id + 1}";

                    var invoicelog_data = new Invoice_Log
                    {
                        invlogs_refid = refIds,
                        invoice_Id = invoice_Status.invoiceid,
                        label = $"Fleet Manager Approval",
                        description = $"Created on {DateTime.UtcNow.ToString("MM-dd-yyyy hh:mm tt")}",
                        icons = Icons.Good,
                        is_Completed = true,
                        created_at = DateTime.UtcNow,
                        created_by = existinginvoice.send_to
                    };


                    // The entry is attributed to the invoice's send_to user, and its description
                    // stamps the current UTC time on a 12-hour clock.
                    _context.Invoice_Logs.Add(invoicelog_data);
                    await _context.SaveChangesAsync();
                }

                if (currentusr.roles == 1)
                {
                    var refIds = invoicelog == null ? "TLog-1" : $"TLog-{invoicelog.invlogs_Id + 1}";

                    var invoicelog_data = new Invoice_Log
                    {
                        invlogs_refid = refIds,
                        invoice_Id = invoice_Status.invoiceid,
                        label = $"Admin Approval",
                        description = $"Created on {DateTime.UtcNow.ToString("MM-dd-yyyy hh:mm tt")}",
                        icons = Icons.Good,
                        is_Completed = true,
                        created_at = DateTime.UtcNow,
                        created_by = existinginvoice.send_to
                    };


                    _context.Invoice_Logs.Add(invoicelog_data);
                    await _context.SaveChangesAsync();
                }
            }

            // Pending is logged as "Payment Received" and uses the same table-wide TLog numbering
            // as the Created branch.
            if (invoice_Status.status == Inovice_Status.Pending)
            {
                existinginvoice.invoice_status = Inovice_Status.Pending;
                await _context.SaveChangesAsync();


                var invoicelog = await _context.Invoice_Logs.OrderByDescending(t => t.invlogs_Id).FirstOrDefaultAsync();

                var refId = invoicelog == null ? "TLog-1" : $"TLog-{invoicelog.invlogs_Id + 1}";

                var invoicelog_data = new Invoice_Log
                {
                    invlogs_refid = refId,
                    invoice_Id = invoice_Status.invoiceid,
                    label = $"Payment Received",
                    description = $"Payment created on {DateTime.UtcNow.ToString("MM-dd-yyyy hh:mm tt")}",
                    icons = Icons.Good,
                    is_Completed = true,
                    created_at = DateTime.UtcNow,
                    created_by = existinginvoice.send_to
                };


                _context.Invoice_Logs.Add(invoicelog_data);
                await _context.SaveChangesAsync();

            }

            if (invoice_Status.status == Inovice_Status.Overdue)
            {
                // Overdue only changes the status and writes no log entry.
                existinginvoice.invoice_status = Inovice_Status.Overdue;
                await _context.SaveChangesAsync();
            }

            if (invoice_Status.status == Inovice_Status.Rejected)
            {
                // Only the Rejected branch writes rejection_comments. Every other status leaves
                // the earlier comments in place.
                existinginvoice.invoice_status = Inovice_Status.Rejected;
                existinginvoice.rejection_comments = invoice_Status.rejection_comments;
                await _context.SaveChangesAsync();
            }
               

            // The returned entity reflects every change saved above.
            return existinginvoice;

        }

        /// <summary>
        /// Returns the invoice header with its component lines and totals. A user_id of 1 can read
        /// any invoice; any other user can read only invoices on repairs they own.
        /// </summary>
        public async Task<Invoice_GetById> Get_Invoicebyid(int invoice_id, int user_id, string domainname)
        {
            var companyName = domainname + ".mom";


            var company = await _truckContext.company
                    .Where(c => c.domain_name == companyName)
                    .Select(c => new
                    {
                        c.connection_string
                    })
                    .FirstOrDefaultAsync();

            if (company == null)
                throw new KeyNotFoundException("Company not found");

            var _context = _childDbContextFactory.CreateDbContext(company.connection_string);

            // These are inner joins, so an invoice with no matching repair, no repair owner or no
            // component row yields nothing and ends in "Invoice not found". Each component row
            // produces one joined row.
            var query = _context.Invoice_Creations
                .Where(inv => inv.invoice_Id == invoice_id)

                .Join(
                    _context.repair_Systems,
                    invoice => invoice.repair_Id,
                    rs => rs.repair_Id,
                    (invoice, rs) => new { invoice, rs }
                )

                .Join(
                    _context.user_creations,
                    x => x.rs.user_id,
                    uc => uc.user_id,
                    (x, uc) => new { x.invoice, x.rs, uc }
                )

                .Join(
                    _context.Invoice_repaircomponents,
                    x => x.invoice.invoice_Id,
                    invrc => invrc.invoice_Id,
                    (x, invrc) => new { x.invoice, x.rs, x.uc, invrc }
                );

            // The owner filter is added before the send_to join, so it also applies to the
            // component ids read later from the same query.
            if (user_id != 1)
                query = query.Where(x => x.rs.user_id == user_id);

            // Joining on send_to supplies the fleet manager name. Grouping by invoice id folds the
            // per-component rows into one, and First() takes header fields that are the same in
            // every row of the group.
            Invoice_GetById response = await query

                    .Join(
                        _context.user_creations,
                        x => x.invoice.send_to,
                        user => user.user_id,
                        (x, user) => new
                        {
                            x.invoice,
                            x.rs,
                            x.uc,
                            x.invrc,
                            user
                        }
                    )
                    .GroupBy(x => x.invoice.invoice_Id)
                    .Select(g => new Invoice_GetById
                    {
                        invoice_Id = g.Key,
                        invoice_refid = g.First().invoice.invoice_refid,

                        fleet_manager_name =
                                           g.First().user.firstname + " " + g.First().user.lastname,

                        issue_date = g.First().invoice.created_at,

                        repair_refid = g.First().rs.repair_refid,

                        invoice_status = g.First().invoice.invoice_status,
                    })

                    .FirstOrDefaultAsync();
            // This check also catches a non-admin user asking for an invoice whose repair they
            // don't own.
            if (response == null)
                throw new KeyNotFoundException("Invoice not found");

            // The filtered query is run again, without the send_to join, to collect the
            // inv_repairid of every component row on the invoice.
            response.repaircomponentids = query.Select(x => x.invrc.inv_repairid).ToList();

            var list_repaircomp = new List<Invoice_RepairComponent_GetById>();

            if (response.repaircomponentids != null && response.repaircomponentids.Any())
            {

                // Each invoice component row is matched to its Repair_Components row through
                // repcomponent_Id. Titles, descriptions and ids come from that row, while cost and
                // quantity come from the invoice row.
                var query2 = _context.Invoice_repaircomponents
                    .Where(rc => response.repaircomponentids.Contains(rc.inv_repairid))
                    .Join(
                        _context.Repair_Components,
                        rc => rc.repcomponent_Id,
                        rrc => rrc.repair_component_id,
                        (rc, rrc) => new { rc, rrc }
                    );

                var repaircomponents = await query2.Select(x => new Invoice_RepairComponent_GetById
                {
                    invrepl_Id = x.rrc.repair_component_id,
                    invrepl_refid = x.rrc.repair_component_Refid,
                    title = x.rrc.component,
                    description = x.rrc.issue,
                    cost = x.rc.cost,
                    quantity = x.rc.quantity,

                }).ToListAsync();

                list_repaircomp.AddRange(repaircomponents);
            }

            // Lines with cost 50, quantity 2 and cost 30, quantity 1 give 130. A line with a null
            // cost or quantity adds nothing, and an empty list gives 0.
            response.grandtotal = list_repaircomp.Sum(t => t.cost * t.quantity) ?? 0;

            // total_price is copied unchanged from grandtotal, so no tax is applied to it here.
            response.total_price = response.grandtotal;

            response.invoice_repairComponents = list_repaircomp;

            return response;
        }


    }
}
