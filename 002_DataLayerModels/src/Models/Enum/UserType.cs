/*
 * Lists user types; Admin is the only member, valued zero.
 */
namespace DataLayer.Models.Enum
{
    public enum UserType
    {
        Admin
    }
}
