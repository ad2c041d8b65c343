/*
 * Carries an old key and a new key entered twice. This class does not compare them or check them
 * in any way.
 */
namespace CaltaZa.DTO
{
    public class PasswordChangeRequest
    {
        public string OldServerKey { get; set; } = "";
        public string NewServerKey { get; set; } = "";
        public string ConfirmServerKey { get; set; } = "";
    }
}
