namespace BusinessRepository.Services.Tutorial.User
{
    // Password hashing for the users the older versions create.
    public static class driver_Details
    {
        public static Task<string> HashPassword(string password) => Task.FromResult(BCrypt.Net.BCrypt.HashPassword(password));
    }
}
