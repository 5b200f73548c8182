namespace DataLayer.Models.Enums
{
    // State of an own-driver's identity check (Kyc.status).
    public enum Kyc_Status
    {
        Pending = 1,
        Approved = 2
    }
}
