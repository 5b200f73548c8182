namespace DataLayer.Models.Enum
{
    // Status of a trip's order.
    public enum OrderStatus
    {
        Inspected
    }
}
