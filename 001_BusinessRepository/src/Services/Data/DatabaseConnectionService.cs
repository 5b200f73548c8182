/*
 * Resolves a company's own database through the master TruckDbContext. GetConnectionStringAsync
 * finds the company row by domain name and returns its connection string, and the other methods
 * build on it, either wrapping that string in a new Child_dbcontext or opening a raw
 * MySqlConnection. Every path goes through the same lookup, so an unknown company or an empty
 * connection string throws before any child database is touched. Contexts and connections returned
 * here belong to the caller to dispose.
 */
using BusinessRepository.IServices.IData;
using DataLayer.Data;
using DataLayer.Models.Master.Company;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Data
{
    public class DatabaseConnectionService : IDatabaseConnectionService
    {
        private readonly TruckDbContext _truckDbContext;
        private readonly Child_dbcontext _dbcontext;
       
        public DatabaseConnectionService(TruckDbContext truckDbContext,Child_dbcontext dbcontext)
        {
            _truckDbContext = truckDbContext ?? throw new ArgumentNullException(nameof(truckDbContext));
            _dbcontext = dbcontext;
        }

        
        public async Task<string> GetConnectionStringAsync(string domainName)
        {
            // A null domain becomes the empty string, so the query still runs and only matches a
            // company whose domain_name is empty.
            var companyDomainName = domainName ?? "";
            Console.WriteLine($"Searching for company with domain name: {companyDomainName}");

            // Only the connection_string column is projected; if several companies share a domain,
            // FirstOrDefaultAsync takes whichever row comes first.
            var companyDetails = await _truckDbContext.company
                .Where(c => c.domain_name == companyDomainName)
                .Select(c => new
                {
                    c.connection_string,
                })
                .FirstOrDefaultAsync();

            // No matching row raises KeyNotFoundException, while a row whose string is null or
            // empty raises InvalidOperationException below, so callers can tell the two cases
            // apart.
            if (companyDetails == null)
            {
                Console.WriteLine($"Company not found with domain name: {companyDomainName}");
                throw new KeyNotFoundException("Company not found.");
            }

            if (string.IsNullOrEmpty(companyDetails.connection_string))
            {
                throw new InvalidOperationException("Connection string not configured for the company.");
            }

            return companyDetails.connection_string;
        }


        public async Task<Child_dbcontext> CreateCompanyDbContextAsync(string domainName)
        {
            var connectionString = await GetConnectionStringAsync(domainName);

            var optionsBuilder = new DbContextOptionsBuilder<Child_dbcontext>();

            optionsBuilder.UseMySql(
                connectionString,
                ServerVersion.AutoDetect(connectionString)
            );

            return new Child_dbcontext(optionsBuilder.Options);
        }

        // An open connection to the company's database.
        public async Task<MySqlConnection> EstablishConnectionAsync(string domainName)
        {
            var connection = new MySqlConnection(await GetConnectionStringAsync(domainName));
            // The caller receives the connection already open and is responsible for closing or
            // disposing it.
            await connection.OpenAsync();
            return connection;
        }

        // The time now in India Standard Time (UTC+05:30).
        public DateTime GetCurrentIST() => DateTime.UtcNow.AddHours(5).AddMinutes(30);
    }
}
