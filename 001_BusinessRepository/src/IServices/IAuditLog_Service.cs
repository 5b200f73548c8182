/*
 * Declares one generic async call that writes an audit entry for any entity.
 */
namespace BusinessRepository.IServices
{
    public interface IAuditLog_Service
    {
        Task CreateAuditLog<T>(string action, int? performedBy, T entity, Func<T, int> entityIdSelector, string domainName, string tripSerialNumber);
    }
}
