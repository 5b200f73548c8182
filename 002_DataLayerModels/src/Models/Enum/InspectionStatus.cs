namespace DataLayer.Models.Enum
{
    // Status of an inspection.
    public enum InspectionStatus
    {
        Todo = 1,
        InProgress = 2,
        Completed = 3
    }
}
