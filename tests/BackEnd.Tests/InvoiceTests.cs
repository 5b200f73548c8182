/*
 * Exercises the invoice services against per-test company databases from the shared
 * BackEndFixture. SeedAsync writes users, plus either a repair or a driver inspection, straight
 * into the child database. TwoInvoicesAsync goes through Create_Repair, the invoice service and
 * the component service to build two invoices whose totals follow from their lines. Each test then
 * drives one service call and checks the returned object together with the rows, files, logs,
 * notifications and push messages it produced. Every test uses its own domain, so rows from other
 * tests never appear in a count or list.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using BusinessRepository.IServices.IInvoice;
using BusinessRepository.IServices.IRepair;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Invoice;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
using DataLayer.Models.QueryParameters;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Invoices;
using DataLayer.Models.Request.Repair;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The fixture is shared, so each test passes a domain of its own to every call.
    /// </summary>
    public class InvoiceTests : IClassFixture<BackEndFixture>
    {
        private readonly BackEndFixture _fx;
        public InvoiceTests(BackEndFixture fx) => _fx = fx;

        // A service manager (8, who signs), a fleet manager (3, role 3) and a repair (its id returned);
        // when opened, a driver's inspection (50) for Create_Repair instead of the repair.
        private async Task<int> SeedAsync(string domain, bool opened = false)
        {
            // Creates the company and its empty child database. Every later call uses this same
            // domain string.
            await _fx.AddCompanyAsync(domain);
            using var db = _fx.Company(domain);
            db.user_creations.AddRange(
                new User_Creation { user_id = 8, firstname = "Sam", email = "sam@shop.test", profile_signature = "/sign/sam.png", roles = 2 },
                new User_Creation { user_id = 3, firstname = "Fay", lastname = "Fleet", email = "fay@fleet.test", phone = "555-0103", created_at = new DateTime(2026, 1, 5), roles = 3 });
            // In this branch no repair is saved and 0 is returned. Callers create the repair with
            // Create_Repair against inspection 50, made here by user 7 on vehicle 30.
            if (opened)
            {
                db.user_creations.Add(new User_Creation { user_id = 7, firstname = "Dan" });
                db.vehicle_creations.Add(new Vehicle_Creation { vc_id = 30 });
                db.Inspection_Creations.Add(new Inspection_Creation { Inspec_Id = 50, user_id = 7, vc_id = 30 });
                await db.SaveChangesAsync();
                return 0;
            }
            // The reference is set by hand to "RE0-1". The byinvoice test expects the same
            // reference on a repair from Create_Repair.
            var repair = new Repair_System { repair_refid = "RE0-1", repair_name = "Brake job", type_of_repair = 1, user_id = 8 };
            db.repair_Systems.Add(repair);
            await db.SaveChangesAsync();
            // repair_Id is assigned by SaveChangesAsync, so it is read only after the save.
            return repair.repair_Id;
        }

        /// <summary>
        /// Every invoice is sent to user 3 (Fay) and created by user 8 (Sam). With tax 0,
        /// sub_amount equals total. The document is optional and left null unless passed.
        /// </summary>
        private static Invoice_Create NewInvoice(int repairId, string refid, decimal total, IFormFile document = null) => new Invoice_Create
        {
            invoice_refid = refid, repair_Id = repairId, send_to = 3, bill_to = "Acme Fleet", invoice_date = new DateOnly(2026, 3, 1), due_date = new DateOnly(2026, 3, 31),
            sub_amount = total, tax = 0, tax_type = "GST", total = total, notes_term = "30 days", invoice_status = Inovice_Status.Created, created_by = 8, document = document,
        };

        // A repair opened by Create_Repair with two components, and two invoices for it (INV-1, INV-2),
        // each with a line per component at cost 10 and quantity 1 and 3.
        private async Task<List<Invoice_Creation>> TwoInvoicesAsync(string domain)
        {
            await SeedAsync(domain, opened: true);
            var repair = await _fx.Get<IRepair_service>().Create_Repair(new Repair_Create
            {
                repair_name = "Brake job", type_of_repair = 1, user_id = 8, inspection_id = 50, created_by = 7,
                components = new() { new RepairComponents_Create { component = "Pad", issue = "Worn" }, new RepairComponents_Create { component = "Rotor", issue = "Scored" } },
            }, domain);
            var lines = _fx.Get<IRepairComponent_Service>();
            var parts = await lines.GetRepairComponentByRepairId(repair.repair_Id, domain);
            var invoices = new List<Invoice_Creation>();
            foreach (var (refid, quantity) in new[] { ("INV-1", 1m), ("INV-2", 3m) })
            {
                // The total is 20 × quantity because the two lines each cost 10 × quantity: 20 for
                // INV-1 and 60 for INV-2.
                var invoice = await _fx.Get<IInvoice_Service>().Get_AddInvoice(NewInvoice(repair.repair_Id, refid, 20m * quantity), domain);
                foreach (var part in parts)
                    await lines.CreateInvoicerepaircomponent(new Create_Invoicerepaicomp { component = part.component, repcomponent_Id = part.repair_component_id, quantity = quantity, cost = 10m, amount = 10m * quantity, invoice_Id = invoice.invoice_Id }, invoice.invoice_Id, domain);
                invoices.Add(invoice);
            }
            return invoices;
        }

        [Fact]
        public async Task Creates_an_invoice_with_its_document_signature_and_log()
        {
            var repairId = await SeedAsync("adds");
            var bytes = new byte[] { 37, 80, 68, 70 };
            // Four bytes under a .pdf name; the service keeps the extension when it stores the
            // file.
            var document = new FormFile(new MemoryStream(bytes), 0, bytes.Length, "document", "bill.pdf");

            var invoice = await _fx.Get<IInvoice_Service>().Get_AddInvoice(NewInvoice(repairId, "INV-1", 120m, document), "adds");

            // The stored document path is web-rooted under /Images/. It is read back below from
            // wwwroot under the working directory, unlike the company logo, which is read straight
            // from the working directory.
            Assert.StartsWith("/Images/", invoice.document);
            Assert.EndsWith(".pdf", invoice.document);
            // authorised_sign equals the profile_signature of user 8, who is the invoice's
            // created_by.
            Assert.Equal(("GST", "/sign/sam.png"), (invoice.tax_type, invoice.authorised_sign));
            Assert.Equal(bytes, await File.ReadAllBytesAsync(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", invoice.document.TrimStart('/'))));
            using var db = _fx.Company("adds");
            var stored = await db.Invoice_Creations.SingleAsync();
            Assert.Equal(("INV-1", "/sign/sam.png", 120m), (stored.invoice_refid, stored.authorised_sign, stored.total.Value));
            var log = await db.Invoice_Logs.SingleAsync();
            // Creating an invoice also writes its first log, reference TLog-1 with label "Invoice
            // Sent".
            Assert.Equal(("TLog-1", "Invoice Sent", invoice.invoice_Id), (log.invlogs_refid, log.label, log.invoice_Id));
        }

        [Fact]
        public async Task Edits_an_invoice_and_its_lines()
        {
            var repairId = await SeedAsync("edits");
            var service = _fx.Get<IInvoice_Service>();
            var invoice = await service.Get_AddInvoice(NewInvoice(repairId, "INV-1", 100m), "edits");
            var line = await _fx.Get<IRepairComponent_Service>().CreateInvoicerepaircomponent(new Create_Invoicerepaicomp { component = "Pad", amount = 1, cost = 100m, invoice_Id = invoice.invoice_Id }, invoice.invoice_Id, "edits");

            // The update carries the line's inv_repairid, so the service rewrites that existing
            // line; with one line, Single below reads it back.
            var updated = await service.UpdateInvoice(new Invoice_Update
            {
                invoice_Id = invoice.invoice_Id, repair_Id = repairId, send_to = 3, bill_to = "Acme Fleet", total = 160m, tax_type = "VAT", invoice_status = Inovice_Status.Pending, updated_by = 8,
                components = new() { new Update_Invoicerepaicomp { inv_repairid = line.inv_repairid, component = "Pads", amount = 2, cost = 80m } },
            }, "edits");
            Assert.Equal((160m, "VAT", Inovice_Status.Pending), (updated.total.Value, updated.tax_type, updated.invoice_status.Value));
            using (var db = _fx.Company("edits"))
                Assert.Equal(("Pads", 80m), (db.Invoice_Repaircomponents.Single().component, db.Invoice_Repaircomponents.Single().cost.Value));

            var bytes = new byte[] { 37, 80, 68, 70 };
            // Get_EditInvoice takes a full Invoice_Create, so even the reference changes. The new
            // document is written to disk.
            var edited = await service.Get_EditInvoice(NewInvoice(repairId, "INV-1b", 90m, new FormFile(new MemoryStream(bytes), 0, bytes.Length, "document", "bill.pdf")), invoice.invoice_Id, "edits");
            Assert.Equal(("INV-1b", 90m), (edited.invoice_refid, edited.total.Value));
            Assert.Equal(bytes, await File.ReadAllBytesAsync(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", edited.document.TrimStart('/'))));
            // An id 9 past the invoice matches nothing in this fresh database and raises
            // KeyNotFoundException.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => service.Get_EditInvoice(NewInvoice(repairId, "X", 1m), invoice.invoice_Id + 9, "edits"));
        }

        [Fact]
        public async Task Refuses_an_invoice_document_of_another_type()
        {
            var repairId = await SeedAsync("doctype");
            var service = _fx.Get<IInvoice_Service>();
            var invoice = await service.Get_AddInvoice(NewInvoice(repairId, "INV-1", 10m), "doctype");
            // A local function, so each call gets a new stream and no call sees another's read
            // position.
            IFormFile Page() => new FormFile(new MemoryStream(new byte[] { 60 }), 0, 1, "document", "page.html");

            // Creating, updating and editing must all refuse the .html document with
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.Get_AddInvoice(NewInvoice(repairId, "INV-2", 10m, Page()), "doctype"));
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.UpdateInvoice(new Invoice_Update { invoice_Id = invoice.invoice_Id, document = Page(), components = new() }, "doctype"));
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.Get_EditInvoice(NewInvoice(repairId, "INV-1", 10m, Page()), invoice.invoice_Id, "doctype"));
        }

        [Fact]
        public async Task Deletes_an_invoice_so_that_the_lists_leave_it_out()
        {
            var invoices = await TwoInvoicesAsync("deletes");
            var service = _fx.Get<IInvoice_Service>();
            var dropped = invoices[1];

            // Update_InvoiceStatus works as a delete. Afterwards only INV-1's two lines remain,
            // and an unknown id returns false.
            Assert.True(await service.Update_InvoiceStatus(dropped.invoice_Id, "deletes"));
            using (var db = _fx.Company("deletes"))
                Assert.Equal(new[] { invoices[0].invoice_Id, invoices[0].invoice_Id }, db.Invoice_Repaircomponents.Select(l => l.invoice_Id));
            Assert.False(await service.Update_InvoiceStatus(dropped.invoice_Id + 9, "deletes"));
            // PageSize -1 returns every row. The count and list leave out the removed invoice, so
            // only INV-1 is left.
            var (all, total) = await service.Get_Invoice_All("deletes", new request_queryParameters { PageSize = -1 });
            Assert.Equal((1, "INV-1"), (total, all.Single().invoice_refid));
        }

        [Fact]
        public async Task Reads_one_invoice_and_its_log()
        {
            var repairId = await SeedAsync("reads");
            var service = _fx.Get<IInvoice_Service>();
            var invoice = await service.Get_AddInvoice(NewInvoice(repairId, "INV-7", 50m), "reads");

            // Add_Invoice_Async reads an invoice by id and returns null for an unknown one.
            Assert.Equal("INV-7", (await service.Add_Invoice_Async(invoice.invoice_Id, "reads")).invoice_refid);
            Assert.Null(await service.Add_Invoice_Async(invoice.invoice_Id + 1, "reads"));
            Assert.Equal("Invoice Sent", (await service.Get_Logs_By_Invoice_Id(invoice.invoice_Id, "reads")).Single().label);
            // An invoice id with no logs returns null, not an empty list.
            Assert.Null(await service.Get_Logs_By_Invoice_Id(invoice.invoice_Id + 1, "reads"));
        }

        [Fact]
        public async Task Reads_an_invoice_with_its_recipient_lines_and_grand_total()
        {
            var invoices = await TwoInvoicesAsync("byinvoice");
            var service = _fx.Get<IInvoice_Service>();

            // Fay's first and last names are joined with a space. The repair reference comes from
            // the repair the invoice belongs to.
            var read = await service.Get_Invoicebyid(invoices[1].invoice_Id, 1, "byinvoice");
            Assert.Equal(("INV-2", "Fay Fleet", "RE0-1"), (read.invoice_refid, read.fleet_manager_name, read.repair_refid));
            // Line title and description come from the repair component's name and issue, so
            // INV-2's two lines read Pad/Worn and Rotor/Scored at quantity 3.
            Assert.Equal(new[] { ("REPCOMP-1", "Pad", "Worn", 3m), ("REPCOMP-2", "Rotor", "Scored", 3m) },
                read.invoice_repairComponents.OrderBy(l => l.invrepl_Id).Select(l => (l.invrepl_refid, l.title, l.description, l.quantity.Value)));
            // Grand total for INV-2: two lines × 10 × 3 = 60. For INV-1 it is 2 × 10 × 1 = 20.
            Assert.Equal((60m, 60m), (read.grandtotal, read.total_price));
            Assert.Equal(20m, (await service.Get_Invoicebyid(invoices[0].invoice_Id, 8, "byinvoice")).grandtotal);
            await Assert.ThrowsAsync<KeyNotFoundException>(() => service.Get_Invoicebyid(invoices[1].invoice_Id + 9, 1, "byinvoice"));
        }

        [Fact]
        public async Task Pages_searches_and_sorts_invoices_and_lists_those_sent_to_a_user()
        {
            var repairId = await SeedAsync("lists");
            var service = _fx.Get<IInvoice_Service>();
            await service.Get_AddInvoice(NewInvoice(repairId, "INV-A", 300m), "lists");
            await service.Get_AddInvoice(NewInvoice(repairId, "INV-B", 100m), "lists");
            var other = NewInvoice(repairId, "INV-C", 200m);
            other.send_to = 8;
            await service.Get_AddInvoice(other, "lists");

            // Totals are 300, 100 and 200. Ascending by total with PageSize 2 gives INV-B (100)
            // then INV-C (200), while total still counts all three.
            var (page, total) = await service.Get_Invoice_All("lists", new request_queryParameters { SortBy = "total", PageNumber = 1, PageSize = 2 });
            Assert.Equal(3, total);
            Assert.Equal(new[] { "INV-B", "INV-C" }, page.Select(i => i.invoice_refid));
            // The search is case-insensitive. send_to_name is only the recipient's first name, and
            // repair_name comes from the seeded repair.
            var (found, _) = await service.Get_Invoice_All("lists", new request_queryParameters { SearchTerm = "inv-a", PageSize = -1 });
            Assert.Equal(("INV-A", "Fay", "Brake job"), (found.Single().invoice_refid, found.Single().send_to_name, found.Single().repair_name));

            // Filtering on user_Id 3 keeps invoices sent to Fay and drops INV-C, which was sent to
            // user 8. Descending by total gives INV-A (300) then INV-B (100).
            var (sent, sentTotal) = await service.Get_All_Invoice(new Invoice_Paging { user_Id = 3, SortBy = "total", SortDescending = true, PageNumber = 1, PageSize = -1 }, "lists");
            Assert.Equal(2, sentTotal);
            Assert.Equal(new[] { "INV-A", "INV-B" }, sent.Select(i => i.invoice_refid));
            // type_of_repair 1 reads as "Normal". The service manager fields come from user 8, and
            // the status enum is returned as its name.
            Assert.Equal(("Normal", "Sam", "sam@shop.test", "Created"), (sent[0].repair_type, sent[0].service_manager_name, sent[0].service_manager_email, sent[0].invoice_status));
        }

        [Fact]
        public async Task Lists_invoices_with_their_recipients_name_email_phone_and_status()
        {
            var invoices = await TwoInvoicesAsync("customers");
            var service = _fx.Get<IInvoice_Service>();

            // Search "FAY" matches the recipient regardless of case. "InvoiceId desc" is a column
            // plus a direction, so the newer INV-2 comes first.
            var (list, total) = await service.Invoice_GetAll_Async(new CompanyRequest { Search = "FAY", SortBy = "InvoiceId desc", PageNumber = 1, PageSize = 10 }, "customers");
            Assert.Equal(2, total);
            Assert.Equal(new[] { invoices[1].invoice_Id, invoices[0].invoice_Id }, list.Select(c => c.InvoiceId));
            // register_date is the recipient's created_at of 5 January 2026, formatted
            // day/month/year as "05/01/2026".
            Assert.All(list, c => Assert.Equal(("Fay", "fay@fleet.test", "555-0103", "Created", "05/01/2026"), (c.CustomerName, c.email, c.phone_number, c.Status, c.register_date)));
            // A sort string with extra tokens, here a semicolon, is refused with
            // ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => service.Invoice_GetAll_Async(new CompanyRequest { SortBy = "InvoiceId; drop" }, "customers"));
        }

        [Fact]
        public async Task Changes_an_invoice_status_with_its_log()
        {
            var repairId = await SeedAsync("status");
            var service = _fx.Get<IInvoice_Service>();
            var invoice = await service.Get_AddInvoice(NewInvoice(repairId, "INV-1", 10m), "status");

            // Creation wrote one log, and three status changes follow. Only three logs exist in
            // the end, so one change writes none. The references go on from TLog-1 to TLog-2 and
            // TLog-3.
            await service.Update_Invoicestatus(new Invoice_Status { invoiceid = invoice.invoice_Id, status = Inovice_Status.Created }, "status");
            await service.Update_Invoicestatus(new Invoice_Status { invoiceid = invoice.invoice_Id, status = Inovice_Status.Pending }, "status");
            var rejected = await service.Update_Invoicestatus(new Invoice_Status { invoiceid = invoice.invoice_Id, status = Inovice_Status.Rejected, rejection_comments = "Wrong rate" }, "status");

            // The returned invoice carries the new status and the rejection comment.
            Assert.Equal((Inovice_Status.Rejected, "Wrong rate"), (rejected.invoice_status.Value, rejected.rejection_comments));
            var logs = (await service.Get_Logs_By_Invoice_Id(invoice.invoice_Id, "status")).OrderBy(l => l.invlogs_Id).ToList();
            Assert.Equal(new[] { "Invoice Sent", "Fleet Manager Approval", "Payment Received" }, logs.Select(l => l.label));
            Assert.Equal(new[] { "TLog-1", "TLog-2", "TLog-3" }, logs.Select(l => l.invlogs_refid));
            // An unknown invoice id raises KeyNotFoundException, so no log is written for it.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => service.Update_Invoicestatus(new Invoice_Status { invoiceid = invoice.invoice_Id + 9, status = Inovice_Status.Pending }, "status"));
        }

        // What the push stand-in (stubs/FcmStandIn) was sent for a device.
        private static async Task<JsonArray> PushedTo(string token)
        {
            using var http = new HttpClient();
            // The token is escaped because it goes into a query string. The reply is an array with
            // one element per message sent to that device.
            return await http.GetFromJsonAsync<JsonArray>("https://fcm.googleapis.com/stand-in/messages?token=" + Uri.EscapeDataString(token));
        }

        [Fact]
        public async Task Reads_an_invoice_by_its_reference_unless_deleted()
        {
            var repairId = await SeedAsync("byref");
            var service = _fx.Get<IInvoice_Service>();
            var kept = await service.Get_AddInvoice(NewInvoice(repairId, "INV-1", 10m), "byref");
            var dropped = await service.Get_AddInvoice(NewInvoice(repairId, "INV-2", 20m), "byref");
            await service.Update_InvoiceStatus(dropped.invoice_Id, "byref");

            // CreateInvoice reads an invoice by its reference; both calls return INV-1's id and
            // its total of 10.
            Assert.Equal((kept.invoice_Id, 10m), ((await service.CreateInvoice("INV-1", "byref")).invoice_Id, (await service.CreateInvoice("INV-1", "byref")).total.Value));
            // Once removed through Update_InvoiceStatus, an invoice's reference returns null, like
            // a reference that never existed.
            Assert.Null(await service.CreateInvoice("INV-2", "byref"));
            Assert.Null(await service.CreateInvoice("INV-9", "byref"));
        }

        [Fact]
        public async Task Reads_one_invoice_with_its_repairs_mechanic_its_lines_and_the_component_catalogue()
        {
            var invoices = await TwoInvoicesAsync("byid");
            var service = _fx.Get<IInvoice_Service>();

            var read = await service.GetById_Invoice(invoices[1].invoice_Id, "byid");
            // mechanic_name is Sam, the user on the repair, and Total is INV-2's 60.
            Assert.Equal(("INV-2", "Sam", 60m, new DateOnly(2026, 3, 1), Inovice_Status.Created), (read.invoice_refid, read.mechanic_name, read.Total.Value, read.invoicedate.Value, read.invoice_status.Value));
            // Each INV-2 line has amount 10 × 3 = 30.
            Assert.Equal(new[] { ("Pad", 3m, 30m), ("Rotor", 3m, 30m) }, read.RepairComponentList.Select(l => (l.component_name, l.quantity.Value, l.amount.Value)).OrderBy(l => l.component_name));
            // The component catalogue lists the repair's components with quantity 0, separate from
            // the invoice's lines.
            Assert.Equal(new[] { ("Pad", 0m), ("Rotor", 0m) }, read.RepairComponent.Select(c => (c.component_name, c.quantity.Value)).OrderBy(c => c.component_name));
            Assert.Null(await service.GetById_Invoice(invoices[1].invoice_Id + 1, "byid"));
        }

        [Fact]
        public async Task Approves_an_invoice_with_its_log_the_repairs_status_a_notification_and_a_push_to_the_mechanic()
        {
            var repairId = await SeedAsync("approve");
            // Two GUIDs make the device token unique, so the messages read back belong only to
            // this test.
            var token = "device-" + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            using (var db = _fx.Company("approve"))
            {
                // The FCM token is set on Sam (user 8), the mechanic the approval names, so the
                // push goes to this device.
                db.user_creations.Single(u => u.user_id == 8).fcmtoken = token;
                await db.SaveChangesAsync();
            }
            var service = _fx.Get<IInvoice_Service>();
            var invoice = await service.Get_AddInvoice(NewInvoice(repairId, "INV-3", 10m), "approve");

            var approved = await service.ApproveDenyInvoice(new Invoice_Status { invoiceid = invoice.invoice_Id, mechanic_id = 8, status = Inovice_Status.Approved, rejection_comments = "Fine" }, "approve");

            Assert.Equal(Inovice_Status.Approved, approved.invoice_status.Value);
            using (var db = _fx.Company("approve"))
            {
                var log = db.Invoice_Logs.OrderBy(l => l.invlogs_Id).Last();
                // The new log links the invoice, the mechanic, the repair and the request's status
                // and comment.
                Assert.Equal((invoice.invoice_Id, 8, repairId, Inovice_Status.Approved, "Fine"), (log.invoice_Id, log.mechanic_id, log.repair_id.Value, log.status, log.comments));
                // Approval moves the repair to Processing; rejection, tested next, moves it to
                // Cancelled.
                Assert.Equal(RepairStatus.Processing, db.repair_Systems.Single().repair_status);
                var notification = db.Notification_Creations.Single();
                // The notification points at the approval log through reference_id and is typed
                // "invoice".
                Assert.Equal(("invoice", 8, 8, log.invlogs_Id), (notification.type, notification.mechanic_id.Value, notification.user_id.Value, notification.reference_id.Value));
                Assert.Equal(("Invoice has been Approved", "Your Invoice with reference ID: INV-3 has been Approved. please proceed further."), (notification.title, notification.content));
            }
            var pushed = (await PushedTo(token)).Select(m => m["message"]).ToList();
            // One approval sends two messages to the device: the first carries the Android title,
            // the second the APNs body. That body stops before the stored content's final
            // sentence.
            Assert.Equal(2, pushed.Count);
            Assert.Equal("Invoice has been Approved", (string)pushed[0]["android"]["notification"]["title"]);
            Assert.Equal("Your Invoice with reference ID: INV-3 has been Approved", (string)pushed[1]["apns"]["payload"]["aps"]["alert"]["body"]);
        }

        [Fact]
        public async Task Rejects_an_invoice_and_cancels_its_repair()
        {
            var repairId = await SeedAsync("reject");
            var service = _fx.Get<IInvoice_Service>();
            var invoice = await service.Get_AddInvoice(NewInvoice(repairId, "INV-4", 10m), "reject");

            // The request names user 3 as mechanic_id.
            var rejected = await service.ApproveDenyInvoice(new Invoice_Status { invoiceid = invoice.invoice_Id, mechanic_id = 3, status = Inovice_Status.Rejected, rejection_comments = "Wrong rate" }, "reject");

            Assert.Equal(Inovice_Status.Rejected, rejected.invoice_status.Value);
            using var db = _fx.Company("reject");
            Assert.Equal((Inovice_Status.Rejected, "Wrong rate"), (db.Invoice_Logs.OrderBy(l => l.invlogs_Id).Last().status, db.Invoice_Logs.OrderBy(l => l.invlogs_Id).Last().comments));
            Assert.Equal(RepairStatus.Cancelled, db.repair_Systems.Single().repair_status);
            var notification = db.Notification_Creations.Single();
            // The notification's mechanic_id is 8, not the request's mechanic_id. The request's 3
            // is stored as user_id.
            Assert.Equal(("Invoice has been deny", "Your Invoice with reference ID: INV-4 has been Rejected.", 8, 3), (notification.title, notification.content, notification.mechanic_id.Value, notification.user_id.Value));
        }

        [Fact]
        public async Task Refuses_an_unknown_company_invoice_or_mechanic()
        {
            var repairId = await SeedAsync("refuses");
            var service = _fx.Get<IInvoice_Service>();
            var invoice = await service.Get_AddInvoice(NewInvoice(repairId, "INV-6", 10m), "refuses");

            // An unknown domain raises KeyNotFoundException before any invoice lookup.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => service.CreateInvoice("INV-6", "nowhere"));
            await Assert.ThrowsAsync<KeyNotFoundException>(() => service.GetById_Invoice(invoice.invoice_Id, "nowhere"));
            await Assert.ThrowsAsync<KeyNotFoundException>(() => service.ApproveDenyInvoice(new Invoice_Status { invoiceid = invoice.invoice_Id, mechanic_id = 8 }, "nowhere"));
            var unknown = await Assert.ThrowsAsync<KeyNotFoundException>(() => service.ApproveDenyInvoice(new Invoice_Status { invoiceid = invoice.invoice_Id + 1, mechanic_id = 8 }, "refuses"));
            // The message tells an unknown invoice apart from the unknown mechanic checked below.
            Assert.Equal("Invoice id not found.", unknown.Message);
            var mechanic = await Assert.ThrowsAsync<KeyNotFoundException>(() => service.ApproveDenyInvoice(new Invoice_Status { invoiceid = invoice.invoice_Id, mechanic_id = 99 }, "refuses"));
            Assert.Equal("Mechanic id not found.", mechanic.Message);
            using var db = _fx.Company("refuses");
            // Only the creation log exists, so none of the refused approvals wrote a log.
            Assert.Equal(1, db.Invoice_Logs.Count());
        }
    }
}
