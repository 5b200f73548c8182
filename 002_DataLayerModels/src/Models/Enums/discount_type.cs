namespace DataLayer.Models.Enums
{
    // How a plan's discount is given; the plan services spell the members two ways.
    public enum discount_type
    {
        flat_amount = 1,
        percentage = 2,
        Flat_Amount = flat_amount,
        Percentage = percentage
    }
}
