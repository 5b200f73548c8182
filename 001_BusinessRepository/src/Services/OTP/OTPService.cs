/*
 * Issues and checks one-time codes per user ID, held only in this instance's memory:
 * GenerateOTPAsync stores a random code with a five-minute UTC expiry, and ValidateOTPAsync
 * accepts that code once, before it expires.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using BusinessRepository.IServices.Otp;
using BusinessRepository.Services.OTP;
using DataLayer.DTO.Master.Course;
using DataLayer.IRepository.Clients;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;

namespace BusinessRepository.Services.OTP
{
    public class OTPService : IOTPService
    {
        /// <summary>
        /// Maps user ID to a pair of code and UTC expiry, one entry per user, so a new code
        /// replaces the previous one.
        /// </summary>
        private readonly IDictionary<int, Tuple<string, DateTime>> _otpStore;

        public OTPService()
        {
            _otpStore = new Dictionary<int, Tuple<string, DateTime>>();
        }

        public async Task<string> GenerateOTPAsync(int userId)
        {
            // The upper bound is exclusive, so codes run from 100000 to 999998 and always have six
            // digits.
            var otp = RandomNumberGenerator.GetInt32(100000, 999999).ToString(); // Generate 6-digit OTP
            _otpStore[userId] = new Tuple<string, DateTime>(otp, DateTime.UtcNow.AddMinutes(5)); // Store OTP with 5-minute expiration

            return otp;
        }

        public async Task<bool> ValidateOTPAsync(int userId, string otp)
        {
            if (_otpStore.TryGetValue(userId, out var otpInfo))
            {
                if (otpInfo.Item1 == otp && otpInfo.Item2 > DateTime.UtcNow)
                {
                    // Only a matching, unexpired code removes the entry, so it cannot be used
                    // twice; a wrong or expired code leaves the entry in place.
                    _otpStore.Remove(userId);
                    return true;
                }
            }
            return false;
        }
    }

}
