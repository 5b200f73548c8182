/*
 * Declares the company contract that Company_Service implements, registered as scoped. Unlike the
 * checklist, invoice and repair contracts, none of its methods takes a domain name; results come
 * back as company entities, bools, counts or a list with an int total.
 */
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Response.Company;

namespace BusinessRepository.IServices.ICompany
{
    public interface ICompany_Service
    {
        Task<IEnumerable<company>> GetCompannies();
        Task<company> GetByCompanyId(Company_Getid company_Getid);
        Task<company> UpdateCompanyAsync(Company_Update company_Update);
        Task<bool> UpdateCompanyStatus(Update_Status update_Status);
        Task<bool> DeleteCompanyAsync(int id);
        Task<company> GetByCompanyIdNormal(int id);
        Task<(List<CompanyData>, int)> GetCompaniesAsync(CompanyRequest queryParameters);
        Task<int> GetActiveCompanyCountAsync();
        Task<(int ActiveCompanies, int InactiveCompanies)> GetActiveAndInactiveCompanyCountsAsync();
    }
}
