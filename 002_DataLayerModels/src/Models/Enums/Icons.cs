namespace DataLayer.Models.Enums
{
    public enum Icons
    {
        start,
        Checklist,
        Completed
    }
}
