using System;

namespace Halide
{
    /// <summary>
    /// Text helpers used across the store, callable as Strings.HasValue(s) or s.HasValue().
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// True when the text is neither null nor empty.
        /// </summary>
        public static bool HasValue(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public static bool IsGuid(this string value)
        {
            return Guid.TryParse(value, out _);
        }

        /// <summary>
        /// Doubles each single quote, so the text stays one value inside a quoted T-SQL literal.
        /// </summary>
        public static string SqlSanitize(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
