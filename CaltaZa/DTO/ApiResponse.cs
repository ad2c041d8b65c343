/*
 * Generic envelope pairing success flag, HTTP code, message and error list with typed Data.
 */
using System.Collections.Generic;

namespace CaltaZa.DTO
{
    public class ApiResponse<T>
    {
        public bool Success { get; set; }
        public int HttpCode { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
        public List<string> Errors { get; set; }
    }
}
