namespace DataLayer.Models.Enums
{
    // Icons shown beside log steps.
    public enum Icons
    {
        Gear,
        Checklist,
        Image,
        Mail,
        Good,
        start,
        Completed
    }
}
