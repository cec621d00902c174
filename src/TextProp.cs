/*
 * Holds text in the base property's untyped Data and OriginalData, accepting a string or a
 * StringBuilder at construction. Reads turn any non-string stored value into its ToString form and
 * cache it, and setting Value marks the property as text through the base's type flags.
 */
namespace Halide
{
    using System.Text;
    using Newtonsoft.Json;

    public class TextProp : DsProperty
    {
        public TextProp()
        {
        }

        public TextProp(string propertyName, string value)
        {
            Name = propertyName;

            if (value.HasValue())
            {
                Value = value;
            }
        }

        public TextProp(string propertyName, StringBuilder value)
        {
            Name = propertyName;

            // Only null is checked here, so an empty builder still stores an empty string and sets
            // the text flag, whereas the string constructor depends on HasValue.
            if (value != null)
            {
                Value = value.ToString();
            }
        }

        /// <summary>
        ///     To get the Text type value.
        /// </summary>
        [JsonIgnore]
        public string Value
        {
            get
            {
                if (Data != null && Data.GetType() != typeof(string))
                {
                    // A stored int 42 becomes "42" and a bool true becomes "True", and the string
                    // replaces Data.
                    Data = Data.ToString();
                }

                return (string) Data;
            }
            set
            {
                ClearTypeBooleans();
                IsText = true;
                Data   = value;
            }
        }

        /// <summary>
        ///     To get the Original Text type value. Used internally for Auditing.
        /// </summary>
        [JsonIgnore]
        public string OriginalValue
        {
            get
            {
                if (OriginalData != null && OriginalData.GetType() != typeof(string))
                {
                    OriginalData = OriginalData.ToString();
                }

                return (string) OriginalData;
            }
            set => OriginalData = value;
        }
    }
}
