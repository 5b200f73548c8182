namespace DataLayer.Models.Response.Trip
{
    public class Get_Tripall
    {
    }
}
