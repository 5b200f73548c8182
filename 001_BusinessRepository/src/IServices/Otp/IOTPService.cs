/*
 * Declares generating a one-time password for a user and validating a submitted one against that
 * same user.
 */
using System.Threading.Tasks;

namespace BusinessRepository.IServices.Otp
{
    public interface IOTPService
    {
        Task<string> GenerateOTPAsync(int userId);
        Task<bool> ValidateOTPAsync(int userId, string otp);
    }
}
