namespace DataLayer.Models.Enums
{
    // Role of a master driver record (Driver.user_role).
    public enum Role
    {
        OwnerDriver = 1
    }
}
