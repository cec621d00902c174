/*
 * Holds a nullable int in the base property's untyped Data and OriginalData, exposing int's own
 * limits as MinValue and MaxValue. Reads convert other stored types to int and write the result
 * back, and setting Value marks the property as an integer through the base's type flags.
 */
namespace Halide
{
    using System;
    using Newtonsoft.Json;

    public class IntProp : DsProperty
    {
        public IntProp()
        {
        }

        public IntProp(string propertyName, int? value)
        {
            Name = propertyName;

            if (value != null)
            {
                Value = value;
            }
        }

        public IntProp(string propertyName, short? value)
        {
            Name = propertyName;

            if (value != null)
            {
                Value = Convert.ToInt32(value);
            }
        }

        public static int MinValue = int.MinValue;

        public static int MaxValue = int.MaxValue;

        /// <summary>
        ///     To get the Integer type value.
        /// </summary>
        [JsonIgnore]
        public int? Value
        {
            get
            {
                if (Data != null && Data.GetType() != typeof(int))
                {
                    // Convert.ToInt32 rounds fractional values to the nearest even number, so 2.5
                    // gives 2 and 3.5 gives 4, and it throws OverflowException for a long or a
                    // numeric string beyond int's range.
                    Data = Convert.ToInt32(Data);
                }

                return (int?) Data;
            }
            set
            {
                ClearTypeBooleans();
                IsInt = true;
                Data  = value;
            }
        }

        /// <summary>
        ///     To get the Original Integer type value. Used internally for Auditing.
        /// </summary>
        [JsonIgnore]
        public int? OriginalValue
        {
            get
            {
                if (OriginalData != null && OriginalData.GetType() != typeof(int))
                {
                    OriginalData = Convert.ToInt32(OriginalData);
                }

                return (int?) OriginalData;
            }
            set => OriginalData = value;
        }
    }
}
