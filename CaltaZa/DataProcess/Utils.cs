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
        /// AES with the SHA-256 of the key's UTF-8 bytes as its key: a fresh random IV in front of
        /// the cipher text of the UTF-8 bytes, the whole as Base64 text.
        /// </summary>
        public static string AesEncrypt(string plainText, string key)
        {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            aes.GenerateIV();
            return Convert.ToBase64String([.. aes.IV, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV)]);
        }

        /// <summary>
        /// Reads back what AesEncrypt wrote. Text that is not Base64 throws FormatException, too
        /// short a text ArgumentException, and a wrong key mostly CryptographicException (else it
        /// gives unreadable text).
        /// </summary>
        public static string AesDecrypt(string cipherText, string key)
        {
            var data = Convert.FromBase64String(cipherText);
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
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
