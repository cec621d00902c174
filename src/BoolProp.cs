/*
 * Wraps a nullable Boolean over the base property's untyped Data and OriginalData, converting
 * stored values to bool on read and writing the result back. Setting Value also marks the property
 * as Boolean through the base's type flags, while OriginalValue is stored raw without them.
 */
namespace Halide
{
    using Newtonsoft.Json;

    public class BoolProp : DsProperty
    {
        public BoolProp()
        {
        }

        public BoolProp(string propertyName, bool? value)
        {
            Name = propertyName;

            if (value != null)
            {
                Value = value;
            }
        }

        /// <summary>
        ///     To get the Boolean type value.
        /// </summary>
        [JsonIgnore]
        public bool? Value
        {
            get
            {
                // Non-bool data becomes true only for "true" in any letter case, "1" or "-1";
                // "yes" or the number 0 give false, and the bool replaces Data so later reads skip
                // this step.
                if (Data != null && Data.GetType() != typeof(bool))
                {
                    Data = Data.ToString()?.ToLower() == "true" || Data.ToString() == "1" || Data.ToString() == "-1";
                }

                return (bool?) Data;
            }
            set
            {
                ClearTypeBooleans();
                IsBool = true;
                Data   = value;
            }
        }


        /// <summary>
        ///     To get the Original Boolean type value. Used internally for Auditing.
        /// </summary>
        [JsonIgnore]
        public bool? OriginalValue
        {
            get
            {
                if (OriginalData != null && OriginalData.GetType() != typeof(bool))
                {
                    OriginalData = OriginalData.ToString()?.ToLower() == "true" || OriginalData.ToString() == "1" ||
                                   OriginalData.ToString() == "-1";
                }

                return (bool?) OriginalData;
            }
            set => OriginalData = value;
        }
    }
}
