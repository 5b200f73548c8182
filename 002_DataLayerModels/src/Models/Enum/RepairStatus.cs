namespace DataLayer.Models.Enum
{
    // Stages of a repair (stored as int).
    public enum RepairStatus
    {
        pending = 0,
        partsOrdered = 1,
        repairReceived = 2,
        serviceInprogress = 3,
        serviceCompleted = 4,
        OrderingParts = 1,
        PartsArrived = 2,
        WorkInProgress = 3,
        Completed = 4,
        FinalTesting = 5
    }
}
