/*
 * Plain data holder pairing a property name, an optional type id and data-type text.
 */
namespace Halide
{
    using System;

    public class DsQueryItem
    {
        public string    PropertyName   { get; set; }
        public Guid?     PropertyTypeId { get; set; }
        public string    DataType       { get; set; }
    }
}
