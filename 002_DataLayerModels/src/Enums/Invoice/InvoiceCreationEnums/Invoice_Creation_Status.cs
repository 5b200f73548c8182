namespace DataLayer.Enums.Invoice.InvoiceCreationEnums
{
    // Closed states of an invoice in the list.
    public enum Invoice_Creation_Status
    {
        Closed_and_Sent,
        Closed_and_Not_sent,
        Re_Opened
    }
}
