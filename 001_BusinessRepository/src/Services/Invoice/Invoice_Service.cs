/*
 * Creates, soft-deletes and edits invoices that live in a per-company database. Each method first
 * turns the domain name into a company domain by appending ".mom" and looks up that company's
 * connection string in _truckContext, throwing KeyNotFoundException when no row matches. It then
 * opens a child context from _childDbContextFactory for that connection string, which is disposed
 * when the method returns. Uploaded documents are written under wwwroot with a GUID file name, and
 * only the relative URL is stored on the invoice.
 */
using BusinessRepository.Services.Data;
using BusinessRepository.IServices.IInvoice;
using BusinessRepository.IServices.IUser;
using DataLayer.Data;
using DataLayer.Models.Enums;
using DataLayer.Models.Child.Invoice;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.User;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.Invoices;
using DataLayer.Models.Request.Repair;
using DataLayer.Models.Response.Invoice;
using DataLayer.Models.Response.Repair;
using DataLayer.Models.Response.User;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.IO;

namespace BusinessRepository.Services.Invoice
{
    public partial class Invoice_Service : IInvoice_Service
    {
        /// <summary>
        /// Saves a new invoice and an "Invoice Sent" log entry in two separate saves, returning a
        /// detached copy of the invoice.
        /// </summary>
        public async Task<Invoice_Creation> Get_AddInvoice(Invoice_Create invoice_Create, string domainname)
        {
            // Bundles the request with the derived company domain, so a domainname of "acme" is
            // looked up as "acme.mom".
            var invoice_comp = new
            {
                invoice_Create,
                companyName = domainname + ".mom"
            };

            var companyResult = await _truckContext.company
                .Where(c => c.domain_name == invoice_comp.companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            // The company is checked before any file is written, so an unknown company leaves
            // nothing on disk.
            if (companyResult == null)
                throw new KeyNotFoundException("Company not found");

            string documentUrl = null;

            // A null or zero-length upload is skipped and documentUrl stays null, so the invoice
            // is stored without a document.
            if (invoice_comp.invoice_Create.document != null && invoice_comp.invoice_Create.document.Length > 0)
            {
                var documentExtension = UploadExtensions.Document(invoice_comp.invoice_Create.document);

                string uploadFolder = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                // The GUID name keeps two uploads with the same original name from overwriting
                // each other; the value from UploadExtensions.Document is appended to it as the
                // extension.
                string uniqueFileName = Guid.NewGuid().ToString() + documentExtension;
                string filePath = Path.Combine(uploadFolder, uniqueFileName);

                // CreateDirectory does nothing when the folder already exists, so this runs safely
                // on every upload.
                Directory.CreateDirectory(uploadFolder);

                const int maxRetries = 3;
                const int delayBetweenRetries = 100;

                // Up to three attempts, 100 ms apart, for IOException only; FileShare.None makes a
                // competing open fail, and FileMode.Create truncates whatever an earlier attempt
                // left. On the third failure a new IOException carrying the original message is
                // thrown and no invoice is saved.
                for (int attempt = 0; attempt < maxRetries; attempt++)
                {
                    try
                    {
                        await using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await invoice_comp.invoice_Create.document.CopyToAsync(fileStream);
                        }
                        // Leaves the loop after the first successful copy so the file is written
                        // only once.
                        break;
                    }
                    catch (IOException ex)
                    {
                        if (attempt == maxRetries - 1)
                            throw new IOException("Error saving image: " + ex.Message);

                        await Task.Delay(delayBetweenRetries);
                    }
                }

                // The URL is relative to the web root and matches the wwwroot/Images folder used
                // above.
                documentUrl = $"/Images/{uniqueFileName}";
            }

            using var _childDbContext = _childDbContextFactory.CreateDbContext(companyResult.connection_string);

            // The creator's profile_signature becomes authorised_sign on both the saved and the
            // returned invoice.
            var creator = await _childDbContext.user_creations
                .Where(c => c.user_id == invoice_comp.invoice_Create.created_by)
                .Select(c => new { c.firstname, c.profile_signature })
                .FirstOrDefaultAsync();

            var newInvoice = new Invoice_Creation
            {
                invoice_refid = invoice_comp.invoice_Create.invoice_refid,
                repair_Id = invoice_comp.invoice_Create.repair_Id,
                send_to = invoice_comp.invoice_Create.send_to,
                bill_to = invoice_comp.invoice_Create.bill_to,
                invoice_date = invoice_comp.invoice_Create.invoice_date,
                due_date = invoice_comp.invoice_Create.due_date,
                sub_amount = invoice_comp.invoice_Create.sub_amount,
                tax = invoice_comp.invoice_Create.tax,
                tax_type = invoice_comp.invoice_Create.tax_type,
                total = invoice_comp.invoice_Create.total,
                notes_term = invoice_comp.invoice_Create.notes_term,
                document = documentUrl,
                invoice_status = invoice_comp.invoice_Create.invoice_status,
                created_by = invoice_comp.invoice_Create.created_by,
                created_at = DateTime.UtcNow,
                authorised_sign = creator.profile_signature,
            };
         
            _childDbContext.Invoice_Creations.Add(newInvoice);
            // The invoice must be saved before the log is built, because the save is what fills
            // newInvoice.invoice_Id with the store-generated key that the log refers to.
            await _childDbContext.SaveChangesAsync();

            var lastLog = await _childDbContext.Invoice_Logs
                .OrderByDescending(t => t.invlogs_Id)
                .FirstOrDefaultAsync();

            // The reference is the highest existing invlogs_Id plus one: if the last log has id 41
            // the new ref is "TLog-42", and an empty table gives "TLog-1".
            string newref = lastLog == null ? "TLog-1" : $"TLog-{lastLog.invlogs_Id + 1}";

            var invoice_log = new Invoice_Log
            {
                invlogs_refid = newref,
                invoice_Id = newInvoice.invoice_Id,
                label = "Invoice Sent",
                description = $"Created on {DateTime.UtcNow:MM-dd-yyyy hh:mm tt}",
                icons = Icons.Mail,
                is_Completed = true,
                created_at = DateTime.UtcNow,
                created_by = invoice_comp.invoice_Create.created_by
            };

            _childDbContext.Invoice_Logs.Add(invoice_log);
            await _childDbContext.SaveChangesAsync();

            // The returned object is a new, untracked Invoice_Creation built from the request plus
            // the generated id; its created_at is read from the clock again, so it can differ
            // slightly from the stored value.
            var accInv = new Invoice_Creation
            {
                invoice_Id = newInvoice.invoice_Id,
                invoice_refid = invoice_comp.invoice_Create.invoice_refid,
                repair_Id = invoice_comp.invoice_Create.repair_Id,
                send_to = invoice_comp.invoice_Create.send_to,
                bill_to = invoice_comp.invoice_Create.bill_to,
                invoice_date = invoice_comp.invoice_Create.invoice_date,
                due_date = invoice_comp.invoice_Create.due_date,
                sub_amount = invoice_comp.invoice_Create.sub_amount,
                tax = invoice_comp.invoice_Create.tax,
                tax_type = invoice_comp.invoice_Create.tax_type,
                total = invoice_comp.invoice_Create.total,
                notes_term = invoice_comp.invoice_Create.notes_term,
                document = documentUrl,
                invoice_status = invoice_comp.invoice_Create.invoice_status,
                created_by = invoice_comp.invoice_Create.created_by,
                created_at = DateTime.UtcNow,
                authorised_sign = creator.profile_signature
            };

            return accInv;
        }

