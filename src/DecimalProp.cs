/*
 * Holds a nullable decimal in the base property's untyped Data and OriginalData, with constructors
 * that widen int and short arguments exactly to decimal. Reads convert any other stored numeric or
 * text value to decimal and cache it back, and setting Value marks the property as decimal through
 * the base's type flags.
 */
namespace Halide
{
    using System;
    using Newtonsoft.Json;

    public  class DecimalProp : DsProperty
    {
        public DecimalProp()
        {
        }

        public DecimalProp(string propertyName, decimal? value)
        {
            Name = propertyName;

            if (value != null)
            {
                Value = value;
            }
        }

        public DecimalProp(string propertyName, int? value)
        {
            Name = propertyName;

            if (value != null)
            {
                Value = Convert.ToDecimal(value);
            }
        }

        public DecimalProp(string propertyName, short? value)
        {
            Name = propertyName;

            if (value != null)
            {
                Value = Convert.ToDecimal(value);
            }
        }

        /// <summary>
        /// These bounds, plus and minus ten trillion, are far narrower than decimal's own range,
        /// and the class itself never compares Value against them.
        /// </summary>
        public static decimal MinValue = -10000000000000M;

        public static decimal MaxValue = 10000000000000M;

        /// <summary>
        ///     To get the Decimal type value.
        /// </summary>
        [JsonIgnore]
        public decimal? Value
        {
            get
            {
                if (Data != null && Data.GetType() != typeof(decimal))
                {
                    // Convert.ToDecimal reads strings with the current culture and throws
                    // OverflowException for a double beyond decimal's range; a stored double 12.5
                    // becomes 12.5M.
                    Data = Convert.ToDecimal(Data);
                }

                return (decimal?) Data;
            }
            set
            {
                ClearTypeBooleans();
                IsDecimal = true;
                Data      = value;
            }
        }

        /// <summary>
        ///     To get the Original Decimal type value. Used internally for Auditing.
        /// </summary>
        [JsonIgnore]
        public decimal? OriginalValue
        {
            get
            {
                if (OriginalData != null && OriginalData.GetType() != typeof(decimal))
                {
                    OriginalData = Convert.ToDecimal(OriginalData);
                }

                return (decimal?) OriginalData;
            }
            set => OriginalData = value;
        }
    }
}
