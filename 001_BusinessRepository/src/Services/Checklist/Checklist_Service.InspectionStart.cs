/*
 * Starts an inspection and looks one up by reference, each against a per-company database. Both
 * methods append ".mom" to the domain name to form the company key. They read that company's
 * connection string from the shared truck context and open a short-lived child context through the
 * factory. Insert_StartChecklist fills the start details into an existing inspection row only
 * once. When insp_check_id is already set it returns the row unchanged, so a repeated start call
 * leaves it as it was.
 */
using DataLayer.Models.Request.Checklist;
using BusinessRepository.IServices.IChecklist;
using DataLayer.Models.Child.Inspection;
using DataLayer.Utils;
using DataLayer.Data;
using DataLayer.Models.Request;
using DataLayer.Models.Child.Mob_Notification;
using BusinessRepository.MobileNotification;
using Microsoft.EntityFrameworkCore;
using DataLayer.Repository.Interfaces;
using DataLayer.Models.Child.User;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using Stripe;
using Newtonsoft.Json;
using BusinessRepository.Services;
using DataLayer.Models.Child.Inspection.Query_Inspection;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Child.Trip;
using BusinessRepository.IServices.IMaster;
using DataLayer.Models.Master;
using DataLayer.Models.Child.Logs;
using Microsoft.EntityFrameworkCore.Storage;
using BusinessRepository.MobileNotification.Firebase;
using Microsoft.EntityFrameworkCore.Metadata;
using DataLayer.Models.Child.Inspection.checklistview;
using Microsoft.Extensions.Options;
using DataLayer.Models.Response.Video;
using DataLayer.Models.Response.Media;

namespace BusinessRepository.Services.Checklist
{
    public partial class Checklist_Service : IChecklist_Service
    {
        /// <summary>
        /// Returns the first inspection whose inspection_refid equals insp_id, or null when none
        /// matches; an unknown company raises KeyNotFoundException before the child database is
        /// opened.
        /// </summary>
        public async Task<Inspection_Creation?> Check_Insp_ID(string insp_id, string domainname)
        {
            // Retrieve the connection string from the company context
            var companyName = domainname + ".mom";

            var connectionString = await _truckDbContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            // Only the connection string is projected; a null result means no company row has that
            // key.
            if (connectionString == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            // Create a new Child_dbcontext using the connection string
            using (var context = _childDbContextFactory.CreateDbContext(connectionString.connection_string))
            {
                // Query the inspection creation data based on inspection reference ID
                var inspection = await context.Inspection_Creations
                    .Where(t => t.inspection_refid == insp_id)
                    .FirstOrDefaultAsync();

                return inspection; // Return the result
            }
        }

        /// <summary>
        /// Records the start of an inspection on an existing row. It returns null when no row has
        /// inspection_refid equal to insp_refid, and returns the row unchanged when insp_check_id
        /// is already set. Otherwise it copies the start details in, touches the matching trip and
        /// saves both with one SaveChangesAsync call.
        /// </summary>
        public async Task<Inspection_Creation?> Insert_StartChecklist(
    Inspection_Start inspection_Start,
    string domainname)
        {
            var response = new Inspection_Creation();
            var companyName = domainname + ".mom";

            var connectionString = await _truckDbContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (connectionString == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            // Create a new Child_dbcontext using the connection string
            using (var context = _childDbContextFactory.CreateDbContext(connectionString.connection_string))
            {
                // Query the inspection creation data based on inspection reference ID
                var inspection_Exists = await context.Inspection_Creations
                    .FirstOrDefaultAsync(t => t.inspection_refid == inspection_Start.insp_refid);


                var trip = await context.trip_creation
                    .FirstOrDefaultAsync(t => t.trip_refid == inspection_Start.trip_refid);


                if (inspection_Exists != null)
                {
                    // Check if the inspection has already been started (i.e., insp_check_id exists)
                    if (inspection_Exists.insp_check_id != null)
                    {
                        return inspection_Exists;
                    }
                    else
                    {
                        // If insp_check_id is null, update the inspection and trip records
                        try
                        {
                            // These tracked instances are the ones edited below and written by the
                            // single SaveChangesAsync.
                            var inspection = await context.Inspection_Creations
                                .FirstOrDefaultAsync(t => t.inspection_refid == inspection_Start.insp_refid);
                            var tripcreation = await context.trip_creation
                                .FirstOrDefaultAsync(t => t.trip_refid == inspection_Start.trip_refid);

                            if (inspection != null)
                            {
                                inspection.insp_check_id = inspection_Start.insp_check_id;
                                inspection.insp_check_name = inspection_Start.insp_check_name;
                                inspection.insp_odo_reading = inspection_Start.insp_odo_reading;
                                // check_version_id is stored as its string form.
                                inspection.check_version_id = inspection_Start.check_version_id.ToString();
                                inspection.trip_refid = inspection_Start.trip_refid;
                                inspection.user_refid = inspection_Start.user_refid;
                                inspection.inspplace_id = inspection_Start.insp_place_id;
                                inspection.inspplace_name = inspection_Start.insp_place_name;
                                inspection.updated_by = inspection_Start.crt_by;
                                // updated_date and crt_ts both take indian_time, and crt_by is
                                // overwritten with the caller, so the creation fields reflect the
                                // start rather than the row's first insert.
                                inspection.updated_date = indian_time;
                                inspection.user_name = inspection_Start.username;
                                inspection.l_lat = inspection_Start.latitude;
                                inspection.l_lng = inspection_Start.longitude;
                                inspection.crt_by = inspection_Start.crt_by;
                                inspection.crt_ts = indian_time;
                                inspection.Checklist_id = inspection_Start.checklist_id;


                            }

                            // Update Trip details if they exist
                            if (tripcreation != null)
                            {
                                // A missing trip is not an error and the inspection is still
                                // saved; this timestamp uses DateTime.UtcNow, unlike the
                                // inspection fields above.
                                tripcreation.modified_by = inspection_Start.username;
                                tripcreation.last_modified_date = DateTime.UtcNow;
                            }


                            // One save commits the inspection and trip changes together.
                            await context.SaveChangesAsync();

                            return inspection;
                        }
                        catch (Exception ex)
                        {
                            // Any failure while reading or saving is rethrown as
                            // InvalidOperationException, with the original as its inner exception.
                            throw new InvalidOperationException("An error occurred while updating inspection and trip creation records.", ex);
                        }
                    }
                }
                else
                {
                    // No inspection row has this reference: nothing is created and the caller gets
                    // null.
                    return null;
                }
            }
        }
    }
}
