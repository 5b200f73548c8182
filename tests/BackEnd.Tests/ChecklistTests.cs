/*
 * Exercises the checklist and inspection-component services against per-company databases supplied
 * by the shared BackEndFixture. Each test passes its own domain string to SeedAsync, which writes
 * a driver, a vehicle, a trip and one inspection whose ck_json is built by CkJson. The test then
 * calls service methods and reads the stored rows back through Inspection and Sub, which use
 * fresh, untracked queries. The tests cover lookup and start, answer recording with severity
 * counts and trip logs, media uploads, progress counts, completion, failed saves, paging and
 * search, weekly charts, defective components and hub notifications.
 */
using BusinessRepository.IServices.IChecklist;
using BusinessRepository.IServices.IInspection_Components;
using DataLayer;
using DataLayer.Models.CheckList;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Logs;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Vehicle;
using DataLayer.Models.Request.Checklist;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// xUnit builds one BackEndFixture for this class and hands the same instance to every test, so
    /// all tests share its service provider and databases.
    /// </summary>
    public class ChecklistTests : IClassFixture<BackEndFixture>
    {
        private readonly BackEndFixture _fx;
        public ChecklistTests(BackEndFixture fx) => _fx = fx;

        // Two checklists as the trip creation writes them: ck 1 (items 10: subs 100, 101; item 11: sub 110), ck 2 (item 20: sub 200).
        private static string CkJson(Dictionary<int, string> answers = null)
        {
            // A null map becomes empty, so every sub-item falls back to the default answer "-1".
            answers ??= new Dictionary<int, string>();
            // The local Sub captures answers, so each sub-item takes its answer from the map or
            // "-1". subitem_complete is true only for a mapped answer other than "-1". With {
            // [100] = "2" }, sub 100 gets answer "2" and is complete, while sub 101 gets "-1" and
            // is not.
            SubItemDto Sub(int id, string name) => new SubItemDto
            {
                sub_item_id = id, ck_subitem_name = name, ck_subitem_description = name + " check",
                answer = answers.GetValueOrDefault(id, "-1"), images = Array.Empty<string>(), video = "", comments = "",
                subitem_complete = answers.GetValueOrDefault(id, "-1") != "-1",
            };
            var inspection = new List<Chk_Master>
            {
                new Chk_Master { ck_id = 1, ck_title = "Brakes", ck_description = "Brake system", ck_icon = "brakes.png", items = new List<ItemDto>
                {
                    new ItemDto { item_id = 10, ck_item_name = "Front axle", ck_item_icon = "front.png", subitem = new List<SubItemDto> { Sub(100, "Pads"), Sub(101, "Discs") } },
                    new ItemDto { item_id = 11, ck_item_name = "Rear axle", ck_item_icon = "rear.png", subitem = new List<SubItemDto> { Sub(110, "Drums") } },
                } },
                new Chk_Master { ck_id = 2, ck_title = "Lights", ck_description = "Lamps", ck_icon = "lights.png", items = new List<ItemDto>
                {
                    new ItemDto { item_id = 20, ck_item_name = "Head lamps", ck_item_icon = "head.png", subitem = new List<SubItemDto> { Sub(200, "Lamp") } },
                } },
            };
            // item_completed is derived from its sub-items. With answers for 100 and 101, item 10
            // is completed, and item 11 stays false until 110 is answered. Checklist-level counts
            // and checklist_completed are not written here; the tests read them back after the
            // services run.
            foreach (var item in inspection.SelectMany(c => c.items)) item.item_completed = item.subitem.All(s => s.subitem_complete);
            // The list is wrapped under "inspection" next to an empty Inspec_id. That is the root
            // the JSON path in Sub walks from.
            return JsonConvert.SerializeObject(new { inspection, Inspec_id = "" });
        }

        // A company with driver 5 (Ravi), vehicle 9 and one trip with inspection INS-1.
        private async Task<Trip_Creation> SeedAsync(string domain, string ckJson = null)
        {
            // The company must be registered before Company(domain) opens its context. The using
            // disposes that context when SeedAsync returns.
            await _fx.AddCompanyAsync(domain);
            using var child = _fx.Company(domain);
            // User 5 is the driver the inspection points to, and later tests expect notifications
            // addressed to user 5.
            child.user_creations.Add(new User_Creation { user_id = 5, firstname = "Ravi", profile_signature = "/Images/sign5.png", roles = 2 });
            child.vehicle_creations.Add(new Vehicle_Creation { vc_id = 9, vc_refid = "VH-9", vehicle_name = "Volvo FH", license_plate = "KA01", vehicle_typeid = 1, vehicle_image = "/Images/v9.png" });
            var trip = new Trip_Creation { trip_refid = "TRP-1", trip_description = "Bangalore to Pune", inspection_status = InspectionStatus.ToDo };
            child.Trip_Creations.Add(trip);
            // Saving the trip first lets trip.trip_id hold the stored key before the inspection
            // row refers to it.
            await child.SaveChangesAsync();
            child.Inspection_Creations.Add(new Inspection_Creation
            {
                inspection_refid = "INS-1", trip_id = trip.trip_id, user_id = 5, vc_id = 9, inspection_status = InspectionStatus.ToDo,
                inspection_date = DateTime.UtcNow, ck_json = ckJson ?? CkJson(),
            });
            await child.SaveChangesAsync();
            // The returned entity belongs to a disposed context; callers use only its trip_id.
            return trip;
        }

        /// <summary>
        /// A fresh context with AsNoTracking reads what the service actually saved. Single throws
        /// if the refid is missing or appears twice.
        /// </summary>
        private Inspection_Creation Inspection(string domain, string refid = "INS-1")
        {
            using var child = _fx.Company(domain);
            return child.Inspection_Creations.AsNoTracking().Single(i => i.inspection_refid == refid);
        }

        /// <summary>
        /// Searches the sub-items of every checklist and item, and throws unless exactly one has
        /// the given id.
        /// </summary>
        private static JToken Sub(Inspection_Creation inspection, int subId) =>
            JObject.Parse(inspection.ck_json).SelectTokens("inspection[*].items[*].subitem[*]").Single(s => (int)s["sub_item_id"] == subId);

        /// <summary>
        /// The bytes sit in a MemoryStream with the form field "file". The name's extension is what
        /// the upload checks below look at.
        /// </summary>
        private static IFormFile File(string name, byte[] bytes) => new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", name);

        [Fact]
        public async Task Looks_up_an_inspection_starts_its_checklist_and_marks_it_in_progress()
        {
            var trip = await SeedAsync("ckstart");
            using (var child = _fx.Company("ckstart"))
            {
                // A pending "Inspection started" log exists before the start. The status update
                // later has to complete that log in place (checked at 116–118).
                child.Trip_Logs.Add(new Trip_Logs { trip_id = trip.trip_id, label = "Inspection started", description = "pending", created_at = DateTime.UtcNow });
                await child.SaveChangesAsync();
            }
            var service = _fx.Get<IChecklist_Service>();
            // A known refid returns the inspection with its user 5. An unknown refid returns null,
            // and an unknown domain throws KeyNotFoundException instead.
            Assert.Equal(5, (await service.Check_Insp_ID("INS-1", "ckstart")).user_id);
            Assert.Null(await service.Check_Insp_ID("INS-404", "ckstart"));
            await Assert.ThrowsAsync<KeyNotFoundException>(() => service.Check_Insp_ID("INS-1", "nobody"));

            var start = new Inspection_Start
            {
                insp_refid = "INS-1", trip_refid = "TRP-1", insp_check_id = 3, insp_check_name = "Pre-trip", check_version_id = 2,
                username = "ravi", crt_by = 5, latitude = 12.97, longitude = 77.59, checklist_id = 4, insp_place_name = "Depot",
            };
            // The stored start comes back with check_version_id as the string "2" and latitude
            // mapped to l_lat.
            var started = await service.Insert_StartChecklist(start, "ckstart");
            Assert.Equal(("Pre-trip", "2", 4, 12.97), (started.insp_check_name, started.check_version_id, started.Checklist_id, started.l_lat));
            // Starting again with a different name returns the record from the first call, so a
            // second start does not overwrite it.
            start.insp_check_name = "Again";
            Assert.Equal("Pre-trip", (await service.Insert_StartChecklist(start, "ckstart")).insp_check_name);
            // An inspection refid that does not exist yields null rather than a new start record.
            Assert.Null(await service.Insert_StartChecklist(new Inspection_Start { insp_refid = "INS-404" }, "ckstart"));

            // This request uses inspection_refid and tripid, not the insp_refid read by
            // Insert_StartChecklist. It also carries no username, yet the trip's modified_by is
            // expected to be the username given at start.
            var inProgress = await service.Update_Inspection_With_StatusInProgress(new Inspection_Start { inspection_refid = "INS-1", tripid = trip.trip_id }, "ckstart");
            Assert.Equal(InspectionStatus.InProgress, inProgress.inspection_status);
            using (var child = _fx.Company("ckstart"))
            {
                var savedTrip = child.Trip_Creations.Single();
                Assert.Equal((InspectionStatus.InProgress, "ravi"), (savedTrip.inspection_status.Value, savedTrip.modified_by));
                // Single confirms no second log was added: the seeded pending log is flipped to
                // completed with the Completed icon.
                var log = child.Trip_Logs.Single();
                Assert.True(log.is_Completed);
                Assert.Equal(Icons.Completed, log.icons);
                var note = child.Notification_Creations.Single();
                // The start notification goes from user 5 to user 5.
                Assert.Equal((5, 5, "Inspection has successfully started."), (note.from_user, note.to_user, note.notif_message));
            }
        }

        [Fact]
        public async Task Records_an_answer_and_comment_with_the_counts_and_the_trip_log()
        {
            var trip = await SeedAsync("ckanswer");
            var service = _fx.Get<IChecklist_Service>();
            // Answer "2" on sub 100 is expected to raise MajorCount and set the vehicle's on-road
            // status to Major.
            Assert.True(await service.UpdateChecklistItem(new SubItemUpdateDto { inspRefId = "INS-1", CkId = 1, itemId = 10, subItemId = 100, answer = "2", comments = "worn out" }, "ckanswer"));
            var inspection = Inspection("ckanswer");
            Assert.Equal(("2", "worn out", true), ((string)Sub(inspection, 100)["answer"], (string)Sub(inspection, 100)["comments"], (bool)Sub(inspection, 100)["subitem_complete"]));
            var ck = JObject.Parse(inspection.ck_json)["inspection"][0];
            // Item 10 is not complete yet, because sub 101 is still "-1". The Brakes checklist is
            // therefore incomplete as well.
            Assert.Equal((1, 0, false, false), ((int)ck["MajorCount"], (int)ck["NoIssuesCount"], (bool)ck["items"][0]["item_completed"], (bool)ck["checklist_completed"]));
            Assert.Equal(VehicleOnroadStatus.Major, inspection.vehicleonroad_status);
            using (var child = _fx.Company("ckanswer"))
            {
                // Answering also adds an "Inspection started" log for the trip, plus a "Checklist
                // Issues" log summarising the severities.
                Assert.True(child.Trip_Logs.Any(l => l.trip_id == trip.trip_id && l.label == "Inspection started"));
                Assert.Equal("Major (1)", child.Trip_Logs.Single(l => l.label == "Checklist Issues").description);
            }

            // Sub 101 answered "0" makes both sub-items of item 10 complete, which completes the
            // item.
            Assert.True(await service.UpdateChecklistItem(new SubItemUpdateDto { inspRefId = "INS-1", CkId = 1, itemId = 10, subItemId = 101, answer = "0" }, "ckanswer"));
            Assert.True((bool)JObject.Parse(Inspection("ckanswer").ck_json)["inspection"][0]["items"][0]["item_completed"]);
            // An unknown inspection gives false rather than an exception.
            Assert.False(await service.UpdateChecklistItem(new SubItemUpdateDto { inspRefId = "INS-404", CkId = 1, subItemId = 100, answer = "0" }, "ckanswer"));
            // a reset to not answered (-1) and a comment alone are saved as well
            Assert.True(await service.UpdateChecklistItem(new SubItemUpdateDto { inspRefId = "INS-1", CkId = 1, itemId = 10, subItemId = 101, answer = "-1" }, "ckanswer"));
            Assert.True(await service.UpdateChecklistItem(new SubItemUpdateDto { inspRefId = "INS-1", CkId = 1, itemId = 10, subItemId = 100, comments = "replaced" }, "ckanswer"));
            inspection = Inspection("ckanswer");
            // Resetting sub 101 to "-1" also clears its subitem_complete. The comment-only update
            // on sub 100 keeps its text.
            Assert.Equal(("-1", false, "replaced"), ((string)Sub(inspection, 101)["answer"], (bool)Sub(inspection, 101)["subitem_complete"], (string)Sub(inspection, 100)["comments"]));

            // the older form of the same job
            Assert.True(await service.UpdateInspectionAsync(new SubItemUpdateDtos { inspRefId = "INS-1", CkId = 1, itemId = 11, subItemId = 110, answer = "1", comments = "noisy" }, "ckanswer"));
            // Answer "1" on sub 110 raises MinorCount to 1. The on-road status stays Major because
            // sub 100 still holds "2".
            inspection = Inspection("ckanswer");
            Assert.Equal(("1", 1), ((string)Sub(inspection, 110)["answer"], (int)JObject.Parse(inspection.ck_json)["inspection"][0]["MinorCount"]));
            Assert.Equal(VehicleOnroadStatus.Major, inspection.vehicleonroad_status);
            Assert.True(await service.UpdateInspectionAsync(new SubItemUpdateDtos { inspRefId = "INS-1", CkId = 1, itemId = 11, subItemId = 110, answer = "-1" }, "ckanswer"));
            Assert.Equal("-1", (string)Sub(Inspection("ckanswer"), 110)["answer"]);

            // the issue log follows the checklist: no major answer left
            await service.UpdateIssueChecklist_Action(trip.trip_id, CkJson(new() { [100] = "0", [101] = "0", [110] = "1" }), "ckanswer");
            using (var child = _fx.Company("ckanswer"))
            {
                // Matching either label with Single shows the earlier "Checklist Issues" log was
                // turned into a "Checklist" log, not duplicated. Its description lists the
                // remaining severities.
                var log = child.Trip_Logs.Single(l => l.label == "Checklist" || l.label == "Checklist Issues");
                Assert.Equal(("Checklist", "No issue (2), Minor (1)", Icons.Checklist), (log.label, log.description, log.icons));
            }
        }

        [Fact]
        public async Task Attaches_an_image_or_a_video_to_a_sub_item_and_refuses_a_bad_video()
        {
            await SeedAsync("ckmedia");
            var service = _fx.Get<IChecklist_Service>();
            var first = new byte[] { 7, 7, 7 };
            // An image can also arrive through UpdateChecklistItem. These three bytes are found
            // again later at images[1].
            Assert.True(await service.UpdateChecklistItem(new SubItemUpdateDto { inspRefId = "INS-1", CkId = 1, itemId = 10, subItemId = 100, answer = "1", images = File("first.jpg", first) }, "ckmedia"));
            var png = new byte[] { 1, 2, 3, 4 };
            // The returned path is trimmed before use. The file must exist under wwwroot in the
            // current directory with the uploaded bytes.
            var path = (await service.Upload_Image_for_Inspection("ckmedia", "INS-1", 1, 10, 100, File("crack.png", png), "image")).Trim();
            Assert.StartsWith("/Images/", path);
            Assert.Equal(png, System.IO.File.ReadAllBytes(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot" + path)));
            // Videos are stored under /Tutorial_Videos/ instead of /Images/.
            var video = (await service.Upload_Image_for_Inspection("ckmedia", "INS-1", 1, 10, 100, File("walk.mp4", new byte[] { 9 }), "video")).Trim();
            Assert.StartsWith("/Tutorial_Videos/", video);

            var sub = Sub(Inspection("ckmedia"), 100);
            var images = sub["images"].ToObject<string[]>();
            // The later upload is at index 0 and the earlier first.jpg at index 1, so the newest
            // image is listed first.
            Assert.Equal(path, images[0]);
            Assert.Equal(first, System.IO.File.ReadAllBytes(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot" + images[1])));
            Assert.Equal(video, (string)sub["video"]);
            // The listing reads the same stored JSON, so sub 100 shows both images.
            var (listed, _) = await service.Get_Subitems_List_BasedOn_Item("INS-1", 10, "ckmedia");
            Assert.Equal(2, listed.Single(s => s.sub_item_id == 100).images.Length);

            // The stream is empty, but the declared length is 101 × 1024 × 1024 = 105,906,176
            // bytes. The size check therefore goes by Length, not by the content.
            var big = new FormFile(new MemoryStream(), 0, 101L * 1024 * 1024, "file", "long.mp4");
            Assert.Equal("File size exceeds the 100 MB limit.", await service.Upload_Image_for_Inspection("ckmedia", "INS-1", 1, 10, 100, big, "video"));
            // The extension is checked against the upload kind: .exe is refused as a video and
            // .txt as an image.
            Assert.StartsWith("Invalid file type", await service.Upload_Image_for_Inspection("ckmedia", "INS-1", 1, 10, 100, File("run.exe", new byte[] { 1 }), "video"));
            Assert.StartsWith("Invalid file type", await service.Upload_Image_for_Inspection("ckmedia", "INS-1", 1, 10, 100, File("notes.txt", new byte[] { 1 }), "image"));
            // A .mov video through UpdateChecklistItem throws InvalidOperationException rather
            // than returning false.
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.UpdateChecklistItem(new SubItemUpdateDto { inspRefId = "INS-1", CkId = 1, subItemId = 101, answer = "0", video = File("clip.mov", new byte[] { 1 }) }, "ckmedia"));
            // After that failed call, sub 100 still keeps the video stored earlier.
            Assert.Equal(video, (string)Sub(Inspection("ckmedia"), 100)["video"]);
        }

        [Fact]
        public async Task Reports_checklist_progress_by_item_sub_item_and_checklist()
        {
            // Checklist 1 gets one major (100), one no-issue (101) and one unanswered sub-item
            // (110). Checklist 2 gets one minor answer (200), which is its only sub-item.
            await SeedAsync("ckprogress", CkJson(new() { [100] = "2", [101] = "0", [200] = "1" }));
            var service = _fx.Get<IChecklist_Service>();

            var (items, completedItems) = await service.Get_Item_And_SubItem_Count("INS-1", 1, "ckprogress");
            // Only checklist 1's items are returned, in stored order, each tagged with ck_id 1.
            Assert.Equal(new[] { (10, 1), (11, 1) }, items.Select(i => (i.item_id, i.ck_id)));
            Assert.Equal((1, 1, 0, true, "Front axle"), (items[0].MajorCount, items[0].NoIssuesCount, items[0].MinorCount, items[0].item_completed, items[0].ck_item_name));
            // Item 11 has a single sub-item, left at "-1", and the expected NonEmptyAnswerCount
            // for it is 1.
            Assert.Equal(1, items[1].NonEmptyAnswerCount);
            // Only item 10 has all sub-items answered, so one item counts as completed.
            Assert.Equal(1, completedItems);

            var (subs, completedSubs) = await service.Get_Subitems_List_BasedOn_Item("INS-1", 10, "ckprogress");
            Assert.Equal(new[] { ("Pads", "2"), ("Discs", "0") }, subs.Select(s => (s.ck_subitem_name, s.answer)));
            // Both sub-items of item 10 are answered, so both count as completed.
            Assert.Equal(2, completedSubs);

            // The result is converted to a JObject so its nested resultList.data can be read by
            // name.
            var master = JObject.FromObject(await service.GetMasterDetailsUsingAdmin("INS-1", "ckprogress"));
            var checklists = master["resultList"]["data"];
            // Brakes is incomplete because sub 110 is unanswered. Lights is complete because its
            // only sub-item is answered.
            Assert.Equal(("Brakes", 1, 1, 1, false), ((string)checklists[0]["ck_title"], (int)checklists[0]["MajorCount"], (int)checklists[0]["NoIssuesCount"], (int)checklists[0]["NonEmptyAnswerCount"], (bool)checklists[0]["checklist_completed"]));
            Assert.Equal(("Lights", 1, true), ((string)checklists[1]["ck_title"], (int)checklists[1]["MinorCount"], (bool)checklists[1]["checklist_completed"]));

            // the older mobile answers
            using (var child = _fx.Company("ckprogress"))
            {
                // The older mobile format stores letter answers per item inside categ_answered.
                child.Checklist_mobs.Add(new Checklist_mobs { inspection_refid = "INS-1", checklist_jsonanswer = JsonConvert.SerializeObject(new
                {
                    categ_answered = new[] { new { ChecklistId = 1, items = new[]
                    {
                        new { ItemId = 10, subchecklist_answered = new[] { new { sub_answer = "a" }, new { sub_answer = "c" }, new { sub_answer = "a" } } },
                        new { ItemId = 11, subchecklist_answered = new[] { new { sub_answer = "b" } } },
                    } } },
                }) });
                await child.SaveChangesAsync();
            }
            var (mobCounts, answered) = await service.Get_ItemCount("INS-1", 1, "ckprogress");
            // Item 10 has answers a, c and a, giving counta 2, countb 0 and countc 1. Item 11 has
            // one b. The total of 4 covers every sub-answer of checklist 1.
            Assert.Equal((10, 2, 0, 1), (mobCounts[0].itemId.Value, mobCounts[0].counta, mobCounts[0].countb, mobCounts[0].countc));
            Assert.Equal((11, 1, 4), (mobCounts[1].itemId.Value, mobCounts[1].countb, answered));
        }

        [Fact]
        public async Task Completes_an_inspection_with_its_overall_comment()
        {
            // Every sub-item is answered (three no-issue and one major), so the whole checklist is
            // complete before completion is requested.
            var trip = await SeedAsync("ckdone", CkJson(new() { [100] = "0", [101] = "0", [110] = "0", [200] = "2" }));
            var service = _fx.Get<IChecklist_Service>();
            // The quotes, newline and backslash check that the comment survives a JSON round trip
            // unchanged.
            const string comment = "Lamp \"H4\" replaced\nC:\\logs kept";
            Assert.True(await service.InspectionCompletionServiceAsync("INS-1", "ckdone Haulage", "ckdone", comment));
            var inspection = Inspection("ckdone");
            Assert.Equal((InspectionStatus.Completed, comment), (inspection.inspection_status.Value, (string)JObject.Parse(inspection.ck_json)["over_all_comment"]));
            using (var child = _fx.Company("ckdone"))
            {
                var savedTrip = child.Trip_Creations.Single();
                // Completion also marks the trip Completed and sets overcomments_terms.
                Assert.Equal((InspectionStatus.Completed, true), (savedTrip.inspection_status.Value, savedTrip.overcomments_terms));
                var end = child.Trip_Logs.Single(l => l.trip_id == trip.trip_id && l.label == "Inspection end");
                // The "Inspection end" log is written as completed, with the start icon.
                Assert.Equal((true, Icons.start), (end.is_Completed, end.icons));
                var note = child.Notification_Creations.Single();
                Assert.Equal(("Inspection completed successfully.", 5), (note.notif_message, note.to_user));
            }
            var details = JObject.FromObject(await service.GetMasterDetailsUsingAdmin("INS-1", "ckdone"))["resultList"];
            // The admin view returns the same overall comment and one data entry for each of the
            // two checklists.
            Assert.Equal((comment, 2), ((string)details["overall_comment"], details["data"].Count()));
            // An unknown refid gives false.
            Assert.False(await service.InspectionCompletionServiceAsync("INS-404", "ckdone Haulage", "ckdone", "x"));

            // The admin comment goes to the overall_comment column, not to over_all_comment in
            // ck_json.
            Assert.True(await service.OverAllCommentFormAdmin("INS-1", "Check the lamp again", "ckdone"));
            Assert.Equal("Check the lamp again", Inspection("ckdone").overall_comment);
            using (var child = _fx.Company("ckdone"))
            {
                // Still one inspection row, so the comment updated the existing record.
                Assert.Equal(1, child.Inspection_Creations.Count());
                // The filter on notify_action picks the admin notification out from the completion
                // notification sent earlier.
                Assert.Equal("Form Completed", child.Notification_Creations.Single(n => n.notify_action != null).notify_action);
            }
            Assert.False(await service.OverAllCommentFormAdmin("INS-404", "x", "ckdone"));
            using (var child = _fx.Company("ckdone"))
            {
                // An inspection with an empty ck_json and no trip still accepts an admin comment
                // (checked at 271–272).
                child.Inspection_Creations.Add(new Inspection_Creation { inspection_refid = "INS-2", user_id = 5, vc_id = 9, ck_json = "" });
                await child.SaveChangesAsync();
            }
            Assert.True(await service.OverAllCommentFormAdmin("INS-2", "No checklist yet", "ckdone"));
            Assert.Equal("No checklist yet", Inspection("ckdone", "INS-2").overall_comment);
        }

        [Fact]
        public async Task Reports_false_when_the_answer_or_the_completion_cannot_be_saved()
        {
            await SeedAsync("ckfail");
            // Dropping the Trip_Logs table makes every log write fail. Each service call is then
            // expected to return false rather than throw.
            using (var child = _fx.Company("ckfail")) await child.Database.ExecuteSqlRawAsync("DROP TABLE Trip_Logs");
            var service = _fx.Get<IChecklist_Service>();
            Assert.False(await service.UpdateChecklistItem(new SubItemUpdateDto { inspRefId = "INS-1", CkId = 1, itemId = 10, subItemId = 100, answer = "0" }, "ckfail"));
            Assert.False(await service.UpdateInspectionAsync(new SubItemUpdateDtos { inspRefId = "INS-1", CkId = 1, itemId = 10, subItemId = 101, answer = "0" }, "ckfail"));
            Assert.False(await service.InspectionCompletionServiceAsync("INS-1", "ckfail Haulage", "ckfail", "done"));
        }

        [Fact]
        public async Task Pages_searches_and_sorts_inspections_with_vehicle_driver_and_counts()
        {
            var trip = await SeedAsync("cklist", CkJson(new() { [100] = "2", [200] = "0" }));
            var master = _fx.Get<TruckDbContext>();
            // vehicle_types lives in the master context, not the company one. The guard avoids
            // inserting key 1 twice when the row already exists.
            if (!master.vehicle_types.Any(t => t.id == 1))
            {
                master.vehicle_types.Add(new vehicle_types { id = 1, type_name = "Tractor unit" });
                await master.SaveChangesAsync();
            }
            using (var child = _fx.Company("cklist"))
            {
                child.user_creations.Add(new User_Creation { user_id = 6, firstname = "Asha" });
                child.vehicle_creations.Add(new Vehicle_Creation { vc_id = 12, vehicle_name = "Tata Prima", vehicle_typeid = 1 });
                // INS-2 belongs to the second driver and vehicle 12; INS-3 belongs to driver 5 and
                // vehicle 9. Both reuse TRP-1.
                child.Inspection_Creations.AddRange(
                    new Inspection_Creation { inspection_refid = "INS-2", trip_id = trip.trip_id, user_id = 6, vc_id = 12, ck_json = CkJson(), inspection_status = InspectionStatus.InProgress, vehicleonroad_status = VehicleOnroadStatus.Minor },
                    new Inspection_Creation { inspection_refid = "INS-3", trip_id = trip.trip_id, user_id = 5, vc_id = 9, ck_json = CkJson(), inspection_status = InspectionStatus.Completed, vehicleonroad_status = VehicleOnroadStatus.NoIssues });
                await child.SaveChangesAsync();
            }
            var service = _fx.Get<IChecklist_Service>();

            // The search term matches vehicle 9's name without regard to case, so INS-1 and INS-3
            // match (total 2). Sorting by refid descending with page size 1 puts INS-3 on the
            // first page.
            var (page, total) = await service.GetAllInspectionNew(new QueryParameters { SearchTerm = "volvo", SortBy = "inspection_refid", SortDescending = true, PageNumber = 1, PageSize = 1 }, "cklist");
            Assert.Equal(2, total);
            var row = page.Single();
            // Trip_Id carries the trip refid, and both status enums come back as display text.
            Assert.Equal(("INS-3", "TRP-1", "Ravi", "Completed", "No Issues"), (row.Inspection_refid, row.Trip_Id, row.Driver, row.Inspection_Status, row.Status));
            // The vehicle type name is joined from the master table's type 1.
            Assert.Equal(("Volvo FH", "KA01", "Tractor unit"), (row.Vehicle.vehicle_name, row.Vehicle.vehical_number, row.Vehicle.vehical_typename));
            // Only the suffix is checked, since the returned value may carry a prefix before the
            // stored path.
            Assert.EndsWith("/Images/v9.png", row.Vehicle.vehicle_image);
            Assert.EndsWith("/Images/sign5.png", row.Driver_signatureImage);

            // Page 2 holds INS-1, whose counts are broken down per checklist.
            var (second, _) = await service.GetAllInspectionNew(new QueryParameters { SearchTerm = "volvo", SortBy = "inspection_refid", SortDescending = true, PageNumber = 2, PageSize = 1 }, "cklist");
            var counts = second.Single().InspectionCounts;
            Assert.All(counts, c => Assert.Equal("INS-1", c.inspection_refid));
            // Checklist 1 has sub 100 at "2" with subs 101 and 110 unanswered, so one major and
            // incomplete. Checklist 2 has sub 200 at "0", so one no-issue and complete.
            Assert.Equal((1, false), (counts[0].MajorCount, counts[0].checklist_completed));
            Assert.Equal((1, true), (counts[1].NoIssuesCount, counts[1].checklist_completed));

            // The search also matches a driver's first name, which finds only INS-2.
            var (byDriver, driverTotal) = await service.GetAllInspectionNew(new QueryParameters { SearchTerm = "asha", PageNumber = 1, PageSize = 10 }, "cklist");
            Assert.Equal((1, "In Progress", "Minor"), (driverTotal, byDriver.Single().Inspection_Status, byDriver.Single().Status));
            // With no SortDescending the vehicle names come back in ascending order.
            var (all, _) = await service.GetAllInspectionNew(new QueryParameters { SortBy = "vehicle_name", PageNumber = 1, PageSize = 10 }, "cklist");
            Assert.Equal(new[] { "Tata Prima", "Volvo FH", "Volvo FH" }, all.Select(i => i.Vehicle.vehicle_name));
        }

        [Fact]
        public async Task Draws_the_weekly_inspection_charts()
        {
            var trip = await SeedAsync("ckchart");
            var today = DateTime.UtcNow.Date;
            // Steps back to this week's Monday. Wednesday (3) gives (3 + 6) % 7 = 2 days back, and
            // Sunday (0) gives 6 days back.
            var monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            using (var child = _fx.Company("ckchart"))
            {
                var first = child.Inspection_Creations.Single();
                first.inspection_status = InspectionStatus.InProgress;
                first.inspection_date = today.AddHours(9);
                child.Inspection_Creations.AddRange(
                    new Inspection_Creation { inspection_refid = "INS-2", trip_id = trip.trip_id, user_id = 5, vc_id = 9, inspection_status = InspectionStatus.InProgress, inspection_date = monday.AddDays(6).AddHours(15), ck_json = CkJson() },
                    new Inspection_Creation { inspection_refid = "INS-3", user_id = 5, vc_id = 9, inspection_status = InspectionStatus.ToDo, inspection_date = monday.AddDays(-1) });
                await child.SaveChangesAsync();
            }
            var service = _fx.Get<IChecklist_Service>();
            // Completing INS-2 moves it from in progress to completed before the chart is read.
            Assert.True(await service.InspectionCompletionServiceAsync("INS-2", "ckchart Haulage", "ckchart", "done"));

            var graph = JObject.FromObject(await service.CkGraphUsingAdmin("ckchart"))["inspectionGraph"];
            Assert.Equal(7, graph.Count());
            Assert.Equal(1, (int)graph.Single(d => (string)d["date"] == today.ToString("MM-dd-yyyy"))["inProgressCount"]);
            Assert.Equal(1, (int)graph[6]["completedCount"]);
            Assert.Equal(0, graph.Sum(d => (int)d["todoCount"]));

            // the API hands the company in the "domainname" header
            var context = new DefaultHttpContext();
            context.Request.Headers["domainname"] = "ckchart";
            // The header is set on the shared accessor's HttpContext before the call that needs
            // it.
            _fx.Get<IHttpContextAccessor>().HttpContext = context;
            var chart = JObject.FromObject(await service.GetInspection_Creation_Chart("ckchart"));
            // Totals count one inspection each: INS-2 completed, INS-1 processed and INS-3
            // scheduled.
            Assert.Equal((1, 1, 1), ((int)chart["TotalCompleted"], (int)chart["TotalProcessed"], (int)chart["TotalScheduled"]));
            // Weeks are keyed by their Monday as yyyy-MM-dd. INS-3 falls into the previous week's
            // bucket, so this week shows no scheduled inspection.
            var week = chart["ChartData"].Single(w => (string)w["Week"] == monday.ToString("yyyy-MM-dd"));
            Assert.Equal((1, 1, 0), ((int)week["Completed"], (int)week["Processed"], (int)week["Scheduled"]));
        }

        [Fact]
        public async Task Lists_the_components_an_inspection_found_defective()
        {
            await SeedAsync("ckparts", CkJson(new() { [100] = "2", [101] = "1", [200] = "2" }));
            var service = _fx.Get<IInspection_Component_Service>();
            var components = await service.GetAllInspectionComponents("INS-1", "ckparts");
            // Only sub-items answered "2" are listed: 100 and 200. Sub 101, answered "1", is left
            // out.
            Assert.Equal(new[] { ("Pads", "2"), ("Lamp", "2") }, components.Select(c => (c.name, c.status)));
            Assert.Empty(await service.GetAllInspectionComponents("INS-404", "ckparts"));
            // As with Check_Insp_ID, an unknown inspection gives an empty result, while an unknown
            // domain throws.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => service.GetAllInspectionComponents("INS-1", "nobody"));
        }

        [Fact]
        public async Task A_hub_client_receives_the_notification_of_a_started_inspection()
        {
            var trip = await SeedAsync("ckhub");
            // A separate host runs with the fixture's configuration, so a real SignalR client can
            // connect. await using stops the host at the end of the test.
            await using var host = await HubHost.StartAsync(_fx.Configuration);
            var driver = await host.ConnectAsync("5");
            var received = new TaskCompletionSource<string>();
            // The hub method name is prefixed with the recipient's user id. TrySetResult keeps the
            // first message and ignores any later ones.
            driver.On<string>("5_ReceiveNotification", m => received.TrySetResult(m));

            await host.Get<IChecklist_Service>().Update_Inspection_With_StatusInProgress(new Inspection_Start { inspection_refid = "INS-1", tripid = trip.trip_id }, "ckhub");
            // WhenAny returns the received task only if the message arrives within 10 seconds.
            // This makes the following .Result read a task that is already complete.
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(10000)));
            Assert.Equal("Inspection has successfully started.", received.Task.Result);
        }
    }
}
