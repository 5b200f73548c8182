namespace DataLayer.Models.Enum
{
    public enum RepairStatus
    {
        REPAIR_INITIATED,
        PARTS_TO_BE_ORDERED,
        SPARE_RECEIVED,
        REPAIR_ONGOING,
        REPAIR_COMPLETED
    }
}
