/*
 * Declares how a Child_dbcontext is built from a raw connection string.
 */
using DataLayer.Data;

namespace BusinessRepository.IServices.IData
{
    public interface IChildDbContextFactory
    {
        Child_dbcontext CreateDbContext(string connectionString);
    }
}
