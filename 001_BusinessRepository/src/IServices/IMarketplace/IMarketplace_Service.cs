/*
 * Declares marketplace reads that Marketplace_Service implements: course admins and product admins
 * as paged or plain lists, the courses of one admin filtered by a type id, and admin details by
 * id. No method takes a domain name, and GetCourseAdminCoursesById is overloaded with and without
 * a user id.
 */
using DataLayer.Models.Master.Course_Admin;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Subscriber;
using static DataLayer.Repository.IMarketplace.IMarketplace_Repository;

namespace BusinessRepository.IServices.IMarketplace
{
    public interface IMarketplace_Service
    {
        Task<(List<MarketPlaceCourseAdmin> Data, int TotalCount)> GetCourseAdminAsync(CompanyRequest queryParameters);
        Task<List<Course_Creation>> GetCoursesByAdminIdAsync(int courseAdminId, int typeid);
        Task<MarketPlaceCourseDetail> GetCourseAdminCoursesById(int courseAdminId, int userId);
        Task<MarketPlaceCourseDetail> GetCourseAdminCoursesById(int courseAdminId);
        Task<List<MarketPlaceCourseAdmin>> GetCourseAdminListAsync(CompanyRequestmarket queryParameters);
        Task<List<MarketPlaceproductAdmin>> GetProductAdminListAsync(CompanyRequest queryParameters);
        Task<MarketPlaceProductDetail> GetproductAdminProductsById(int productAdminId, int userId);
    }
}
