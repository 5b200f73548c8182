/*
 * Shared record status, numbered from 1, so the default 0 matches no member.
 */
namespace DataLayer.Models.Enums
{
    public enum Status
    {
        Active = 1,
        Inactive = 2,
        Approved = 3
    }
}
