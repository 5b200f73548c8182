namespace DataLayer.Models.Enums
{
    public enum Roles
    {
        Fleet = 3
    }
}
