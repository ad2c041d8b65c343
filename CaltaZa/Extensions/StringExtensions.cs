namespace CaltaZa.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The string as an int, or 0 when it is not a whole number.
        /// </summary>
        public static int GetInt(this string value)
        {
            return int.TryParse(value, out var result) ? result : 0;
        }
    }
}
