/*
 * Finds a tenant's database by appending ".mom" to the given domain name, reading the matching
 * company's connection string from the shared truck context, and opening a short-lived child
 * context through the factory. Every public method repeats this lookup and throws
 * KeyNotFoundException when no company matches. One method returns a single invoice and another
 * returns its log entries. The listing method joins invoices with repairs and customers, then
 * filters, counts and pages them in the database. In memory it moves closed or reopened invoices
 * after open ones and can sort each group by a checked dynamic expression.
 */
using BusinessRepository.IServices.IInvoice;
using DataLayer.Data;
using DataLayer.Models.Master.Company;
using DataLayer.Enums.Invoice.InvoiceCreationEnums;
using DataLayer.Models.Child.Invoice;
using DataLayer.Models.Request.Child.Invoice;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Response.Invoice;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Security;
using System.Linq.Dynamic.Core;

namespace BusinessRepository.Services.Invoice
{
    public partial class Invoice_Service : IInvoice_Service
    {
        #region add_invoice__And__update_invoice
        /// <summary>
        /// Only reads: returns the first invoice with this id, or null when the tenant database has
        /// none, and adds or saves nothing.
        /// </summary>
        public async Task<Invoice_Creation?> Add_Invoice_Async(int invoiceid, string domainname)
        {
            // Example: "acme" becomes "acme.mom", which must equal company.domain_name exactly.
            var companyName = domainname + ".mom";

            // Projects just the connection string, so no other company column is loaded.
            var result = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    c.connection_string
                })
                .FirstOrDefaultAsync();

            if (result == null)
                throw new KeyNotFoundException("Company not found");

