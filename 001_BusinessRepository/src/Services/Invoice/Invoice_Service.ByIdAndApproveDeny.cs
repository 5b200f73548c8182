/*
 * Reads and updates invoices stored in a separate database for each company. Each method first
 * maps the domain name to the company's connection string through _truckContext, then opens a
 * short-lived child context from _childDbContextFactory and disposes it before returning. The
 * approve/cancel path writes an invoice log and then updates the invoice and repair status. It
 * then stores a notification row and sends two push payloads, one for Android and one for APNS,
 * through SendFCMv1.
 */
using BusinessRepository.IServices.IInvoice;
using DataLayer.Data;
using DataLayer.Models.Child.Company;
using DataLayer.Models.Child.Invoice;
using DataLayer.Models.Child.Mob_Notification;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.User;
using DataLayer.Models.Master;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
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
        /// <summary>
        /// Despite its name, this method only reads: it returns the first non-deleted invoice whose
        /// invoice_refid equals invoiceRefNo, or null when none matches.
        /// </summary>
        public async Task<Invoice_Creation> CreateInvoice(string invoiceRefNo, string? domainName)
        {
            // Fetch the connection string from TruckMasterData.Company
            var compname = domainName + ".mom";
            // The company row is matched on the domain name plus ".mom", so "north" looks up
            // "north.mom"; a null domain name gives just ".mom". Only the connection string is
            // projected.
            var connectionString = await _truckContext.company
                .Where(c => c.domain_name == compname)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            // An unknown domain throws KeyNotFoundException before any company database is opened.
            if (connectionString == null)
                throw new KeyNotFoundException("Company not found");

            // Create the database context dynamically using the connection string
            using (var context = _childDbContextFactory.CreateDbContext(connectionString.connection_string))
            {
                // Soft-deleted invoices (Isdeleted true) are skipped even when their reference
                // matches.
                var invoice = await context.Invoice_Creations
                    .FirstOrDefaultAsync(mf => mf.invoice_refid == invoiceRefNo
                        && mf.Isdeleted == false);

                // The context is disposed when the using block exits, so the caller gets an entity
                // that is no longer tracked.
                return invoice; // Return null if no data found
            }
        }

        /// <summary>
        /// Builds an Invoice_GetById for one invoice. It holds the invoice header, the mechanic's
        /// full name, the invoice's own component lines and the full list of active repair
        /// components. Returns null when the invoice is missing or deleted, or when either join
        /// finds no match.
        /// </summary>
        public async Task<Invoice_GetById> GetById_Invoice(int invoice_id, string? domainname)
        {
            // Fetch the connection string from TruckMasterData.Company
            var compname = domainname + ".mom";
            // This is the same domain-to-connection-string lookup as in the other methods, with
            // the same ".mom" suffix.
            var connectionString = await _truckContext.company
                .Where(c => c.domain_name == compname)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            // An unknown company throws here instead of returning null.
            if (connectionString == null)
                throw new KeyNotFoundException("Company not found");

            // Create the database context dynamically using the connection string
            using (var context = _childDbContextFactory.CreateDbContext(connectionString.connection_string))
            {
                // Query Invoice_Creation and join with Repair_System and User_Creation for mechanic details
                var invoiceDetails = await context.Invoice_Creations
                    .Where(invoice => invoice.invoice_Id == invoice_id && invoice.Isdeleted == false)
                    .Join(
                        context.Repair_Systems,
                        invoice => invoice.repair_Id, // Join key from Invoice_Creation
                        repair => repair.repair_Id,      // Join key from Repair_System
                        (invoice, repair) => new { invoice, repair } // Anonymous type to combine results
                    )
                    .Join(
                        context.User_Creations,
                        combined => combined.repair.user_id, // Join key from Repair_System
                        user => user.user_id,             // Join key from User_Creation
                        (combined, user) => new Invoice_GetById
                        {
                            invoice_Id = combined.invoice.invoice_Id,
                            invoice_refid = combined.invoice.invoice_refid,
                            startingkm = combined.invoice.startingkm,
                            endingkm = combined.invoice.endingkm,
                            Total = combined.invoice.total,
                            invoicedate = combined.invoice.invoice_date,
                            mechanic_name = user.firstname,
                            invoice_mode = combined.invoice.invoice_mode,
                            invoice_status = combined.invoice.invoice_status,
                            type = combined.invoice.type,
                        })
                    .FirstOrDefaultAsync();

                // Both joins above are inner joins, so an invoice whose repair_Id has no
                // Repair_System row, or whose repair's user_id has no user, gives null here and
                // skips the component queries.
                if (invoiceDetails != null)
                {
                    // Query for repair component names based on invoice_id
                    var repairComponents = await context.Invoice_RepairComponents
                        .Where(repairComponent => repairComponent.invoice_Id == invoiceDetails.invoice_Id)
                        .Join(
                            context.Repair_Components,
                            invoice_repair => invoice_repair.repcomponent_Id,
                            repairComponent => repairComponent.repair_component_id,
                            (invoice_repair, repairComponent) => new Invoice_RepairComponent_GetById
                            {
                                component_name = repairComponent.component,
                                quantity = invoice_repair.quantity,
                                amount = invoice_repair.amount,
                                total = invoice_repair.total,
                            })
                        .ToListAsync();

                    // Assign the list of repair component names to the repair_list field
                    invoiceDetails.RepairComponentList = repairComponents;

                    //list of repair component list
                    var repairComponentList = await context.Repair_Components.Where(a => a.Isdeleted == false).Select(repair => new Invoice_RepairComponent_GetById
                    {
                        repair_component_id = repair.repair_component_id,
                        component_name = repair.component,
                        quantity = 0,
                        amount = 0,
                        total = 0
                    }).ToListAsync();

                    // RepairComponent holds every non-deleted catalogue component with quantity,
                    // amount and total set to 0. RepairComponentList holds only this invoice's
                    // lines with their stored values. The component lines' join does not filter on
                    // Isdeleted, so lines that point at deleted components still appear there.
                    invoiceDetails.RepairComponent = repairComponentList;
                }

                // Returns null when the invoice was not found, or the invoice with both component
                // lists filled.
                return invoiceDetails; // Return the invoice with the repair component names
            }
        }

        /// <summary>
        /// Records an approve or cancel decision for an invoice, updates the invoice and repair
        /// status, and notifies the invoice's mechanic. Returns the updated invoice entity.
        /// </summary>
        public async Task<Invoice_Creation> ApproveDenyInvoice(Invoice_Status invoice_Status, string? domainname)
        {
            // This builds the same "<domain>.mom" key used by the other lookups.
            var compname = domainname + ".mom";
            var connectionString = await _truckContext.company
                .Where(c => c.domain_name == compname)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            // Every failure in this method is a KeyNotFoundException, except a failed push send,
            // which is rethrown as a plain Exception.
            if (connectionString == null)
                throw new KeyNotFoundException("Company not found");

            using (var context = _childDbContextFactory.CreateDbContext(connectionString.connection_string))
            {
                // The invoice is loaded through the tracked context, so the status change made to
                // it below is written by the second SaveChangesAsync.
                var invoice = await context.Invoice_Creations
                    .FirstOrDefaultAsync(status => status.invoice_Id == invoice_Status.invoiceid && status.Isdeleted == false);

                if (invoice == null)
                    throw new KeyNotFoundException("Invoice id not found.");

                // This checks that the mechanic_id sent in the request is an active user. It is a
                // separate check from the invoice's own created_by, which the notification and FCM
                // token lookup use.
                var mechanicUser = await context.User_Creations
                    .FirstOrDefaultAsync(mechanic => mechanic.user_id == invoice_Status.mechanic_id && mechanic.Isdeleted == false);

                if (mechanicUser == null)
                    throw new KeyNotFoundException("Mechanic id not found.");

                // The log takes the decision and comments from the request and copies the audit
                // fields (created_by, created_at, updated_at, Isdeleted) from the invoice.
                var invoiceLog = new Invoice_Log
                {
                    invoice_Id = invoice_Status.invoiceid,
                    mechanic_id = invoice_Status.mechanic_id,
                    repair_id = invoice.repair_Id,
                    status = invoice_Status.status,
                    comments = invoice_Status.rejection_comments,
                    created_by = invoice.created_by,
                    created_at = invoice.created_at,
                    Updatedon = invoice.updated_at,
                    Isdeleted = invoice.Isdeleted
                };
                // This first save commits only the log row, so the log remains even if a later
                // step throws. Saving here also lets EF Core fill a store-generated invlogs_Id
                // before the notification reads it as reference_id.
                context.Invoice_Logs.Add(invoiceLog);
                await context.SaveChangesAsync();

                //invoice status
                if (invoice_Status.status == Inovice_Status.Approved)
                {
                    // Approved is stored as the invoice's new status.
                    invoice.invoice_status = Inovice_Status.Approved;
                }
                // Rejected is stored as is. Any other status leaves invoice_status
                // unchanged.
                if (invoice_Status.status == Inovice_Status.Rejected)
                {
                    invoice.invoice_status = invoice_Status.status;
                }

                //repair status
                if (invoice_Status.status == Inovice_Status.Approved)
                {
                    // The repair is looked up through the invoice's repair_Id, not any id from the
                    // request.
                    var repairStatus = await context.Repair_Systems
                        .FirstOrDefaultAsync(status => status.repair_Id == invoice.repair_Id && status.is_deleted == false);

                    if (repairStatus == null)
                        throw new KeyNotFoundException("Repair id not found.");

                    // repair_status is stored as the number of the RepairStatus.
                    repairStatus.repair_status = RepairStatus.Processing;
                }
                else
                {
                    // Every status other than Approved lands here, so a repair is set to
                    // Cancelled even when the invoice status was left unchanged.
                    var repairStatus = await context.Repair_Systems
                        .FirstOrDefaultAsync(status => status.repair_Id == invoice.repair_Id && status.is_deleted == false);

                    if (repairStatus == null)
                        throw new KeyNotFoundException("Repair id not found.");

                    // As in the approve branch, a missing or deleted repair throws before anything
                    // further is saved.
                    repairStatus.repair_status = RepairStatus.Cancelled;
                }

                //notification
                var notification = new Notification_Creation
                {
                    type = "invoice",
                    mechanic_id = invoice.created_by,
                    user_id = mechanicUser.user_id,
                    issend = true,
                    is_userorvendor = false,
                    reference_id = invoiceLog.invlogs_Id,
                };

                // The stored notification uses the request's status word, while the push payloads
                // above use the invoice's new status.
                if (invoice_Status.status == Inovice_Status.Approved)
                {
                    // For Approved this reads "Invoice has been Approved".
                    notification.title = $"Invoice has been {invoice_Status.status}";
                    // The text includes invoice_refid so the mechanic can tell which invoice is
                    // meant.
                    notification.content = $"Your Invoice with reference ID: {invoice.invoice_refid} has been {invoice_Status.status}. please proceed further.";
                }
                else
                {
                    // Both Rejected and any other status get the "deny" title.
                    notification.title = $"Invoice has been deny";
                    // Here the content carries the raw request status, for example "... has been
                    // Rejected.".
                    notification.content = $"Your Invoice with reference ID: {invoice.invoice_refid} has been {invoice_Status.status}.";
                }

                // mechanic_id comes from the invoice, and user_id comes from the request's
                // mechanic row checked earlier.
                context.Notification_Creations.Add(notification);
                // This second save writes the notification, the invoice status and the repair
                // status together.
                await context.SaveChangesAsync();

                //fcm token
                var fcmToken = await context.User_Creations
                    .Where(a => a.Isdeleted == false && a.user_id == invoice.created_by)
                    .Select(a => a.fcmtoken)
                    .FirstOrDefaultAsync();

                ///////////////////////////////////////////////////////////////////
                /***************************ANDROID******************************/
                ///////////////////////////////////////////////////////////////////

                var messageInvoiceAndroid = new
                {
                    message = new
                    {
                        token = fcmToken,
                        android = new
                        {
                            notification = new
                            {
                                title = $"Invoice has been {invoice.invoice_status}",
                                body = $"Your Invoice with reference ID: {invoice.invoice_refid} has been {invoice.invoice_status}",
                                sound = "default",
                            }
                        }
                    }
                };

                ///////////////////////////////////////////////////////////////////
                /***************************IOS******************************/
                ///////////////////////////////////////////////////////////////////

                var messageInvoiceIos = new
                {
                    message = new
                    {
                        token = fcmToken, // iOS device token
                        apns = new // Add APNS specific details
                        {
                            payload = new
                            {
                                aps = new
                                {
                                    alert = new
                                    {
                                        title = $"Invoice has been {invoice.invoice_status}",
                                        body = $"Your Invoice with reference ID: {invoice.invoice_refid} has been {invoice.invoice_status}",
                                    },
                                    sound = "default", // Play sound for notification
                                    badge = 0        // Add badge if needed, e.g., 1
                                }
                            }
                        }
                    }
                };

                // Both payloads target the same token, read from the invoice's mechanic. The push
                // title uses the new invoice_status, so an approved invoice reads "Invoice has
                // been Approved". When no active user matches, the token is null and no
                // device is reached.
                try
                {
                    // The Android payload is sent first. If it throws, the iOS send is skipped.
                    await SendFCMv1($"{_config["Firebase:ProjectId"]}", messageInvoiceAndroid);
                    // By this point both database saves are done, so a push failure does not undo
                    // the log or the status changes.
                    await SendFCMv1($"{_config["Firebase:ProjectId"]}", messageInvoiceIos);
                }
                catch (Exception ex)
                {
                    // Only the inner exception's message is kept in the new exception.
                    throw new Exception($"Failed to send notification: {ex.Message}");
                }

                // The returned entity already carries the new invoice_status that the second save
                // wrote.
                return invoice;
            }
        }
    }
}
