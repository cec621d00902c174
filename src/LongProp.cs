/*
 * Holds a nullable long in the base property's untyped Data and OriginalData, widening int and
 * short constructor arguments exactly to long. Reads convert other stored types to long and cache
 * the result, while OriginalValue applies the same conversion to the audit copy without touching
 * the type flags that Value sets.
 */
namespace Halide
{
    using System;
    using Newtonsoft.Json;

    public class LongProp : DsProperty
    {
        public LongProp()
        {
        }

        public LongProp(string propertyName, long? value)
        {
            Name = propertyName;

            if (value != null)
            {
                Value = value;
            }
        }

        public LongProp(string propertyName, int? value)
        {
            Name = propertyName;

            if (value != null)
            {
                Value = Convert.ToInt64(value);
            }
        }

        public LongProp(string propertyName, short? value)
        {
            Name = propertyName;

            if (value != null)
            {
                Value = Convert.ToInt64(value);
            }
        }

        public static long MinValue = long.MinValue;

        public static long MaxValue = long.MaxValue;

        /// <summary>
        ///     To get the Long type value.
        /// </summary>
        [JsonIgnore]
        public long? Value
        {
            get
            {
                if (Data != null && Data.GetType() != typeof(long))
                {
                    // A stored int 7 becomes 7L; fractional values round to the nearest even
                    // number, so 2.5M gives 2, and a double beyond long's range throws
                    // OverflowException.
                    Data = Convert.ToInt64(Data);
                }

                return (long?) Data;
            }
            set
            {
                ClearTypeBooleans();
                IsLong = true;
                Data   = value;
            }
        }

        /// <summary>
        ///     To get the Original Long type value. Used internally for Auditing.
        /// </summary>
        [JsonIgnore]
        public long? OriginalValue
        {
            get
            {
                if (OriginalData != null && OriginalData.GetType() != typeof(long))
                {
                    OriginalData = Convert.ToInt64(OriginalData);
                }

                return (long?) OriginalData;
            }
            // Assigning the audit copy stores it raw, and conversion happens only when it is next
            // read.
            set => OriginalData = value;
        }
    }
}
