/*
 * Holds a nullable DateTimeOffset in the base property's untyped Data and OriginalData, accepting
 * a DateTimeOffset, a DateTime or text at construction. Reads normalise a stored DateTime or
 * string to DateTimeOffset and write it back, and setting Value marks the property as a date
 * through the base's type flags.
 */
namespace Halide
{
    using System;
    using Newtonsoft.Json;

    public class DateProp : DsProperty
    {
        public DateProp()
        {
        }

        public DateProp(string propertyName, DateTimeOffset? value)
        {
            Name = propertyName;

            if (value != null)
            {
                Value = value;
            }
        }

        public DateProp(string propertyName, DateTime? value)
        {
            Name = propertyName;

            if (value != null)
            {
                // A DateTime whose Kind is Utc gets a zero offset, while a Local or Unspecified
                // value takes the machine's local offset.
                Value = new DateTimeOffset((DateTime) value);
            }
        }

        public DateProp(string propertyName, string value)
        {
            Name = propertyName;

            if (value != null)
            {
                // Parsing uses the current culture and throws FormatException on unreadable text
                // rather than leaving the value unset.
                Value = DateTimeOffset.Parse(value);
            }
        }

        public static DateTimeOffset MinValue = DateTimeOffset.MinValue.ToUniversalTime();

        public static DateTimeOffset MaxValue = DateTimeOffset.MaxValue.ToUniversalTime();

        /// <summary>
        ///     To get the DateProp type value.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset? Value
        {
            get
            {
                // A value of any other type passes through unchanged to the cast below, and a null
                // stays null.
                Data = Data switch
                {
                    DateTime dt => new DateTimeOffset(dt),
                    string s => DateTimeOffset.Parse(s),
                    _ => Data
                };

                return (DateTimeOffset?) Data;
            }
            set
            {
                ClearTypeBooleans();
                IsDateTime = true;
                Data   = value;
            }
        }

        /// <summary>
        ///     To get the Original DateProp type value. Used internally for Auditing.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset? OriginalValue
        {
            get
            {
                OriginalData = OriginalData switch
                {
                    DateTime dt => new DateTimeOffset(dt),
                    string s => DateTimeOffset.Parse(s),
                    _ => OriginalData
                };

                return (DateTimeOffset?) OriginalData;
            }
            set => OriginalData = value;
        }
    }
}
