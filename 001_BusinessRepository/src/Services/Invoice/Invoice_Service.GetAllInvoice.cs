/*
 * Lists the invoices sent to one user in a tenant's database, each with its repair, its recipient
 * and the user who created it. The company row whose domain name equals the given name plus ".mom"
 * supplies the connection string for a child context, which the finally block disposes. One query
 * is built step by step: it is filtered, joined, optionally searched and sorted, counted,
 * projected and then paged. All of it runs in the database until the final list is read. The
 * result pairs one page with the count of every match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using BusinessRepository.IServices.IInvoice;
using DataLayer;
using DataLayer.Models.Request.Invoices;
using DataLayer.Models.Response.Invoice;
using Microsoft.EntityFrameworkCore;
using MySqlConnector;


namespace BusinessRepository.Services.Invoice
{
    public partial class Invoice_Service : IInvoice_Service
    {
        public async Task<(List<Invoice_GetAll> Invoice_Paging, int Total)>
                    Get_All_Invoice(Invoice_Paging queryParameters, string domainname)
        {
            var companyName = domainname + ".mom";
            var company_connection_string = await _truckContext.company
               .Where(c => c.domain_name == companyName)
               .Select(c => new
               {
                   c.connection_string,
               })
               .FirstOrDefaultAsync();

            // No matching company means there is no tenant database to open, so the method stops
            // before creating any context.
            if (company_connection_string == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            // Created before the try so that the finally block always has a context to dispose.
            var childdb = _childDbContextFactory.CreateDbContext(company_connection_string.connection_string);

            try
            {

                // All three joins are inner, so invoices whose repair_Id, send_to or created_by
                // matches no row are left out. user_creations is joined twice: once as the
                // recipient and once as the creator, who is shown below as the service manager.
                // Distinct drops duplicate combined rows.
                var Query = childdb.Invoice_Creations
                        .Where(invoice => invoice.Isdeleted == false && invoice.send_to == queryParameters.user_Id)
                        .Join(childdb.repair_Systems,
                              invoice => invoice.repair_Id,
                              repair => repair.repair_Id,
                              (invoice, repair) => new
                              {
                                  invoice,
                                  repair
                              })
                         .Join(childdb.user_creations,
                               invoiceRepair => invoiceRepair.invoice.send_to,
                               sendToUser => sendToUser.user_id,
                               (invoiceRepair, sendToUser) => new
                               {
                                   invoiceRepair.invoice,
                                   invoiceRepair.repair,
                                   sendToUser
                               })
                         .Join(childdb.user_creations,
                               invoiceRepairUser => invoiceRepairUser.invoice.created_by,
                               serviceManager => serviceManager.user_id,
                               (invoiceRepairUser, serviceManager) => new
                               {
                                   invoiceRepairUser.invoice,
                                   invoiceRepairUser.repair,
                                   invoiceRepairUser.sendToUser,
                                   serviceManager
                               })
                               .Distinct()
                               .AsQueryable();

                if (!string.IsNullOrWhiteSpace(queryParameters.SearchTerm))
                {
                    // The search is trimmed and lowercased. If it parses under DateOnly.TryParse,
                    // only invoices on exactly that date match and no text field is searched.
                    var searchTerm = queryParameters.SearchTerm.Trim().ToLower();
                    if (DateOnly.TryParse(searchTerm, out DateOnly parsedDate))
                    {
                        Query = Query.Where(c => c.invoice.invoice_date == parsedDate);
                    }

                    else
                    {
                        // Otherwise a row matches when the invoice reference, repair name or
                        // recipient's first name contains the text, ignoring case; for example
                        // "pump" matches a repair named "Pump Repair".
                        Query = Query.Where(c =>
                            (c.invoice.invoice_refid != null && c.invoice.invoice_refid.ToLower().Contains(searchTerm)) ||
                            (c.repair.repair_name != null && c.repair.repair_name.ToLower().Contains(searchTerm)) ||
                            (c.sendToUser.firstname != null && c.sendToUser.firstname.ToLower().Contains(searchTerm)));
                    }

                }

                if (!string.IsNullOrWhiteSpace(queryParameters.SortBy))
                {
                    var sortBy = queryParameters.SortBy.Trim().ToLower();
                    var sortDesc = queryParameters.SortDescending;

                    // Only invoice_refid, invoice_date and total are honoured, in any case. Any
                    // other value ignores SortDescending and lists the highest invoice_Id first,
                    // as when no SortBy is given.
                    switch (sortBy)
                    {
                        case "invoice_refid":
                            Query = sortDesc ? Query.OrderByDescending(c => c.invoice.invoice_refid) : Query.OrderBy(c => c.invoice.invoice_refid);
                            break;
                        case "invoice_date":
                            Query = sortDesc ? Query.OrderByDescending(c => c.invoice.invoice_date) : Query.OrderBy(c => c.invoice.invoice_date);
                            break;
                        case "total":
                            Query = sortDesc ? Query.OrderByDescending(c => c.invoice.total) : Query.OrderBy(c => c.invoice.total);
                            break;
                        default:
                            Query = Query.OrderByDescending(c => c.invoice.invoice_Id);
                            break;
                    }
                }
                else
                {
                    Query = Query.OrderByDescending(c => c.invoice.invoice_Id);
                }

                // Counted after the search but before paging, so the total covers every match
                // rather than just the page.
                int totalRecord = await Query.CountAsync();

                // repair_type turns 1 into "Normal", 2 into "Inspection Service" and any other
                // number into its digits (3 gives "3"), and null stays null. invoice_status
                // becomes the text of its value, or null.
                var invoice_Get = Query.Select(
                    c => new Invoice_GetAll
                    {
                        invoice_Id = c.invoice.invoice_Id,
                        invoice_refid = c.invoice.invoice_refid,
                        repair_refid = c.repair.repair_refid,
                        repair_name = c.repair.repair_name,
                        repair_type = c.repair.type_of_repair.HasValue
                                     ? (c.repair.type_of_repair.Value == 1 ? "Normal"
                                     : c.repair.type_of_repair.Value == 2 ? "Inspection Service"
                                     : c.repair.type_of_repair.Value.ToString()) : null,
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
                        invoice_status = c.invoice.invoice_status.HasValue
                                        ? c.invoice.invoice_status.Value.ToString() : null,
                        service_manager_name = c.serviceManager.firstname,
                        service_manager_email = c.serviceManager.email,
                        service_manager_profile = c.serviceManager.profile_Image
                    });

                List<Invoice_GetAll> invoices;

                if (queryParameters.PageSize != -1) // A PageSize of -1 returns all records
                {
                    // Example: PageNumber 3 with PageSize 10 skips 20 rows and takes 10. A
                    // PageSize of 0 gives an empty list while the total still counts every match.
                    invoices = await invoice_Get
                        .Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize)
                        .Take(queryParameters.PageSize)
                        .ToListAsync();
                }
                else
                {
                    invoices = await invoice_Get.ToListAsync();
                }

                return (invoices, totalRecord);
            }
            finally
            {
                // Runs whether the query succeeds or throws, so the child connection is released
                // on every path.
                childdb.Dispose();
            }
        }
    }
}
