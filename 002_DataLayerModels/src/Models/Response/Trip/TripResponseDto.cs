namespace DataLayer.Models.Response.Trip
{
    public class TripResponseDto
    {
    }
}
