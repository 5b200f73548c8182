/*
 * Declares product operations that Product_Service implements: an image upload returning a string,
 * create, update, status change and delete, reads by id and by category, and a list that takes
 * Product_pagiingReqeust, the request type PaginateExtension.Paginate accepts, returning rows with
 * an int total.
 */
using DataLayer.Models.Master.Product_;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Product_Details;
using DataLayer.Models.Response.Product_Res;
using Microsoft.AspNetCore.Http;

namespace BusinessRepository.IServices.IProduct
{
    public interface IProduct_Service
    {
        Task<string> UploadImages(IFormFile uploadedFiles);
        Task<Product_Creation> CreateProduct(Product_Create product_Create);
        Task<Product_Creation> UpdateProduct(Update_Product product_Update);
        Task<bool> UpdateProductStatus(Update_Status update_Status);
        Task<bool> Deleteproduct(int id, int deleted_by);
        Task<(List<Product_paging> data, int totalCount)> GetProductsAsync(Product_pagiingReqeust queryParameters);
        Task<object> GetProductById(int prod_id, int courseadmin_id);
        Task<List<Product_Catagory>> GetAllProductAsync();
    }
}
