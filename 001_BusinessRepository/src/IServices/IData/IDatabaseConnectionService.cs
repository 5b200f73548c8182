/*
 * Declares, per company domain name, how to get its connection string, a Child_dbcontext or a
 * MySqlConnection, plus GetCurrentIST.
 */
using DataLayer.Data;
using MySqlConnector;

namespace BusinessRepository.IServices.IData
{
    public interface IDatabaseConnectionService
    {
        Task<string> GetConnectionStringAsync(string domainName);
        Task<Child_dbcontext> CreateCompanyDbContextAsync(string domainName);
        Task<MySqlConnection> EstablishConnectionAsync(string domainName);
        DateTime GetCurrentIST();
    }
}
