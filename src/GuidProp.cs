/*
 * Holds a nullable Guid in the base property's untyped Data and OriginalData, built from a Guid or
 * from text. Reads turn stored text into a Guid and cache it, and setting Value marks the property
 * as a Guid through the base's type flags.
 */
namespace Halide
{
    using System;
    using Newtonsoft.Json;

    public class GuidProp : DsProperty
    {
        public GuidProp()
        {
        }

        public GuidProp(string propertyName, Guid? value)
        {
            Name = propertyName;

            if (value != null)
            {
                Value = value;
            }
        }

        public GuidProp(string propertyName, string value)
        {
            Name = propertyName;

            // Text that fails the IsGuid check leaves the property unset instead of throwing,
            // unlike the read path below, where Guid.Parse throws FormatException on bad text.
            if (value != null && value.IsGuid())
            {
                Value = Guid.Parse(value);
            }
        }

        /// <summary>
        ///     To get the GUID type value.
        /// </summary>
        [JsonIgnore]
        public Guid? Value
        {
            get
            {
                if (Data is string s)
                {
                    Data = Guid.Parse(s);
                }

                return (Guid?) Data;
            }
            set
            {
                ClearTypeBooleans();
                IsGuid = true;
                Data   = value;
            }
        }

        /// <summary>
        ///     To get the Original GUID type value. Used internally for Auditing.
        /// </summary>
        [JsonIgnore]
        public Guid? OriginalValue
        {
            get
            {
                if (OriginalData is string s)
                {
                    OriginalData = Guid.Parse(s);
                }

                return (Guid?) OriginalData;
            }
            set => OriginalData = value;
        }
    }
}
