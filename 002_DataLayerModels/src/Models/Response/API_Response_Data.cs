/*
 * A non-generic response envelope with success flag, status code and message, whose payload is
 * held as a string.
 */
namespace DataLayer.Models.Response
{
    public class API_Response_Data
    {
        public bool IsSuccess { get; set; }
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public string Response { get; set; }
    }
}
