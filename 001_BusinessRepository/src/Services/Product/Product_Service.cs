/*
 * Stores, edits, soft-deletes and lists product records through one EF Core context that is passed
 * in to the constructor. Every method reads or writes the Product_Creations set, and the list and
 * detail queries inner-join it to Product_Catagories on the category id. UploadImages writes an
 * image file under wwwroot/Images and returns a web-relative path. Create and update serialize
 * whatever image list they receive into the product_image column as JSON. Deletion only flags a
 * row, and the list and detail queries leave flagged rows out.
 */
using BusinessRepository.Services.Data;
using BusinessRepository.IServices.IProduct;
using DataLayer.Data;
using DataLayer.Model;
using DataLayer.Models;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Product_;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Product_Details;
using DataLayer.Models.Request.Tutorial;
using DataLayer.Models.Response.Product_Res;
using DataLayer.Models.Response.Tutorial;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Product
{
    public class Product_Service : IProduct_Service
    {
        /// <summary>
        /// Shared by all methods; each write method calls SaveChangesAsync itself, so every
        /// successful call commits its own changes immediately.
        /// </summary>
        private readonly TruckDbContext _truckDbContext;
        public Product_Service(TruckDbContext truckDbContext)
        {
            _truckDbContext = truckDbContext;
        }
        /// <summary>
        /// A null or zero-length file skips all disk work and returns an empty string rather than
        /// throwing.
        /// </summary>
        public async Task<string> UploadImages(IFormFile uploadedFiles)
        {
            string imagePath = string.Empty;
            if (uploadedFiles != null && uploadedFiles.Length > 0)
            {
                // The extension from UploadExtensions.Image is appended to a fresh GUID, so the
                // stored name never reuses the client's file name.
                var imageExtension = UploadExtensions.Image(uploadedFiles);

                imagePath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                var fileName = Guid.NewGuid().ToString() + imageExtension;
                var filePath = Path.Combine(imagePath, fileName);

                // CreateDirectory does nothing when the folder already exists, so the first upload
                // on a new deployment does not fail for lack of the folder.
                Directory.CreateDirectory(imagePath);
                // Up to three write attempts are made, but only an IOException triggers a retry.
                // For example, a failure on attempt 0 waits 100 ms, a failure on attempt 1 waits
                // again, and a failure on attempt 2 throws a new IOException. Any other exception
                // type leaves the loop at once.
                var attempt = 0;
                while (attempt < 3)
                {
                    try
                    {
                        // FileMode.Create overwrites any file with the same name, and
                        // FileShare.None takes exclusive access. Await using disposes the stream
                        // before the break runs.
                        await using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await uploadedFiles.CopyToAsync(stream);
                        }
                        break;
                    }
                    catch (IOException ex)
                    {
                        if (attempt == 2)
                        {
                            throw new IOException("Error saving image: " + ex.Message);
                        }
                        await Task.Delay(100);
                    }
                    attempt++;
                }
                // imagePath is reassigned from the physical folder to a URL-style path, so the
                // server's disk location is never returned.
                imagePath = "/Images/" + fileName;
            }
            return imagePath;
        }


        public async Task<Product_Creation> CreateProduct(Product_Create product_Create)
        {
            // The reference id is derived from the highest existing prod_id, including
            // soft-deleted rows. For example, a last prod_id of 41 gives "PR0-42", and an empty
            // table gives "PR0-1". The id is computed before insert, not from the key assigned to
            // the new row.
            var lastProduct = await _truckDbContext.Product_Creations
          .OrderByDescending(t => t.prod_id)
          .FirstOrDefaultAsync();
            string newProductRefId = lastProduct == null ? "PR0-1" : $"PR0-{(lastProduct.prod_id + 1)}";

            // The whole image list is stored as one JSON string column; Newtonsoft turns a null
            // list into the text "null".
            string productImagesJson = JsonConvert.SerializeObject(product_Create.ProductImages);

            var newProduct = new Product_Creation
            {
                courseadmin_id = product_Create.courseadmin_id,
                prod_refid = newProductRefId,
                prod_title = product_Create.prod_title,
                prod_categoryid = product_Create.prod_categoryid,
                product_desc = product_Create.ProductDesc,
                product_image = productImagesJson,
                contact_email = product_Create.contact_email,
                contact_number = product_Create.contact_number,
                contact_address = product_Create.contact_address,
                status = product_Create.status,
                created_by = product_Create.created_by,
                created_at = DateTime.UtcNow
            };
            // After SaveChangesAsync, the returned entity also carries any values the store
            // generated for the new row.
            _truckDbContext.Product_Creations.Add(newProduct);
            await _truckDbContext.SaveChangesAsync();
            return newProduct;
        }



        public async Task<Product_Creation> UpdateProduct(Update_Product product_Update)
        {
            // FindAsync looks up by primary key. A missing product raises a plain Exception here,
            // whereas the status and delete methods return false instead.
            var existingProduct = await _truckDbContext.Product_Creations.FindAsync(product_Update.productId);

            if (existingProduct == null)
            {
                throw new Exception("Product not found.");
            }

            // Every listed field is overwritten from the request, nulls included, while
            // courseadmin_id, prod_refid and the created_* fields keep their stored values.
            string productImagesJson = JsonConvert.SerializeObject(product_Update.ProductImages);
            existingProduct.prod_title = product_Update.prod_title;
            existingProduct.prod_categoryid = product_Update.prod_categoryid;
            existingProduct.contact_email = product_Update.contact_email;
            existingProduct.contact_number = product_Update.contact_number;
            existingProduct.contact_address = product_Update.contact_address;
            existingProduct.product_desc = product_Update.ProductDesc;
            existingProduct.product_image = productImagesJson;
            existingProduct.status = product_Update.status;
            existingProduct.updated_by = product_Update.updated_by;
            existingProduct.updated_at = DateTime.UtcNow;

            // The entity is tracked from FindAsync, so changed properties are detected on save
            // without an Update call.
            await _truckDbContext.SaveChangesAsync();
            return existingProduct;
        }

        /// <summary>
        /// Returns false both when the product is missing and when the requested value is not a
        /// defined Status.
        /// </summary>
        public async Task<bool> UpdateProductStatus(Update_Status update_Status)
        {
            var product = await _truckDbContext.Product_Creations.FindAsync(update_Status.Id);

            if (product == null)
            {
                return false;
            }

            // Only values defined in Status are stored; a number matching no Status member saves
            // nothing and returns false.
            if (Enum.IsDefined(typeof(Status), update_Status.isActive))
            {
                product.status = (Status)update_Status.isActive;
                await _truckDbContext.SaveChangesAsync();
                return true;
            }
            return false;

        }

        /// <summary>
        /// A second delete of the same row still returns true and overwrites deleted_by and
        /// deleted_at.
        /// </summary>
        public async Task<bool> Deleteproduct(int id, int deleted_by)
        {
            var product = await _truckDbContext.Product_Creations.FindAsync(id);
            if (product == null)
            {
                return false;
            }
            product.Is_deleted = true;
            product.deleted_by = deleted_by;
            product.deleted_at = DateTime.UtcNow;
            // Update marks the whole tracked entity as modified, so every column is written rather
            // than only the three changed ones.
            _truckDbContext.Product_Creations.Update(product);
            await _truckDbContext.SaveChangesAsync();
            return true;
        }

        public async Task<(List<Product_paging> data, int totalCount)> GetProductsAsync(Product_pagiingReqeust queryParameters)
        {
            // The inner join drops products whose prod_categoryid matches no category row, so
            // those products disappear from both the list and the count.
            var productQuery = (from product in _truckDbContext.Product_Creations
                                where product.Is_deleted == false && product.courseadmin_id == queryParameters.courseadminid
                                join category in _truckDbContext.Product_Catagories
                                on product.prod_categoryid equals category.prod_typeid
                                select new Product_paging
                                {
                                    prod_id = product.prod_id,
                                    prod_title = product.prod_title,
                                    prod_refid = product.prod_refid,
                                    courseadmin_id = product.courseadmin_id,
                                    contact_email = product.contact_email,
                                    contact_number = product.contact_number,
                                    status = product.status,
                                    prod_typename = category.prod_type,
                                    created_at = product.created_at
                                }).AsQueryable();

            // The search term is matched as a substring over title, reference id, email and
            // number. Case sensitivity follows the database collation, since the filter is
            // translated to SQL.
            if (!string.IsNullOrWhiteSpace(queryParameters.SearchTerm))
                productQuery = productQuery.Where(p =>
                    p.prod_title.Contains(queryParameters.SearchTerm) ||
                    p.prod_refid.Contains(queryParameters.SearchTerm) ||
                    p.contact_email.Contains(queryParameters.SearchTerm) ||
                    p.contact_number.Contains(queryParameters.SearchTerm));


            // The whitelist check uses the lower-cased SortBy, but the original text is what goes
            // into the Dynamic LINQ expression. For example, "Status" passes the check as
            // "status".
            var validSortProperties = new List<string> { "courseadmin_id", "prod_refid", "prod_title", "status" };
            if (!string.IsNullOrWhiteSpace(queryParameters.SortBy) && validSortProperties.Contains(queryParameters.SortBy.ToLower()))
            {
                var sortOrder = queryParameters.SortDescending ? "descending" : "ascending";
                try
                {
                    // Parse or member errors from the dynamic OrderBy are wrapped as
                    // InvalidOperationException for callers.
                    productQuery = productQuery.OrderBy($"{queryParameters.SortBy} {sortOrder}");
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Invalid sorting property.", ex);
                }
            }
            else
            {
                // An empty or unlisted SortBy falls back to newest first by prod_id.
                productQuery = productQuery.OrderByDescending(p => p.prod_id);
            }
            // The count is taken after filtering but before paging, so totalCount is the full
            // number of matches for the pager.
            var totalCount = await productQuery.CountAsync();
            List<Product_paging> products;
            // A PageSize of -1 returns every match. Otherwise page N skips (N-1)*PageSize rows;
            // for example, page 3 with size 10 skips 20 rows and takes 10.
            if (queryParameters.PageSize == -1)
            {
                products = await productQuery.ToListAsync();
            }
            else
            {
                products = await productQuery
                    .Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize)
                    .Take(queryParameters.PageSize)
                    .ToListAsync();
            }
            return (products, totalCount);
        }

        public async Task<object> GetProductById(int prod_id, int courseadmin_id)
        {
            // Returns an anonymous object, or null when the id, admin or deleted flag does not
            // match. The full image JSON and the audit fields are included only here, not in the
            // paged list.
            var productDetails = await (from product in _truckDbContext.Product_Creations
                                 join category in _truckDbContext.Product_Catagories
                                  on product.prod_categoryid equals category.prod_typeid
                                 where product.prod_id == prod_id
                                 && product.courseadmin_id == courseadmin_id
                                 && product.Is_deleted == false
                                 select new
                                 {
                                     prod_id = product.prod_id,
                                     prod_refid = product.prod_refid,
                                     courseadmin_id = product.courseadmin_id,
                                     prod_title = product.prod_title,
                                     prod_categoryid = product.prod_categoryid,
                                     contact_email = product.contact_email,
                                     contact_number = product.contact_number,
                                     contact_address = product.contact_address,
                                     product_desc = product.product_desc,
                                     product_image = product.product_image,
                                     status = product.status,
                                     prod_typename = category.prod_type,
                                     created_at = product.created_at,
                                     updated_at = product.updated_at,
                                     created_by = product.created_by,
                                     updated_by = product.updated_by,
                                 }).FirstOrDefaultAsync();
            return productDetails;
        }
        public async Task<List<Product_Catagory>> GetAllProductAsync()
        {
            // Returns categories, not products, and only those whose status is Active.
            return await _truckDbContext.Product_Catagories.Where(vt => vt.status == Status.Active).ToListAsync();
        }
    }
}
