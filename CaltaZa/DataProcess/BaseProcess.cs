/*
 * Holds process-wide static settings: a version code that only this class can change, and a client
 * type that any code can set.
 */
namespace CaltaZa.DataProcess
{
    public class BaseProcess
    {
        public static string VersionCode { get; private set; } = "20260028";
        public static string ClientType { get; set; } = "win";
    }
}
