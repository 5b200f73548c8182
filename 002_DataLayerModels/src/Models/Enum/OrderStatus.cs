namespace DataLayer.Models.Enum
{
    // Status of a trip's order.
    public enum OrderStatus
    {
        Initiated = 1,
        InProgress = 2,
        Completed = 3,
        Breakdown = 4,
        Finished = 5,
        Inprogress = 6,
        Inspected = 7
    }
}
