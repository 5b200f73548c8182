namespace DataLayer.Models.Enums
{
    // Which price of a plan the discount applies to; the plan services spell the members two ways.
    public enum discount_for
    {
        monthly_basis = 1,
        year_basis = 2,
        Monthly = monthly_basis,
        Yearly = year_basis
    }
}
