namespace DataLayer.Models.Enums
{
    // Status of an invoice.
    public enum Inovice_Status
    {
        Created,
        Approved,
        Pending,
        Overdue,
        Rejected
    }
}
