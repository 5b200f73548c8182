using DataLayer.Data;

namespace BusinessRepository.IServices.IData
{
    public interface IDatabaseConnectionService
    {
        Task<string> GetConnectionStringAsync(string domainName);
        Task<Child_dbcontext> CreateCompanyDbContextAsync(string domainName);
    }
}
