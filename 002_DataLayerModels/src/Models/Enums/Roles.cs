namespace DataLayer.Models.Enums
{
    // The roles of company users (user_creations.roles).
    public enum Roles
    {
        Cordinator = 1,
        Driver = 2,
        Fleet = 3
    }
}
