/*
 * Carries a single active flag, which is false unless set.
 */
namespace DataLayer.Models.Authentication.User
{
    public class User_Details
    {
        public bool IsActive { get; set; }
    }
}
