/*
 * Builds a new Child_dbcontext for a given MySQL connection string; each call returns a fresh
 * context that the caller owns and must dispose.
 */
using BusinessRepository.IServices.IData;
using DataLayer.Data;
using Microsoft.EntityFrameworkCore;

namespace BusinessRepository.Services.Data
{
    public class ChildDbContextFactory : IChildDbContextFactory
    {
        public Child_dbcontext CreateDbContext(string connectionString)
        {
            var optionsBuilder = new DbContextOptionsBuilder<Child_dbcontext>();
            // AutoDetect connects to the server to read its version, so an unreachable database
            // fails here, before any context exists.
            optionsBuilder.UseMySql(connectionString, ServerVersion.AutoDetect(connectionString));
            return new Child_dbcontext(optionsBuilder.Options);
        }
    }
}
