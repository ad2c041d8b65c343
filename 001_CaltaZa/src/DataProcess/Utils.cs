using System.Security.Cryptography;
using System.Text;

namespace CaltaZa.DataProcess
{
    public static class Utils
    {
        /// <summary>
        /// A new unique id on every read: 32 lowercase hex digits, used as the request nonce.
        /// </summary>
        public static string GID => Guid.NewGuid().ToString("N");

        /// <summary>
        /// Whole seconds since 1970-01-01 UTC; a local time is converted to UTC first.
        /// </summary>
        public static long Unix_TimeStamp(DateTime time)
        {
            return new DateTimeOffset(time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Utc) : time).ToUnixTimeSeconds();
        }

        /// <summary>
        /// The date and time that many seconds after 1970-01-01; no time zone is applied.
        /// </summary>
        public static DateTime From_UnixTime(this long seconds)
        {
            return DateTime.UnixEpoch.AddSeconds(seconds);
        }

        /// <summary>
        /// MD5 of the UTF-8 bytes as 32 lowercase hex digits.
        /// </summary>
        public static string ComputeMD5(string input)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }

        /// <summary>
        /// A random whole number from min to max, both included.
        /// </summary>
        public static int RandNumber(int max, int min)
        {
            return Random.Shared.Next(min, max + 1);
        }

        /// <summary>
        /// Rounds to the given decimal places, halves away from zero.
        /// </summary>
        public static decimal RoundDecimal(decimal value, int decimals)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Cuts the value to the given decimal places without rounding.
        /// </summary>
        public static decimal RoundDecimalDrop(decimal value, int decimals)
        {
            return Math.Round(value, decimals, MidpointRounding.ToZero);
        }
    }
}
