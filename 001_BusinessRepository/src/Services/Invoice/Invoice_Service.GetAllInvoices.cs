/*
 * Returns one page of active, non-deleted invoices, each joined with its repair, customer and
 * technician, plus the count of all matching rows. The billing entity from the contract lookup, if
 * there is one, limits the rows. Free-text search or column filters narrow the set next, then it
 * is counted, sorted, paged and projected into Invoice_GetAll rows. The whole query runs on one
 * per-domain context that is disposed when the method returns.
 */
using System.Linq.Expressions;
using BusinessRepository.IServices.IInvoice;
using DataLayer.Data;
using DataLayer.Models.Child.Invoice;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.User;
using DataLayer.Models.Request.Invoices;
using DataLayer.Models.Response.Invoice;
using Microsoft.EntityFrameworkCore;


namespace BusinessRepository.Services.Invoice
{
    public partial class Invoice_Service : IInvoice_Service
    {
        public async Task<(List<Invoice_GetAll> items, int totalCount)> GetAllInvoices(Invoice_Paging queryParameters, string domainname)
        {
            // When the lookup returns nothing, FSID is null and invoices from every entity stay in
            // the list.
            var contractInfo = await _contract_Service.GetContractFsorAll(null, null, domainname);
            var FSID = contractInfo?.billingEntityId;

            // The context lives until the method ends, so both CountAsync and ToListAsync run
            // before it is disposed.
            await using Child_dbcontext dbcontext = DbHelper.GetDbContext(domainname);

            // These are inner joins, so an invoice whose repair, customer or technician row is
            // missing never appears. Both user joins compare ids as strings. A null repair
            // is_deleted counts as not deleted.
            IQueryable<Joina<Invoice_Creation, Repair_System, User_Creation, User_Creation>> dbQuery = dbcontext.invoice_creation
                .Join(dbcontext.repair_System, inv => inv.repair_id_bigint, repair => repair.id, (inv, repair) => new { inv, repair })
                .Join(dbcontext.user_creation, tmp => tmp.repair.customer_id_bigint.ToString(), cust => cust.employee_id_bigint.ToString(), (tmp, cust) => new { tmp.inv, tmp.repair, cust })
                .Join(dbcontext.user_creation, tmp => tmp.repair.repairTech_id_bigint.ToString(), tech => tech.employee_id_bigint.ToString(), (tmp, tech) => new Joina<Invoice_Creation, Repair_System, User_Creation, User_Creation>
                {
                    inv = tmp.inv,
                    repair = tmp.repair,
                    cust = tmp.cust,
                    tech = tech
                })
                .Where(joinResult => !joinResult.inv.is_deleted && !joinResult.repair.is_deleted.GetValueOrDefault() && !joinResult.cust.is_deleted && !joinResult.tech.is_deleted && joinResult.inv.is_active);

            if (FSID != null)
            {
                dbQuery = dbQuery.Where(joinResult => joinResult.inv.entity_Id == FSID);
            }

            // A non-empty search value wins, and column filters are then ignored entirely.
            if (!string.IsNullOrEmpty(queryParameters.SearchValue))
            {
                // The search text is lowercased, and name matches lowercase the full name to match
                // it. Ids are compared as text, so "12" matches invoice 12, 112 and 1200.
                string searchvalue = queryParameters.SearchValue.ToLower();

                dbQuery = dbQuery.Where(joinResult =>
                    joinResult.inv.id.ToString().Contains(searchvalue) ||
                    joinResult.repair.id.ToString().Contains(searchvalue) ||
                    (joinResult.cust.user_detail_first_name + " " + joinResult.cust.user_detail_last_name).ToLower().Contains(searchvalue) ||
                    (joinResult.tech.user_detail_first_name + " " + joinResult.tech.user_detail_last_name).ToLower().Contains(searchvalue)
                );
            }
            else if (queryParameters.Filters != null && queryParameters.Filters.Any())
            {
                // Each filter becomes its own predicate. An unknown column yields false, so one
                // bad column empties the whole result. Filter values are not lowercased.
                var filterPredicates = queryParameters.Filters.Select(filter =>
                    (Expression<Func<Joina<Invoice_Creation, Repair_System, User_Creation, User_Creation>, bool>>)(joinResult =>
                        filter.Column == "invoice_id" ? joinResult.inv.id.ToString().Contains(filter.Value) :
                        filter.Column == "repair_id" ? joinResult.repair.id.ToString().Contains(filter.Value) :
                        filter.Column == "customer" ? ((joinResult.cust.user_detail_first_name + " " + joinResult.cust.user_detail_last_name).Contains(filter.Value)) :
                        filter.Column == "technician" ? ((joinResult.tech.user_detail_first_name + " " + joinResult.tech.user_detail_last_name).Contains(filter.Value)) :
                        false));

                // Chaining Where calls joins the filters with AND, so a row must satisfy every
                // filter.
                dbQuery = filterPredicates.Aggregate(dbQuery, (combined, filter) => combined.Where(filter));
            }


            var filteredQuery = dbQuery;
            // The count is taken after filtering but before sorting and paging, so it covers every
            // matching row, not just this page.
            int totalCount = await filteredQuery.CountAsync();

            // Lookups ignore case, so a lowercased SortColumn such as "invoiceid" still finds the
            // "invoiceId" entry.
            var sortMappings = new Dictionary<string, Expression<Func<Joina<Invoice_Creation, Repair_System, User_Creation, User_Creation>, object>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "invoiceId", joinResult => joinResult.inv.id },
                { "serviceId", joinResult => joinResult.repair.id },
                { "customerName", joinResult => joinResult.cust.user_detail_first_name + " " + joinResult.cust.user_detail_last_name },
                { "technicianName", joinResult => joinResult.tech.user_detail_first_name + " " + joinResult.tech.user_detail_last_name }
            };

            if (!string.IsNullOrEmpty(queryParameters.SortColumn))
            {
                var sortExpression = sortMappings.GetValueOrDefault(queryParameters.SortColumn.ToLower());
                if (sortExpression != null)
                {
                    // Only "desc", in any case, sorts descending. Any other direction, including
                    // null, sorts ascending. A column not in the map leaves the query unsorted.
                    filteredQuery = queryParameters.SortDirection?.ToLower() == "desc" ? filteredQuery.OrderByDescending(sortExpression) : filteredQuery.OrderBy(sortExpression);
                }
            }

            // PageNumber starts at 1. For example, page 3 with size 20 skips 40 rows and takes 20.
            filteredQuery = filteredQuery.Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize)
                                         .Take(queryParameters.PageSize);

            // Full names are built as first name, a space, then last name. The repair id is
            // returned as a string.
            var resultList = await filteredQuery
                .Select(joinResult => new Invoice_GetAll
                {
                    id = joinResult.inv.id,
                    invoice_type = joinResult.inv.invoice_type,
                    repair_id = joinResult.repair.id.ToString(),
                    customerName = joinResult.cust.user_detail_first_name + " " + joinResult.cust.user_detail_last_name,
                    technicianName = joinResult.tech.user_detail_first_name + " " + joinResult.tech.user_detail_last_name,
                    payment_type = joinResult.inv.payment_type,
                    due_date = joinResult.inv.due_date,
                    open_amount_decimal = joinResult.inv.open_amount_decimal,
                    generation_date = joinResult.inv.generation_date,
                    expiry_date = joinResult.inv.expiry_date,
                    report_path = joinResult.inv.report_path,
                    total_amount = joinResult.inv.total_amount
                })
                .ToListAsync();

            return (resultList, totalCount);
        }
    }
}
