/*
 * Lists the sub-items of one inspection whose answer is "2" for a given company.
 * GetAllInspectionComponents appends ".mom" to the domain name, reads that company's connection
 * string from the master TruckDbContext, and opens a short-lived child context through
 * IChildDbContextFactory. It then loads the inspection by reference id and walks the checklist
 * JSON held in its ck_json column. A missing inspection or blank JSON gives an empty list, while
 * parse or database errors are rethrown wrapped in a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using DataLayer.Models;
using DataLayer.Models.Child.Repair;
using BusinessRepository.IServices.ICalendarEvent_icomponentmanagement;
using Microsoft.EntityFrameworkCore;
using DataLayer.Models.Child.PartsManagement;
using BusinessRepository.IServices.IInspection_Components;
using DataLayer.Models.Child.Inspection;
using Newtonsoft.Json.Linq;
using DataLayer.Data;
using IServices.ICalendarEvent_icomponentmanagement;
using Newtonsoft.Json;
using BusinessRepository.IServices.IData;
using DataLayer.Models.Master.Company;


namespace BusinessRepository.Services.Inspection_Component_Service
{
    public class Inspection_Component_Service : IInspection_Component_Service
    {

        private readonly TruckDbContext _truckContext;
        private readonly Child_dbcontext _child_Dbcontext;

        private readonly IDatabaseConnectionService _databaseConnectionService;
        private readonly IChildDbContextFactory _childDbContextFactory;
        public Inspection_Component_Service(TruckDbContext truckDbContext, Child_dbcontext child_Dbcontext, IDatabaseConnectionService databaseConnectionService,IChildDbContextFactory childDbContextFactory)
        {
            _truckContext = truckDbContext;
            _child_Dbcontext = child_Dbcontext;
            _databaseConnectionService = databaseConnectionService;
            _childDbContextFactory = childDbContextFactory;
        }
        public async Task<IEnumerable<DataLayer.Models.Child.Repair.Inspection_Components>> GetAllInspectionComponents(string inspection_Refid, string domainname)
        {
            // The suffix is added here, unlike DatabaseConnectionService, which looks up the
            // domain exactly as passed; for example "abc" is searched as "abc.mom".
            var companyName = domainname + ".mom";

            // Fetch the connection string from the database
            var connectionString = await _truckContext.company
                                                            .Where(c => c.domain_name == companyName)
                                                            .Select(c => new { c.connection_string })
                                                            .FirstOrDefaultAsync();

            // An unknown company throws KeyNotFoundException before any child database is opened.
            if (connectionString == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            // Create a new DbContext instance
            using (var dbContext = _childDbContextFactory.CreateDbContext(connectionString.connection_string))
            {
                // This list is returned empty when the inspection, its JSON or any matching
                // sub-item is absent.
                var inspectionComponents = new List<DataLayer.Models.Child.Repair.Inspection_Components>();

                try
                {
                    // Fetch the inspection record
                    var inspection = await dbContext.Inspection_Creations
                                                    .SingleOrDefaultAsync(p => p.inspection_refid == inspection_Refid);

                    // SingleOrDefaultAsync throws if two inspections share the reference id, and
                    // that error ends up in the general catch below.
                    if (inspection != null)
                    {
                        string inspectionJson = inspection.ck_json;
                        if (!string.IsNullOrWhiteSpace(inspectionJson))
                        {
                             // JObject.Parse throws a JsonReaderException, which is a
                             // JsonException, when ck_json is not valid JSON or its root is not an
                             // object, so the first catch handles it.
                             var jsonObject = JObject.Parse(inspectionJson);

                            // Print the JSON object
                            Console.WriteLine($"Parsed JSON: {jsonObject}");


                            // The expected shape is inspection, then items, then subitem, each an
                            // array; any level that is missing or not an array counts as empty, so
                            // it yields no rows instead of an error.
                            var inspectionRows = jsonObject["inspection"] as JArray ?? new JArray();

                        Console.WriteLine($"Inspection Rows Count: {inspectionRows.Count}");

                        foreach (var inspectionRow in inspectionRows)
                        {
                            var items = inspectionRow["items"] as JArray ?? new JArray();
                            Console.WriteLine($"Items Count: {items.Count}");

                            foreach (var item in items)
                            {
                                var subItems = item["subitem"] as JArray ?? new JArray();
                                Console.WriteLine($"SubItems Count: {subItems.Count}");

                                
                                foreach (var subItem in subItems)
                                {
                                    // The string cast gives null when answer is missing or null,
                                    // and a JSON number 2 also converts to the string "2".
                                    var answer = (string)subItem["answer"];
                                    var ckSubItemName = (string)subItem["ck_subitem_name"];
                                    Console.WriteLine($"SubItem - Answer: {answer}, CkSubItemName: {ckSubItemName}");

                                    // Only the exact string "2" is kept; for answers "1", "2" and
                                    // null, just the second sub-item is added, with status "2".
                                    if (answer == "2")
                                    {
                                        inspectionComponents.Add(new DataLayer.Models.Child.Repair.Inspection_Components
                                        {
                                            name = ckSubItemName,
                                            status=answer
                                        });
                                    }
                                }
                            }
                        }

                            
                        }
                        else
                        {
                            Console.WriteLine("Inspection JSON is null or empty.");
                        }
                    }
                    else
                    {
                        Console.WriteLine("Inspection not found.");
                    }
                }
                catch (JsonException jsonEx)
                {
                    Console.WriteLine($"JSON Exception: {jsonEx.Message}");
                    // This catch must stay before the general one, which would otherwise take JSON
                    // errors; the original exception is kept as the inner exception.
                    throw new Exception("Invalid JSON format", jsonEx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Exception: {ex.Message}");
                    // Every other failure, including database errors and duplicate reference ids,
                    // is wrapped in a generic Exception with the original as its inner exception.
                    throw new Exception("An error occurred while fetching inspection components", ex);
                }

                // The using block disposes the child context after this return, so the returned
                // list must not depend on that context.
                return inspectionComponents;
            }
        }
    }
}
