namespace DataLayer.Models.Enum
{
    // Status of a repair component: 0 open, 1 in progress, 2 complete, 3 rejected.
    public enum RepairComponentStatus
    {
        OPEN = 0,
        INPROGRESS = 1,
        COMPLETED = 2,
        REJECTED = 3
    }
}