        /// <summary>
        /// Soft-deletes an invoice by setting Isdeleted and hard-deletes its repair component rows;
        /// returns false when no invoice has that id, true otherwise.
        /// </summary>
        public async Task<bool> Update_InvoiceStatus(int id, string domainname)
        {
            var companyName = domainname + ".mom";

            var companyResult = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (companyResult == null)
                throw new KeyNotFoundException("Company not found");

            using var _childDbContext = _childDbContextFactory.CreateDbContext(companyResult.connection_string);

            // FindAsync looks the invoice up by primary key.
            var exInvoice = await _childDbContext.Invoice_Creations.FindAsync(id);
            if (exInvoice == null) return false;

            exInvoice.Isdeleted = true;
            _childDbContext.Invoice_Creations.Update(exInvoice);

            // A successful save here commits both the Isdeleted flag and the component removals
            // together. If the lookup or this save throws, the exception is caught and control
            // goes on to the save below.
            try
            {
                var existinginvcrepaircompo = await _childDbContext.Invoice_Repaircomponents.Where(l => l.invoice_Id == id).ToListAsync();
                _childDbContext.Invoice_Repaircomponents.RemoveRange(existinginvcrepaircompo);
                await _childDbContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {}

            // When the save above succeeded, no changes are pending and this call writes nothing
            // more.
            await _childDbContext.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Overwrites the editable fields of an existing invoice and returns the tracked entity
        /// after saving. invoice_status, created_by, created_at and authorised_sign are left as
        /// stored.
        /// </summary>
        public async Task<Invoice_Creation> Get_EditInvoice(Invoice_Create invoice_Create, int invoiceid, string domainname)
        {
            var invoice_comp = new
            {
                invoice_Create,
                invoiceid,
                companyName = domainname + ".mom"
            };

            var companyResult = await _truckContext.company
                .Where(c => c.domain_name == invoice_comp.companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (companyResult == null)
                throw new KeyNotFoundException("Company not found");

            using var _childDbContext = _childDbContextFactory.CreateDbContext(companyResult.connection_string);

            // Update Invoice_Creation
            var existingInvoice = await _childDbContext.Invoice_Creations.FindAsync(invoice_comp.invoiceid);
            // Unlike Update_InvoiceStatus, a missing invoice throws here instead of returning
            // false.
            if (existingInvoice == null) throw new KeyNotFoundException("Invoice_Creation not found");

            existingInvoice.invoice_refid = invoice_comp.invoice_Create.invoice_refid;
            existingInvoice.repair_Id = invoice_comp.invoice_Create.repair_Id;
            existingInvoice.send_to = invoice_comp.invoice_Create.send_to;
            existingInvoice.bill_to = invoice_comp.invoice_Create.bill_to;
            existingInvoice.invoice_date = invoice_comp.invoice_Create.invoice_date;
            existingInvoice.due_date = invoice_comp.invoice_Create.due_date;
            existingInvoice.sub_amount = invoice_comp.invoice_Create.sub_amount;
            existingInvoice.tax = invoice_comp.invoice_Create.tax;
            existingInvoice.tax_type = invoice_comp.invoice_Create.tax_type;
            existingInvoice.total = invoice_comp.invoice_Create.total;
            existingInvoice.notes_term = invoice_comp.invoice_Create.notes_term;
            // The document is replaced only when a new file is sent; otherwise the stored path is
            // kept. Edited uploads go to wwwroot/uploads/invoices in a single write attempt, not
            // to the Images folder used on create.
            if (invoice_comp.invoice_Create.document != null)
            {
                var documentExtension = UploadExtensions.Document(invoice_comp.invoice_Create.document);

                string uploadFolder = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "uploads", "invoices");
                string uniqueFileName = Guid.NewGuid().ToString() + documentExtension;
                Directory.CreateDirectory(uploadFolder);
                await using (FileStream fileStream = new FileStream(Path.Combine(uploadFolder, uniqueFileName), FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    await invoice_comp.invoice_Create.document.CopyToAsync(fileStream);
                }
                existingInvoice.document = $"/uploads/invoices/{uniqueFileName}";
            }

            // Update marks the whole entity as modified, so every column is written, not only the
            // ones that changed.
            _childDbContext.Invoice_Creations.Update(existingInvoice);
            await _childDbContext.SaveChangesAsync();

            return existingInvoice;
        }
    }
}
