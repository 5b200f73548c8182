/*
 * Updates invoices in a tenant database found through the company's domain name plus ".mom".
 * UpdateInvoice can first store an uploaded document under wwwroot/Images with a GUID file name,
 * trying up to three times. It then overwrites the invoice's fields from the request and saves.
 * Finally it hands each requested component line to
 * _repairComponent_Service.UpdateInvoicerepaircomponent. GetRepairComponentsAsync separately lists
 * the repair component rows of one repair.
 */
using BusinessRepository.Services.Data;
using BusinessRepository.IServices.IInvoice;
using BusinessRepository.Strips;
using DataLayer.Data;
using DataLayer.Models.Child.Invoice;
using DataLayer.Models.Request.Invoices;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Invoice
{
    public partial class Invoice_Service : IInvoice_Service
    {
        /// <summary>
        /// Returns every repair_Components row whose repair_id equals id, or an empty list if there
        /// are none. It throws KeyNotFoundException when the company is not found.
        /// </summary>
        private async Task<List<DataLayer.Models.Child.Repair.RepairComponents>> GetRepairComponentsAsync(int id, string domainname)
        {
            var companyName = $"{domainname}.mom";
            var companyDetails = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (companyDetails == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            // The context is disposed on return, so the listed entities are no longer tracked.
            using var context = _childDbContextFactory.CreateDbContext(companyDetails.connection_string);
            var repairComponents = await context.repair_Components
                .Where(p => p.repair_id == id)
                .ToListAsync();

            return repairComponents;
        }


        public async Task<Invoice_Creation> UpdateInvoice(Invoice_Update invoice_Update, string domainname)
        {
            var companyName = $"{domainname}.mom";


            var companyDetails = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (companyDetails == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            string imagePath = null;
            // A null or empty upload leaves imagePath null, and the invoice then keeps its current
            // document.
            if (invoice_Update.document != null && invoice_Update.document.Length > 0)
            {
                var documentExtension = UploadExtensions.Document(invoice_Update.document);

                string uploadsFolder = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                // The extension from UploadExtensions.Document is appended to a new GUID, so each
                // upload gets its own file name.
                string uniqueFileName = Guid.NewGuid().ToString() + documentExtension;
                string filePath = Path.Combine(uploadsFolder, uniqueFileName);

                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(uploadsFolder);

                // Attempts 0 and 1 wait 100 ms after an IOException and try again. On attempt 2 it
                // throws a new IOException carrying the last message. Other exception types are
                // not caught and end the call at once.
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    try
                    {
                        // FileMode.Create truncates whatever an earlier failed attempt left in the
                        // same file.
                        await using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await invoice_Update.document.CopyToAsync(fileStream);
                        }
                        break; // If successful, break out of the loop
                    }
                    catch (IOException ex)
                    {
                        if (attempt == 2)
                        {
                            throw new IOException($"Error saving image: {ex.Message}");
                        }
                        await Task.Delay(100); // Wait for 100ms before retrying
                    }
                }

                // A web-relative path is stored rather than the disk path.
                imagePath = "/Images/" + uniqueFileName;
            }

            using var context = _childDbContextFactory.CreateDbContext(companyDetails.connection_string);

            // The linked Repair_System is loaded together with the invoice.
            var invoice = await context.Invoice_Creations
                .Include(i => i.Repair_System)
                .FirstOrDefaultAsync(i => i.invoice_Id == invoice_Update.invoice_Id);

            if (invoice == null)
            {
                throw new KeyNotFoundException("Invoice not found");
            }

            // This writes back the same id the invoice was just found by.
            invoice.invoice_Id = invoice_Update.invoice_Id;
            invoice.repair_Id = invoice_Update.repair_Id;
            invoice.send_to = invoice_Update.send_to;
            invoice.bill_to = invoice_Update.bill_to;
            invoice.invoice_date = invoice_Update.invoice_date;
            invoice.due_date = invoice_Update.due_date;
            invoice.sub_amount = invoice_Update.sub_amount;
            invoice.tax = invoice_Update.tax;
            invoice.tax_type = invoice_Update.tax_type;
            invoice.total = invoice_Update.total;
            invoice.notes_term = invoice_Update.notes_term;
            // The stored document is replaced only when a new file was saved above.
            invoice.document = imagePath ?? invoice.document;
            invoice.invoice_status = invoice_Update.invoice_status;
            invoice.updated_by = invoice_Update.updated_by;
            invoice.updated_at = DateTime.UtcNow;

            // Invoice changes are committed before the component loop, so a failure in any
            // component update leaves them saved.
            await context.SaveChangesAsync();

            // Components are updated one at a time, in request order. Each update receives
            // domainname so it can find the same tenant.
            foreach (var repairComponent in invoice_Update.components)
            {
                var invoiceRepaircomponent = await context.Invoice_Repaircomponents
                    .FirstOrDefaultAsync(rc => rc.inv_repairid == repairComponent.inv_repairid);

                // Only component, amount, cost and inv_repairid are passed on to the component
                // service.
                var repaircomp = new DataLayer.Models.Request.Invoices.Update_Invoicerepaicomp
                {
                    component = repairComponent.component,
                    amount = repairComponent.amount,
                    cost = repairComponent.cost,
                    inv_repairid = repairComponent.inv_repairid
                };

               await _repairComponent_Service.UpdateInvoicerepaircomponent(repaircomp, domainname);
            }

            return invoice;
        }
    }
}
