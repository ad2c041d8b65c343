/*
 * Request naming an account and a code type; both are required members that must be set when the
 * object is created.
 */
namespace CaltaZa.DTO
{
    public class UserRequestSmsCode
    {
        public required string Account { get; set; }   // 手机号或邮箱

        public required string SmsType { get; set; }
    }
}
