/*
 * Login request carrying an account, a code and a product code, each a required member that must
 * be set when the object is created.
 */
namespace CaltaZa.DTO
{
    public class UserRequestVerifyCodeLogin
    {
        public required string Account { get; set; }   // 手机号或邮箱

        public required string SmsCode { get; set; }     // 验证码

        public required string ProductCode { get; set; }  // 产品代码
    }
}
