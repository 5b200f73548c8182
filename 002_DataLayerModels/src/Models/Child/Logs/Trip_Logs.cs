namespace DataLayer.Models.Child.Logs
{
    public class Trip_Logs
    {
    }
}
