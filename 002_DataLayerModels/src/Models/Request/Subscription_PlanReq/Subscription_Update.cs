/*
 * Carries only a plan's new monthly and yearly amounts, its Id and the updating user.
 */
namespace DataLayer.Models.Request.Subscription_PlanReq
{
    public class Subscription_Update
    {
        public int Id { get; set; }
        public decimal amount_month { get; set; }
        public decimal amount_year { get; set; }
        public int? updated_by { get; set; }
    }
}
