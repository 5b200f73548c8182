namespace DataLayer.Models.Request.Trip
{
    public class Trip_UpdateRequest
    {
    }
}