            // The child context is disposed when the block ends, so the returned invoice cannot be
            // used with that context afterwards.
            using (var _childDbcontext = _childDbContextFactory.CreateDbContext(result.connection_string))
            {
                //search for invoice
                return await _childDbcontext.Invoice_Creations.Where(uc => uc.invoice_Id == invoiceid).FirstOrDefaultAsync();


            }
        }
        #endregion
        #region get_log_By_invoice_Id
        public async Task<List<Invoice_Log>?> Get_Logs_By_Invoice_Id(int invoiceid, string domainname)
        {
            var companyName = domainname + ".mom";

            var result = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    c.connection_string
                })
                .FirstOrDefaultAsync();

            if (result == null)
                throw new KeyNotFoundException("Company not found");

            using (var _childDbcontext = _childDbContextFactory.CreateDbContext(result.connection_string))
            {
                // ToListAsync gives an empty list rather than null, so the check below is what
                // turns "no logs" into a null result for callers.
                List<Invoice_Log>? searchLogsResult = await _childDbcontext.Invoice_Logs.Where(uc => uc.invoice_Id == invoiceid).ToListAsync();

                if (searchLogsResult != null && searchLogsResult.Count > 0)
                {
                    return searchLogsResult;
                }

                return null;
            }
        }
        #endregion

        #region Invoice_GetAll_Async
        public async Task<(List<Invoice_GetAll>, int)> Invoice_GetAll_Async(CompanyRequest queryParameters, string domainname)
        {
            // Lowercased once here and compared against a lowercased first_name below, so the name
            // search ignores case; this also changes the caller's request object.
            if (!string.IsNullOrEmpty(queryParameters.Search))
                queryParameters.Search = queryParameters.Search.ToLower();

            var companyName = domainname + ".mom";

            var result = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    c.connection_string
                })
                .FirstOrDefaultAsync();

            if (result == null)
                throw new KeyNotFoundException("Company not found");

            using (var _childDbcontext = _childDbContextFactory.CreateDbContext(result.connection_string))
            {

                // GroupJoin with DefaultIfEmpty is a left join, so invoices without a repair stay
                // with repair null. The following Join is inner, so invoices whose send_to matches
                // no user are dropped.
                var query = _childDbcontext.Invoice_Creations
                    .GroupJoin(
                        _childDbcontext.repair_Systems,
                        inv => inv.repair_Id,
                        rep => rep.repair_Id,
                        (inv, reps) => new { inv, reps }
                    )
                    .SelectMany(
                        x => x.reps.DefaultIfEmpty(),
                        (x, rep) => new { x.inv, rep }
                    )
                    .Join(
                        _childDbcontext.User_Creations,
                        x => x.inv.send_to,
                        u => (int?)u.user_id,
                        (x, u) => new { invoice = x.inv, repair = x.rep, user = u }
                    )
                    .AsQueryable();

                if (!string.IsNullOrEmpty(queryParameters.Search))
                {
                    // Matches when the first name or the invoice id's text contains the trimmed
                    // search; for example "12" matches invoices 112 and 1200.
                    query = query.Where(x =>
                        EF.Functions.Like(x.user.firstname.ToLower(), $"%{queryParameters.Search.Trim()}%") ||
                        EF.Functions.Like(x.invoice.invoice_Id.ToString(), $"%{queryParameters.Search.Trim()}%")
                    );
                }

                // Counted after filtering but before paging, so the total covers every match, not
                // just the returned page.
                int totalRecords = await query.CountAsync();

                // Paging applies only when both values are positive; otherwise all matches are
                // returned. Example: page 3 with size 10 skips 20 rows and takes 10.
                if (queryParameters.PageSize > 0 && queryParameters.PageNumber > 0)
                {
                    query = query.Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize)
                                 .Take(queryParameters.PageSize);
                }

                // register_date is returned as text in dd/MM/yyyy form, and missing values become
                // 0 or an empty string.
                var finalResult = query.Select((x) => new Invoice_GetAll
                {
                    InvoiceId = x.invoice == null ? 0 : x.invoice.invoice_Id,
                    CustomerName = x.user == null ? "" : x.user.firstname,
                    Status = x.invoice == null ? "" : x.invoice.invoice_status.ToString(),
                    email = x.user == null ? "" : x.user.email,
                    phone_number = x.user == null ? "" : x.user.phone,
                    register_date = x.user == null ? "" : x.user.created_at.GetValueOrDefault().ToString("dd/MM/yyyy")
                });

                var finalList = await finalResult.ToListAsync();
                // Separate the results
                var invoicesNotClosed = new List<Invoice_GetAll>();
                var invoicesClosed = new List<Invoice_GetAll>();
                // Fetch data
                foreach (var item in finalList)
                {
                    // A status counts as closed only if it equals the enum name plus a trailing
                    // period, for example "Re_Opened.".
                    if (item.Status == (Invoice_Creation_Status.Closed_and_Sent.ToString() + ".") ||
                        item.Status == (Invoice_Creation_Status.Closed_and_Not_sent.ToString() + ".") ||
                        item.Status == (Invoice_Creation_Status.Re_Opened.ToString() + "."))
                    {
                        invoicesClosed.Add(item);
                    }
                    else
                    {
                        invoicesNotClosed.Add(item);
                    }
                }

                List<Invoice_GetAll> sortedResults = new List<Invoice_GetAll>();
                // Sort and combine the results
                if (string.IsNullOrEmpty(queryParameters.SortBy))
                {
                    // With no SortBy, each group keeps the order in which the database returned
                    // the rows.
                    sortedResults = invoicesNotClosed.Concat(invoicesClosed).ToList();
                }
                else
                {
                    // The sort text is checked before it reaches the Dynamic LINQ OrderBy, which
                    // would otherwise accept any expression it can parse.
                    if (!IsSortExpression(queryParameters.SortBy))
                        throw new ArgumentException("Invalid sort expression.", nameof(queryParameters.SortBy));

                    // Sorting happens after paging, so it orders only the current page, and open
                    // invoices still come before closed ones.
                    invoicesNotClosed = invoicesNotClosed.AsQueryable().OrderBy(queryParameters.SortBy).ToList();
                    invoicesClosed = invoicesClosed.AsQueryable().OrderBy(queryParameters.SortBy).ToList();
                    sortedResults = invoicesNotClosed.Concat(invoicesClosed).ToList();
                }
                return (sortedResults, totalRecords);
            }

        }

        /// <summary>
        /// Accepts comma-separated clauses, each a public property or field name of Invoice_GetAll,
        /// in any case, optionally followed by a direction. "CustomerName desc, InvoiceId" passes.
        /// "CustomerName desc x" fails with three parts, and a trailing comma fails because it
        /// leaves an empty clause.
        /// </summary>
        private static bool IsSortExpression(string sortBy)
        {
            var members = typeof(Invoice_GetAll).GetProperties().Select(p => p.Name)
                .Concat(typeof(Invoice_GetAll).GetFields().Select(f => f.Name))
                .ToList();
            var directions = new[] { "asc", "ascending", "desc", "descending" };

            foreach (var clause in sortBy.Split(','))
            {
                // A null separator array splits on whitespace, and empty entries are removed, so
                // extra spaces between words do no harm.
                var parts = clause.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts.Length > 2)
                    return false;
                if (!members.Any(m => string.Equals(m, parts[0], StringComparison.OrdinalIgnoreCase)))
                    return false;
                if (parts.Length == 2 && !directions.Contains(parts[1], StringComparer.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }
        #endregion
    }
}
