/*
 * Holds a nullable double in the base property's untyped Data and OriginalData, accepting a
 * double, an int or a short at construction. Reads convert other stored types to double and write
 * the result back so later reads need no conversion, and setting Value marks the property as
 * double through the base's type flags.
 */
namespace Halide
{
    using System;
    using System.Globalization;
    using Newtonsoft.Json;

    public class DoubleProp : DsProperty
    {
        public DoubleProp()
        {
        }

        public DoubleProp(string propertyName, double? value)
        {
            Name = propertyName;

            if (value != null)
            {
                Value = value;
            }
        }

        public DoubleProp(string propertyName, int? value)
        {
            Name = propertyName;

            if (value != null)
            {
                // Every int fits a double exactly, so this widening loses no precision, and the
                // same holds for short below.
                Value = Convert.ToDouble(value);
            }
        }

        public DoubleProp(string propertyName, short? value)
        {
            Name = propertyName;

            if (value != null)
            {
                Value = Convert.ToDouble(value);
            }
        }

        /// <summary>
        /// Parsed from invariant text, these bounds are slightly inside double's true limits, roughly
        /// plus or minus 1.7977E+308.
        /// </summary>
        public readonly static double MinValue = Convert.ToDouble("-1.79E+308", CultureInfo.InvariantCulture);

        public readonly static double MaxValue = Convert.ToDouble("1.79E+308", CultureInfo.InvariantCulture);

        /// <summary>
        ///     To get the Double type value.
        /// </summary>
        [JsonIgnore]
        public double? Value
        {
            get
            {
                if (Data != null && Data.GetType() != typeof(double))
                {
                    // Unlike the invariant-culture bounds above, this conversion reads a stored
                    // string with the current culture, so "1.5" may read as 15 where the comma is
                    // the decimal separator; a stored long 5 becomes 5.0.
                    Data = Convert.ToDouble(Data);
                }

                return (double?) Data;
            }
            set
            {
                ClearTypeBooleans();
                IsDouble = true;
                Data     = value;
            }
        }

        /// <summary>
        ///     To get the Original Double type value. Used internally for Auditing.
        /// </summary>
        [JsonIgnore]
        public double? OriginalValue
        {
            get
            {
                if (OriginalData != null && OriginalData.GetType() != typeof(double))
                {
                    OriginalData = Convert.ToDouble(OriginalData);
                }

                return (double?) OriginalData;
            }
            set => OriginalData = value;
        }
    }
}
