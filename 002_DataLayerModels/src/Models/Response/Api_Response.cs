/*
 * A generic response envelope in which T sets the type of the Response payload.
 */
namespace DataLayer.Models.Response
{
    public class Api_Response<T>
    {
        public bool IsSuccess { get; set; }
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public T Response { get; set; }
    }
}
