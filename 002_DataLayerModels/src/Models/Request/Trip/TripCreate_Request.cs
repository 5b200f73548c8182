namespace DataLayer.Models.Request.Trip
{
    public class TripCreate_Request
    {
    }
}
