/*
 * Lists every non-deleted invoice in a tenant's database, for all recipients, with its repair and
 * the user it was sent to. The tenant is found by appending ".mom" to the domain name and reading
 * that company's connection string, and the child context lives until the method returns.
 * Searching, sorting, counting and paging mirror Get_All_Invoice. There is no creator join,
 * though, so the service manager fields and repair_type are not filled.
 */
using System;
using Microsoft.EntityFrameworkCore;
using BusinessRepository.IServices.IInvoice;
using BusinessRepository.IServices.IMaster;
using BusinessRepository.Services.Utilities;
using DataLayer.Models.Child.Invoice;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.User;
using DataLayer.Models.QueryParameters;
using DataLayer.Models.Response.Invoice;
using Stripe;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Invoice
{
    public partial class Invoice_Service : IInvoice_Service
    {
        public async Task<(List<Invoice_GetAll>, int)> Get_Invoice_All(string domainname, request_queryParameters queryParameters)
        {
            var companyName = domainname + ".mom";
            var companyDatabase = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            // Thrown before any child context exists, so nothing needs disposing on this path.
            if (companyDatabase == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            // A using declaration disposes the context when the method ends, after the awaited
            // list has been read.
            using var childDB = _childDbContextFactory.CreateDbContext(companyDatabase.connection_string);

            // Both joins are inner, so an invoice whose repair_Id or send_to has no matching row
            // is dropped; unlike Get_All_Invoice, no user filter applies.
            var query = childDB.Invoice_Creations
                .Where(invoice => invoice.Isdeleted == false)
                .Join(
                    childDB.repair_Systems,
                    invoice => invoice.repair_Id,
                    repair => repair.repair_Id,
                    (invoice, repair) => new
                    {
                        invoice,
                        repair
                    }
                )
                .Join(
                    childDB.user_creations,
                    invoiceRepair => invoiceRepair.invoice.send_to,
                    user => user.user_id,
                    (invoiceRepair, sendToUser) => new
                    {
                        invoiceRepair.invoice,
                        invoiceRepair.repair,
                        sendToUser
                    }
                )
                .Distinct()
                .AsQueryable();

            if (!string.IsNullOrWhiteSpace(queryParameters.SearchTerm))
            {
                var searchTerm = queryParameters.SearchTerm.Trim().ToLower();
                // A date-like search filters on invoice_date alone. Any other text is matched,
                // ignoring case, against the reference, the repair name and the recipient's first
                // name.
                if (DateOnly.TryParse(searchTerm, out var parsedDate))
                {
                    query = query.Where(c => c.invoice.invoice_date == parsedDate);
                }
                else
                {
                    query = query.Where(c =>
                        (c.invoice.invoice_refid != null && c.invoice.invoice_refid.ToLower().Contains(searchTerm)) ||
                        (c.repair.repair_name != null && c.repair.repair_name.ToLower().Contains(searchTerm)) ||
                        (c.sendToUser.firstname != null && c.sendToUser.firstname.ToLower().Contains(searchTerm))
                        );
                }
            }

            if (!string.IsNullOrWhiteSpace(queryParameters.SortBy))
            {
                var sortBy = queryParameters.SortBy.Trim().ToLower();
                var sortDescending = queryParameters.SortDescending;

                // Unknown sort keys fall to the default arm, which puts the newest invoice_Id
                // first, and SortDescending is then ignored.
                query = sortBy switch
                {
                    "invoice_refid" => sortDescending ? query.OrderByDescending(c => c.invoice.invoice_refid) : query.OrderBy(c => c.invoice.invoice_refid),
                    "invoice_date" => sortDescending ? query.OrderByDescending(c => c.invoice.invoice_date) : query.OrderBy(c => c.invoice.invoice_date),
                    "total" => sortDescending ? query.OrderByDescending(c => c.invoice.total) : query.OrderBy(c => c.invoice.total),
                    _ => query.OrderByDescending(c => c.invoice.invoice_Id)
                };
            }
            else
            {
                query = query.OrderByDescending(c => c.invoice.invoice_Id);
            }

            // Taken before Skip and Take, so it is the full match count for the pager.
            var totalItems = await query.CountAsync();

            // invoice_status is the text of its value, or null when the column is null.
            var result = query.Select(c => new Invoice_GetAll
            {
                invoice_Id = c.invoice.invoice_Id,
                invoice_refid = c.invoice.invoice_refid,
                repair_refid = c.repair.repair_refid,
                repair_name = c.repair.repair_name,
                send_to = c.invoice.send_to,
                bill_to = c.invoice.bill_to,
                send_to_name = c.sendToUser.firstname,
                invoice_date = c.invoice.invoice_date,
                due_date = c.invoice.due_date,
                sub_amount = c.invoice.sub_amount,
                tax = c.invoice.tax,
                tax_type = c.invoice.tax_type,
                total = c.invoice.total,
                notes_term = c.invoice.notes_term,
                invoice_status = c.invoice.invoice_status != null ? c.invoice.invoice_status.Value.ToString() : null,
            });

            List<Invoice_GetAll> invoices;

            // -1 returns every match. Any other size pages the results; for example, PageNumber 2
            // with PageSize 25 skips 25 rows and takes the next 25.
            if (queryParameters.PageSize == -1)
            {
                invoices = await result.ToListAsync();
            }
            else
            {
                invoices = await result
                    .Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize)
                    .Take(queryParameters.PageSize)
                    .ToListAsync();
            }

            // The list holds one page, while totalItems counts all matches.
            return (invoices, totalItems);
        }

    }
}
