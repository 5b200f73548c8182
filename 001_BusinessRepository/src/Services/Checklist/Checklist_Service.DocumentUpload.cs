/*
 * Takes one uploaded checklist document, checks the request fields, maps its type key to a
 * subfolder under CheckList, and writes the file to disk. Each missing or invalid input returns a
 * message string at once. After that, the code queries existing uploads by file name, ensures the
 * subfolder exists and builds the target path. It then copies the upload through a helper-provided
 * stream and queries the uploads again with the resulting root path. The class-level fields
 * uniqueFileName, webRootPath and filePath carry values between these steps. If no stream can be
 * opened and CkId is 26, the inspection matching inspRefId is soft-deleted.
 */
using BusinessRepository.IServices.IChecklist;
using DataLayer.Data;
using DataLayer.Models.Child.Checklist;
using DataLayer.Models.Child.ModuleCheck.Model;
using DataLayer.Models.Child.ModuleCheck.Model.CustomModel;
using DataLayer.Models.Child.RtoDbVehicleData.Model;
using DataLayer.Models.Enum;
using DataLayer.Models.HelperModel;
using DataLayer.Models.HelperModel.CustomResponse;
using DataLayer.Models.ReqModel;
using DataLayer.Models.ReqModel.Custom.Data;
using DataLayer.Models.ReqModel.Custom.Response;
using DataLayer.Models.ReqModel.Custom.Response.Creation.CreationEdit;
using DataLayer.Models.ReqModel.Custom.Response.ViewChecklist;
using DataLayer.RawQueryModels.Checklist;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Checklist
{
    // partial class (This file scope)
    public partial class Checklist_Service : IChecklist_Service
    {
        /// <summary>
        /// Returns a string in every case, so the caller must tell a success value from the error
        /// texts; shown failures come back as messages rather than exceptions, except for
        /// non-InvalidOperationException errors raised before the inner try.
        /// </summary>
        public async Task<string> UplaodDocummentByFileNameAsync(IFormFile? uploadedFiles, string fileType, string? inspRefId, int CkId, int itemId, int subItemId, string domainname)
        {
            /// Choices
            //  --type ( licencepermit, registcertificate, insurancedoc,
            //           puccert,rcbook, checklist,checklistitem, vehicledoc, staffphoto )

            // Result
            ResponseBase_Respo_Checklist_Data_Model_EF<string> response = new();
            using Child_dbcontext _context = new(_sqlconnectioninfo);

            //-- Need to Uplaod.
            List<string> fileprocess = new();
            // Default messages; the branches below overwrite them, but most early exits return
            // their own literal text instead.
            string failmessage = "Upload Failed";
            string sucessmessage = "Upload Sucessfully";

            // Both paths start at the CheckList root and are replaced by the type mapping; the
            // folder path later becomes whatever EnsureFolderExists returns.
            string vehicleDocFolder = @"CheckList";
            string newfolderuplaod = @"CheckList";
            // Checks run in this order, so a request missing several fields reports only the
            // first, e.g. CkId 0 and itemId 0 yields "CkId is Required".
            if (CkId == 0)
            {
                failmessage = "CkId is Required";
                return "CkId is Required";
            }
            if (itemId == 0)
            {
                failmessage = "itemId is Required";
                return "itemId is Required";
            }
            if (subItemId == 0)
            {
                failmessage = "subItemId is Required";
                return "subItemId is Required";
            }
            if (domainname == null)
            {
                failmessage = "Domain Required";
                return "Domain Required";
            }
            if (fileType == null)
            {
                failmessage = "Type Required";
                return "Type Required";
            }
            // inspRefId must be non-null for every type, not only for uploads that touch
            // inspections.
            if (inspRefId == null)
            {
                failmessage = "Type Required";
                return "Type is Required";
            }
            if (uploadedFiles == null)
            {
                failmessage = "Please Select File";
                return failmessage.ToString();
            }
            // Logs the incoming file name to the console before the type is checked.
            Console.WriteLine("uploadedFiles.FileName : " + uploadedFiles.FileName);

            //-- Type
            string type = "";
            // Keys are matched with ordinal equality, so "puccert" maps to CheckList\Puccert while
            // "PUCCERT" falls through to "Invalid Type".
            if (fileType == "licencepermit")
            {
                type = "LicencePermit";
                newfolderuplaod = @"CheckList\LicencePermit";
                vehicleDocFolder = @"CheckList\LicencePermit";
            }
            else if (fileType == "registcertificate")
            {
                type = "registcertificate";
                newfolderuplaod = @"CheckList\RegistCertificate";
                vehicleDocFolder = @"CheckList\RegistCertificate";
            }
            else if (fileType == "insurancedoc")
            {
                type = "insurancedoc";
                newfolderuplaod = @"CheckList\Insurancedoc";
                vehicleDocFolder = @"CheckList\Insurancedoc";
            }
            else if (fileType == "puccert")
            {
                type = "puccert";
                newfolderuplaod = @"CheckList\Puccert";
                vehicleDocFolder = @"CheckList\Puccert";
            }
            else if (fileType == "rcbook")
            {
                type = "rcbook";
                newfolderuplaod = @"CheckList\Rcbook";
                vehicleDocFolder = @"CheckList\Rcbook";
            }
            else if (fileType == "checklist")
            {
                type = "checklist";
                newfolderuplaod = @"CheckList\Checklist";
                vehicleDocFolder = @"CheckList\Checklist";
            }
            else if (fileType == "checklistitem")
            {
                type = "checklistitem";
                newfolderuplaod = @"CheckList\ChecklistItem";
                vehicleDocFolder = @"CheckList\ChecklistItem";
            }
            else if (fileType == "vehicledoc")
            {
                type = "vehicledoc";
                newfolderuplaod = @"CheckList\VehicleDoc";
                vehicleDocFolder = @"CheckList\VehicleDoc";
            }
            else if (fileType == "staffphoto")
            {
                type = "staffphoto";
                newfolderuplaod = @"CheckList\Staff";
                vehicleDocFolder = @"CheckList\Staff";
            }
            else
            {
                // An unknown type exits before any database or disk work.
                return "Invalid Type";
            }

            // x2 Folder Reference
            string? subfolderExists = null;
            // Only InvalidOperationException from the folder lookups is caught here; other
            // exception types propagate to the caller.
            try
            {
                //-- Domain
                _context.Database.SetCommandTimeout(60);
                // Whatever AllFolderDocumentUpload and FolderDocumentUpload return, every branch
                // below ends by calling EnsureFolderExists on the same subfolder; the lookups
                // still run and can still throw.
                var result = await AllFolderDocumentUpload(_context, uploadedFiles.FileName);
                if (result.IsSuccess)
                {
                    if (result.Files.Count <= 0)
                    {
                        //-- FolderDocumentUpload
                        var FolderDocumentUploadd = await FolderDocumentUpload(_context, uploadedFiles.FileName, vehicleDocFolder);
                        if (FolderDocumentUploadd.IsSuccess == false)
                        {
                            //-- Create Sub Folder
                            subfolderExists = _helperService.EnsureFolderExists(newfolderuplaod);
                        }
                        else
                        {
                            //-- Create Sub Folder
                            subfolderExists = _helperService.EnsureFolderExists(newfolderuplaod);
                        }
                    }
                    else
                    {
                        //-- FolderDocumentUpload
                        var FolderDocumentUploadd = await FolderDocumentUpload(_context, uploadedFiles.FileName, vehicleDocFolder);
                        if (FolderDocumentUploadd.IsSuccess == false)
                        {
                            //-- Create Sub Folder
                            subfolderExists = _helperService.EnsureFolderExists(newfolderuplaod);
                        }
                        else
                        {
                            //-- Create Sub Folder
                            subfolderExists = _helperService.EnsureFolderExists(newfolderuplaod);
                        }
                    }
                }
                else
                {
                    //-- FolderDocumentUpload
                    var FolderDocumentUploadd = await FolderDocumentUpload(_context, uploadedFiles.FileName, vehicleDocFolder);
                    if (FolderDocumentUploadd.IsSuccess == false)
                    {
                        //-- Create Sub Folder
                        subfolderExists = _helperService.EnsureFolderExists(newfolderuplaod);
                    }
                    else
                    {
                        //-- Create Sub Folder
                        subfolderExists = _helperService.EnsureFolderExists(newfolderuplaod);
                    }
                }
                // From here on vehicleDocFolder holds the value returned by EnsureFolderExists,
                // which is what NewMethod and the second FolderDocumentUpload receive.
                vehicleDocFolder = subfolderExists;
            }
            catch (InvalidOperationException ex)
            {
                // Log the exception safely.
                await _alertservice.ThrowBackAlert($"Error parsing JSON data device token and User. {ex.Message}", "Exception", "");
                fileprocess.Add("Failed." + ex.Message);
                return "Error parsing JSON data. " + ex.Message;
            }

            // Reset per call because the field is shared across calls on this instance; the
            // success path returns this field.
            uniqueFileName = null;
            // A zero-length upload is rejected with "Please Select File" without touching the
            // disk.
            if (uploadedFiles != null && uploadedFiles.Length > 0)
            {
                try
                {
                    // NewMethod fills filePath, which is used to open the output stream, and may
                    // update webRootPath, which is passed to the later FolderDocumentUpload call.
                    NewMethod(uploadedFiles, ref webRootPath, vehicleDocFolder, out filePath);
                    bool issucess = false;
                    // The set is local to this call; its key joins name and size, e.g. "scan.pdf"
                    // of 2048 bytes gives "scan.pdf_2048".
                    HashSet<string> processedFiles = new HashSet<string>(); // Track already processed files
                    // Process file check
                    var filekey = $"{uploadedFiles.FileName}_{uploadedFiles.Length}";
                    if (processedFiles.Contains(filekey))
                    {
                        issucess = false;
                        return uniqueFileName!;
                    }
                    //-- Console
                    Console.WriteLine(filePath);
                    //-- File Process while
                    using FileStream? outFs = await _helperService.SafeFileStreamAsync(filePath!, fileType);
                    // The stream may be null, and that is treated as an upload failure rather than
                    // an exception.
                    if (outFs != null)
                    {
                        // The whole upload is copied before the stream is closed, so the
                        // post-write query runs against a completed file.
                        await uploadedFiles.CopyToAsync(outFs);
                        outFs?.Close();
                        fileprocess.Add("Sucessfull.");
                        processedFiles.Add($"{uploadedFiles.FileName}_{uploadedFiles.Length}"); // Mark file as processed
                        issucess = true;
                        //-- Checkoing item is valid
                        _context.Database.SetCommandTimeout(60);
                        // The database query runs after the write; its message becomes the success
                        // text, and a non-empty file list only alters failmessage.
                        var insertvalue = await FolderDocumentUpload(_context, webRootPath, vehicleDocFolder);
                        if (insertvalue.files.Count > 0)
                        {
                            failmessage = "Failed to Inserted (Allready exist)" + insertvalue.message;
                        }
                        sucessmessage = insertvalue.message;
                    }
                    else
                    {
                        // Reached when no stream could be opened; issucess stays false, so the
                        // error message is returned below.
                        fileprocess.Add("Failed : Still stream null, background retry queued.");
                        // -- If Inspection (Vehicle doc) fails
                        if (CkId == 26)
                        {
                            using Child_dbcontext _context26 = new Child_dbcontext(_sqlconnectioninfo);

                            //-- Delete Dumy Create
                            if(inspRefId != null)
                            {
                                //-- ******* (Important) Delete Inspect
                                var gett = _context26.Tbl_InspectionCreations.Where(d => d.InspectionRefId.ToString() == inspRefId
                                && d.isDeleted == false).FirstOrDefault();
                                // Looks up the first non-deleted inspection whose InspectionRefId,
                                // as text, equals inspRefId.
                                if (gett != null)
                                {
                                    // Soft delete: the row stays in the table but is flagged
                                    // deleted, its dummy, vendor and reinspect flags are cleared,
                                    // and its status becomes Deleted.
                                    gett.isDeleted = true;
                                    gett.IsDummyAdded = false;
                                    gett.isVendor = false;
                                    gett.StaffReinspect = false;
                                    gett.Status = DataLayer.Models.Enum.InspectionStatus.Deleted;
                                    // Marks the entity Modified so SaveChangesAsync writes all its
                                    // columns.
                                    _context26.Entry(gett).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    await _context26.SaveChangesAsync();
                                    // This separate context is disposed right after saving; the
                                    // using declaration disposes it again at scope end.
                                    await _context26.DisposeAsync(); // Explicitly close connection
                                }
                                else
                                {
                                    // When no matching inspection exists, an alert with the target
                                    // file path is sent instead of a delete.
                                    await _alertservice.ThrowBackAlert($"Tbl_InspectionCreations => RefId not found. " +
                                        $"changed : " +
                                        $"\nimage url : Error path in inspection . pathfile : " + filePath, "Error Inspections", "");
                                }
                            }
                        }

                        // The failure flag drives the early return in the block below.
                        issucess = false;
                        sucessmessage = "Inserted New";
                    }

                    try
                    {
                        if (issucess == false)
                        {
                            // Example: fileType "rcbook" yields "Error. rcbook.Failed in uploading
                            // document. ".
                            failmessage =  $"Error. {fileType.ToString()}.Failed in uploading document. ";
                            return failmessage.ToString();
                        }

                        // The main context is disposed before returning on success; the finally
                        // blocks below dispose it again on every exit.
                        await _context.DisposeAsync();
                        // The success result is the uniqueFileName field, not the path or the
                        // database message.
                        return uniqueFileName;
                    }
                    catch (Exception ex)
                    {
                        // Log the exception safely.
                        await _alertservice.ThrowBackAlert($"Error parsing JSON data of Document insert. \n{ex.Message}", "Exception", "");
                        fileprocess.Add("Failed." + ex.Message);
                        // The exception text is appended to the returned message, so callers see
                        // the cause directly.
                        failmessage = $"Error.₹{fileType.ToString()}.Failed in uploading document. " + ex.Message;
                        return failmessage.ToString();
                    }
                    finally
                    {
                        // Runs on every exit from the inner try, including both returns above.
                        await _context.DisposeAsync();
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // Log the exception safely.
                    await _alertservice.ThrowBackAlert($"Error parsing JSON data of Document insert. \n{ex.Message}", "Exception", "");
                    fileprocess.Add("Failed." + ex.Message);
                    // Covers InvalidOperationException from NewMethod, the stream helper, the copy
                    // or the inspection update.
                    return "Error parsing JSON data. " + ex.Message;
                }
                finally
                {
                    // The outer finally runs after the inner one, so the context is disposed on
                    // every exit from this block.
                    await _context.DisposeAsync();
                }
            }
            else
            {
                failmessage = "Please Select File";
                // Reached only when the upload exists but has zero length.
                return failmessage.ToString();
            }
        }
    }
}
