/*
 * Stores tutorial records through TruckDbContext and saves uploaded videos under
 * wwwroot/Tutorial_Videos. Create and update use the same upload steps: a size check, an extension
 * check, a GUID file name and up to three write attempts, after which the stored value becomes a
 * web-relative path. Create builds a "TUO-n" reference from the highest existing tutorial_id
 * before inserting. Update overwrites fields on the tracked entity and keeps the old video path
 * when no file is sent. GettutorialAsync builds one query by filtering, then sorting, then
 * counting, then paging, so the total reflects the filter but not the page.
 */
using BusinessRepository.IServices.ITutorial;
using DataLayer.Models.Enums;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Paging;
using Microsoft.EntityFrameworkCore;
using DataLayer.Models.Master.Tutorial;
using DataLayer.Models.Request.Tutorial;

using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace BusinessRepository.Services.Tutorial
{
    public class Tutorial_Service : ITutorial_Service
    {
        /// <summary>
        /// Injected context shared by every method; changes reach the database only when
        /// SaveChangesAsync is called.
        /// </summary>
        private readonly TruckDbContext _truckDbContext;
        public Tutorial_Service(TruckDbContext truckDbContext)
        {
            _truckDbContext = truckDbContext;
        }
        public async Task<tutorial> CreateTutorialAsync(Tutorial_Request tutorial)
        {

            var allowedExtensions = new HashSet<string> { ".mp4", ".avi", ".wmv", ".webm" };
            // Holds the absolute server directory and is replaced by a relative URL once a file is
            // saved; without a file no video is stored.
            var videoPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Tutorial_Videos");

            if (tutorial.tutorial_video != null && tutorial.tutorial_video.Length > 0)
            {
                // The limit is 104,857,600 bytes; a file of exactly that size passes.
                if (tutorial.tutorial_video.Length > 100 * 1024 * 1024) // 100 MB
                {
                    throw new InvalidOperationException("File size exceeds the 100 MB limit.");
                }

                // Lowercasing lets "Clip.MP4" match ".mp4"; any name whose extension is not in the
                // set is rejected before anything touches the disk.
                var fileExtension = Path.GetExtension(tutorial.tutorial_video.FileName).ToLowerInvariant();
                if (!allowedExtensions.Contains(fileExtension))
                {
                    throw new InvalidOperationException("Invalid file type. Only MP4, AVI, WMV, and WEBM files are allowed.");
                }

                // The client's file name is used only for its extension, so two uploads with the
                // same name get different files.
                var fileName = Guid.NewGuid() + fileExtension;
                var filePath = Path.Combine(videoPath, fileName);

                // Does nothing when the directory already exists.
                Directory.CreateDirectory(videoPath);

                int attempt = 0;
                // Attempts are numbered 0, 1 and 2. An IOException on 0 or 1 waits one second and
                // retries, and on 2 it is rethrown. A successful copy breaks out before attempt++,
                // so fail, fail, succeed costs two one-second waits.
                while (attempt < 3)
                {
                    try
                    {
                        // FileMode.Create truncates any partial content left by a failed earlier
                        // attempt.
                        using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await tutorial.tutorial_video.CopyToAsync(stream);
                            break;
                        }
                    }
                    catch (IOException)
                    {
                        if (attempt == 2)
                        {
                            throw;
                        }
                        await Task.Delay(1000);
                    }
                    attempt++;
                }

                videoPath = "/Tutorial_Videos/" + fileName;
            }
            else videoPath = null;

            // Reads the highest tutorial_id in a separate query before the insert; for example, if
            // that id is 41 the new reference is "TUO-42", and an empty table gives "TUO-1".
            var lastTutorial = await _truckDbContext.tutorials
                                                  .OrderByDescending(t => t.tutorial_id)
                                                  .FirstOrDefaultAsync();

            var newTutorialRefId = lastTutorial == null ? "TUO-1" : $"TUO-{(lastTutorial.tutorial_id) + 1}";

            var tutorialEntity = new tutorial
            {
                tutorial_refid = newTutorialRefId,
                title = tutorial.title,
                description = tutorial.description,
                tutorial_video = videoPath,
                status = tutorial.status,
                created_by = tutorial.created_by,
                created_at = DateTime.UtcNow,
            };

            _truckDbContext.tutorials.Add(tutorialEntity);
            await _truckDbContext.SaveChangesAsync();


            return new tutorial
            {
                tutorial_id = tutorialEntity.tutorial_id,
                tutorial_refid = newTutorialRefId,
                title = tutorial.title,
                description = tutorial.description,
                tutorial_video = videoPath,
                status = tutorial.status,
                created_at = tutorialEntity.created_at,
                created_by = tutorial.created_by

            };
        }

        public async Task<IEnumerable<tutorial>> GetTutorial()
        {

            // Loads every row with no filter or ordering.
            return await _truckDbContext.tutorials.ToListAsync();

        }

        public async Task<tutorial> GetByTutorialId(TutorialId tutorialId)
        {
            // FindAsync looks up by primary key and can return an already tracked entity without a
            // query; it yields null when no row matches.
            return await _truckDbContext.tutorials.FindAsync(tutorialId.tutorial_Id);

        }


        public async Task<tutorial> UpdateTutorialAsync(Tutorial_Update tutorial_Update)
        {
            // A missing record throws here, whereas UpdateTutorialStatus and DeleteTutorialAsync
            // report it by returning false.
            var existingTutorial = await _truckDbContext.tutorials.FindAsync(tutorial_Update.Id);
            if (existingTutorial == null)
            {
                throw new ArgumentException("Tutorial not found");
            }

            var allowedExtensions = new HashSet<string> { ".mp4", ".avi", ".wmv", ".webm" };
            var videoDirectory = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Tutorial_Videos");
            // Stays null when no file is sent, which makes the later ?? keep the existing video
            // path.
            string videoPath = null;

            if (tutorial_Update.tutorial_video != null && tutorial_Update.tutorial_video.Length > 0)
            {
                if (tutorial_Update.tutorial_video.Length > 100 * 1024 * 1024) // 100 MB
                {
                    throw new InvalidOperationException("File size exceeds the 100 MB limit.");
                }

                var fileExtension = Path.GetExtension(tutorial_Update.tutorial_video.FileName).ToLowerInvariant();
                if (!allowedExtensions.Contains(fileExtension))
                {
                    throw new InvalidOperationException("Invalid file type. Only MP4, AVI, WMV, and WEBM files are allowed.");
                }

                var fileName = Guid.NewGuid() + fileExtension;
                var filePath = Path.Combine(videoDirectory, fileName);

                Directory.CreateDirectory(videoDirectory);

                int attempt = 0;
                while (attempt < 3)
                {
                    try
                    {
                        using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await tutorial_Update.tutorial_video.CopyToAsync(stream);
                            break;
                        }
                    }
                    catch (IOException)
                    {
                        if (attempt == 2)
                        {
                            throw;
                        }
                        await Task.Delay(1000);
                    }
                    attempt++;
                }

                videoPath = "/Tutorial_Videos/" + fileName;
            }

            existingTutorial.title = tutorial_Update.title;
            existingTutorial.description = tutorial_Update.description;
            // The previous video file is left on disk when a new one replaces it.
            existingTutorial.tutorial_video = videoPath ?? existingTutorial.tutorial_video;
            existingTutorial.status = tutorial_Update.status;
            existingTutorial.updated_by = tutorial_Update.updated_by;
            // The timestamp comes from the request rather than from the server clock.
            existingTutorial.updated_at = tutorial_Update.updated_at;

            await _truckDbContext.SaveChangesAsync();

            return existingTutorial;
        }


        public async Task<bool> UpdateTutorialStatus(Update_Status update_Status)
        {
            var tutorial = await _truckDbContext.tutorials.FindAsync(update_Status.Id);
            if (tutorial == null)
            {
                return false;
            }
            // Only numbers declared in Status are cast and saved; any other value returns false
            // and changes nothing.
            if (Enum.IsDefined(typeof(Status), update_Status.isActive))
            {
                tutorial.status = (Status)update_Status.isActive;
                await _truckDbContext.SaveChangesAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes only the database row; the video file stays in wwwroot/Tutorial_Videos.
        /// </summary>
        public async Task<bool> DeleteTutorialAsync(int id)
        {
            var tutorial = await _truckDbContext.tutorials.FindAsync(id);

            if (tutorial == null)
            {
                return false;
            }

            _truckDbContext.tutorials.Remove(tutorial);
            await _truckDbContext.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Same key lookup as GetByTutorialId, taking a plain int instead of a TutorialId.
        /// </summary>
        public async Task<tutorial> GetByTutorialIdNormal(int id)
        {
            return await _truckDbContext.tutorials.FindAsync(id);

        }

        public async Task<(List<tutorial>, int)> GettutorialAsync(CompanyRequest queryParameters)
        {
            var tutorial = _truckDbContext.tutorials.AsQueryable();


            if (!string.IsNullOrWhiteSpace(queryParameters.SearchTerm))
            {
                // The term is trimmed and lowercased once; a term that parses as a date filters by
                // the calendar day of created_at, and any other term is matched as a substring of
                // tutorial_video or description, with title not searched.
                var searchTerm = queryParameters.SearchTerm.Trim().ToLower();
                if (DateTime.TryParse(searchTerm, out var parsedDate))
                {
                    {
                        // Rows with a null created_at never match a date search.
                        tutorial = tutorial.Where(c => c.created_at.HasValue && c.created_at.Value.Date == parsedDate.Date);
                    }
                }

                else
                {
                    tutorial = tutorial.Where(c =>
                   (c.tutorial_video != null && c.tutorial_video.ToLower().Contains(searchTerm)) ||
                   (c.description != null && c.description.ToLower().Contains(searchTerm)));
                }
            }


            // SortDescending true gives descending order. An unrecognised SortBy leaves the query
            // unsorted, because the default ordering by tutorial_id applies only when SortBy is
            // blank.
            if (!string.IsNullOrWhiteSpace(queryParameters.SortBy))
            {
                var sort_by = queryParameters.SortBy.Trim().ToLower();
                var sortDescending = queryParameters.SortDescending;
                switch (sort_by)
                {

                    case "created_at":
                        tutorial = sortDescending ?
                            tutorial.OrderByDescending(c => c.created_at) :
                            tutorial.OrderBy(c => c.created_at);
                        break;



                    case "tutorial_video":
                        tutorial = sortDescending ?
                            tutorial.OrderByDescending(c => c.tutorial_video) :
                            tutorial.OrderBy(c => c.tutorial_video);
                        break;

                    case "description":

                        tutorial = sortDescending ?
                            tutorial.OrderByDescending(c => c.description) :
                            tutorial.OrderBy(c => c.description);
                        break;
                }
            }
            else
            {
                tutorial = tutorial.OrderByDescending(tutorials => tutorials.tutorial_id);
            }

            // Counted after filtering and before Skip/Take, so the total covers all matching rows
            // across pages.
            var totalCount = await tutorial.CountAsync();

            // A PageSize of -1 returns every matching row and ignores PageNumber.
            if (queryParameters.PageSize == -1)
            {
                var tutorials = await tutorial
                    .ToListAsync();
                return (tutorials, totalCount);
            }

            else
            {
                // PageNumber is 1-based: PageNumber 3 with PageSize 10 skips 20 rows and takes 10,
                // returning rows 21 to 30.
                var tutorials = await tutorial
                .Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize)
                  .Take(queryParameters.PageSize)
                    .ToListAsync();
                return (tutorials, totalCount);
            }
        }

    }
}
