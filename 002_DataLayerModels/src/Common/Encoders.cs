using System.Text;

namespace DataLayer.Common
{
    public static class Encoders
    {
        // The text a Base64 token stands for, or "Invalid Base64 String".
        public static string DecodeBase64(string value)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(value));
            }
            catch (Exception)
            {
                return "Invalid Base64 String";
            }
        }
    }
}
