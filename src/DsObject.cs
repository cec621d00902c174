/*
 * Keeps a typed record with parent, owner and lineage links and a list of named properties,
 * alongside a second copy of every field as it was last loaded, so that changes can be detected.
 * Deserialize and DeserializeProperties fill both the current and the Original* copies, and
 * IsDirty compares the two. Serialize writes a flat JSON-like text that the hand-written scanner
 * in _DeserializeProperties reads back, with each property spread over a value key and nine
 * companion keys. CloneDsObjectTo and CloneProperties copy an object deeply, and ObjectsAreEqual
 * compares current values only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Halide
{
    /// <summary>
    /// Current values and Original* values are kept side by side; every loader sets both to the
    /// same value, so later edits show up as differences in IsDirty.
    /// </summary>
    public class DsObject
    {
        /// <summary>
        /// Takes UtcNow once and assigns the same instant to all four dates. OriginalId stays null
        /// while Id gets a new Guid, but IsNew is true, so IsDirty reports true whatever the other
        /// fields hold.
        /// </summary>
        public DsObject()
        {
            Id = Guid.NewGuid();
            IsNew = true;

            CreateDate = LastDate = OriginalCreateDate = OriginalLastDate = DateTimeOffset.UtcNow;

            Lineage = new List<Guid>();
            OriginalLineage = new List<Guid>();

            Properties = new List<DsProperty>();
            OriginalProperties = new List<DsProperty>();
        }


        //Public Properties
        public Guid? Id { get; set; }
        /// <summary>
        /// Not compared by IsDirty and has no Original copy; when it is true, IsDirty returns true
        /// without looking at anything else.
        /// </summary>
        public bool IsNew { get; set; }
        public string ObjectType { get; set; }

        public DateTimeOffset CreateDate { get; set; }
        public DateTimeOffset LastDate { get; set; }

        public Guid? ParentId { get; set; }
        public Guid? OwnerId { get; set; }

        /// <summary>
        /// Get-only, so it is emptied and refilled in place by Deserialize and CloneDsObjectTo;
        /// callers that hold a reference to the list see those changes.
        /// </summary>
        public List<Guid> Lineage { get; }

        public bool IsDeleted { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsReadOnly { get; set; }

        public int Sort { get; set; }
        public int Depth { get; set; }

        /// <summary>
        /// Names are looked up with First, so when a name appears twice only the first entry is
        /// found by the indexer, Property and HasValue.
        /// </summary>
        public List<DsProperty> Properties { get; }
        /// <summary>
        /// Separate DsProperty instances made with CloneProperties, so edits to Properties never
        /// reach this list; IsDirty uses only its Count.
        /// </summary>
        public List<DsProperty> OriginalProperties { get; }

        public bool HasId { get { return Id != null; } }


        //Original Object Properties
        public Guid? OriginalId { get; set; }
        /// <summary>
        /// The Original* fields are written only by Deserialize, DeserializeProperties and
        /// CloneDsObjectTo; the constructor leaves them at their defaults apart from the dates.
        /// </summary>
        public string OriginalObjectType { get; set; }
        public DateTimeOffset OriginalCreateDate { get; set; }
        public DateTimeOffset OriginalLastDate { get; set; }

        public Guid? OriginalParentId { get; set; }
        public Guid? OriginalOwnerId { get; set; }

        public List<Guid> OriginalLineage { get; }

        public bool OriginalIsDeleted { get; set; }
        public bool OriginalIsPrivate { get; set; }
        public bool OriginalIsReadOnly { get; set; }

        public int OriginalSort { get; set; }
        public int OriginalDepth { get; set; }

        /// <summary>
        /// Works in stages and stops at the first difference: the new flag, then eleven root fields
        /// against their Original copies, then lineage order and content, then property count, then
        /// each property's own IsDirty. For example, an object loaded with Sort 3 and then set to
        /// Sort 5 is dirty at the first stage.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                bool isModified = false;

                // A new object has nothing to compare against, so it is dirty at once.
                if (!IsNew)
                {
                    if (OriginalId != Id || OriginalParentId != ParentId || OriginalOwnerId != OwnerId || OriginalCreateDate != CreateDate ||
                        OriginalLastDate != LastDate || OriginalObjectType != ObjectType || OriginalIsDeleted != IsDeleted ||
                        OriginalIsPrivate != IsPrivate || OriginalIsReadOnly != IsReadOnly || OriginalSort != Sort || OriginalDepth != Depth)
                    {
                        ///Root Properties are Different
                        isModified = true;
                    }
                }
                else
                {
                    ///Root Object is New
                    isModified = true;
                }

                // Lineage is compared in order with SequenceEqual, so the same Guids in a
                // different order count as a change.
                if (!isModified)
                {
                    ///Check Lineage
                    if (!Lineage.SequenceEqual(OriginalLineage))
                    {
                        isModified = true;
                    }
                    else
                    {
                        ///Check Properties
                        if (Properties.Count != OriginalProperties.Count)
                        {
                            ///Properties are Different
                            isModified = true;
                        }
                        else
                        {
                            // Only the counts of the two lists are compared; whether a single
                            // property changed is left to each DsProperty comparing itself with
                            // its own Original* values.
                            if (Properties.Any(prop => prop.IsDirty))
                            {
                                ///Properties are Different
                                isModified = true;
                            }
                        }
                    }
                }

                return isModified;
            }
        }


        //Operators
        public DsProperty this[string propertyName]
        {
            // This getter has a side effect: reading a missing name adds a new, untyped property,
            // which raises Properties.Count and so makes IsDirty true and adds an entry to
            // Serialize output. Use Property to look up without adding.
            get
            {
                if (Strings.HasValue(propertyName))
                {
                    if (!HasProperty(propertyName))
                    {
                        //Object doesn't have a value for this property, so create a property and add it to the list.
                        Properties.Add(new DsProperty(propertyName));
                    }
                    // After the add above, First always finds a match, so this does not throw for
                    // an accepted name.
                    return Properties.First(p => p.Name == propertyName);
                }
                return null;
            }
        }
        /// <summary>
        /// Out of range indexes, negative or at least Count, give null instead of an exception.
        /// </summary>
        public DsProperty this[int index]
        {
            get
            {
                if (index < 0 || Properties.Count <= index)
                {
                    return null;
                }
                return Properties[index];
            }
        }


        //Public Methods
        public DsProperty Property(string propertyName)
        {
            // Unlike the string indexer, a missing name gives null and the list is left unchanged.
            if (Strings.HasValue(propertyName))
            {
                if (!HasProperty(propertyName))
                {
                    return null;
                }
                return Properties.First(p => p.Name == propertyName);
            }
            return null;
        }

        /// <summary>
        /// The name check comes first, so a name that Strings.HasValue rejects gives false without
        /// scanning the list.
        /// </summary>
        public bool HasProperty(string propertyName)
        {
            bool result = false;
            if (Strings.HasValue(propertyName) && Properties.Any(p => p.Name == propertyName))
            {
                result = true;
            }
            return result;
        }

        public bool HasValue(string propertyName)
        {
            bool result = false;
            // The && stops the First call when the property is missing, so First cannot throw
            // here.
            if (HasProperty(propertyName) && Properties.First(p => p.Name == propertyName).HasValue)
            {
                result = true;
            }
            return result;
        }

        public void RemoveProperty(string propertyName)
        {
            if (HasProperty(propertyName))
            {
                // RemoveAll drops every entry with that name, including duplicates that the
                // lookups above would never reach.
                Properties.RemoveAll(p => p.Name == propertyName);
            }
        }

        /// <summary>
        /// Compares current values only, including IsNew, and ignores all Original* fields. A null
        /// argument gives false. Each check is ORed into one flag, so once any field differs the
        /// result is false.
        /// </summary>
        public bool ObjectsAreEqual(DsObject dso2)
        {
            bool ObjectsAreUnequal = dso2 == null;
            if (dso2 != null)
            {
                ObjectsAreUnequal = ObjectsAreUnequal || (Id != dso2.Id);
                ObjectsAreUnequal = ObjectsAreUnequal || (ParentId != dso2.ParentId);
                ObjectsAreUnequal = ObjectsAreUnequal || (OwnerId != dso2.OwnerId);
                ObjectsAreUnequal = ObjectsAreUnequal || (ObjectType != dso2.ObjectType);

                ObjectsAreUnequal = ObjectsAreUnequal || (CreateDate != dso2.CreateDate);
                ObjectsAreUnequal = ObjectsAreUnequal || (LastDate != dso2.LastDate);

                ObjectsAreUnequal = ObjectsAreUnequal || (Depth != dso2.Depth);
                ObjectsAreUnequal = ObjectsAreUnequal || (Sort != dso2.Sort);
                ObjectsAreUnequal = ObjectsAreUnequal || (IsDeleted != dso2.IsDeleted);
                ObjectsAreUnequal = ObjectsAreUnequal || (IsNew != dso2.IsNew);
                ObjectsAreUnequal = ObjectsAreUnequal || (IsPrivate != dso2.IsPrivate);
                ObjectsAreUnequal = ObjectsAreUnequal || (IsReadOnly != dso2.IsReadOnly);


                // Lineage entries are compared position by position, so order matters; two empty
                // lineages count as equal.
                if (Lineage.Count == dso2.Lineage.Count)
                {
                    if (Lineage.Count > 0)
                    {
                        for (int i = 0; i < Lineage.Count; i++)
                        {
                            ObjectsAreUnequal = ObjectsAreUnequal || (Lineage[i] != dso2.Lineage[i]);
                        }
                    }
                }
                else
                {
                    //Each object has a different number of lineage entries, so these objects are unequal
                    ObjectsAreUnequal = true;
                }


                // Properties are matched by name rather than position, so the same properties in a
                // different order still count as equal when the counts match.
                if (Properties.Count == dso2.Properties.Count)
                {
                    foreach (DsProperty prop in Properties)
                    {
                        // Property returns null for a name missing from dso2, which makes the
                        // objects unequal.
                        DsProperty prop2 = dso2.Property(prop.Name);
                        if (prop2 != null)
                        {
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.Sort != prop2.Sort);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.IsReadOnly != prop2.IsReadOnly);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.IsPrivate != prop2.IsPrivate);

                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.IsBool != prop2.IsBool);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.IsDateTime != prop2.IsDateTime);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.IsDecimal != prop2.IsDecimal);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.IsDouble != prop2.IsDouble);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.IsGuid != prop2.IsGuid);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.IsInt != prop2.IsInt);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.IsLong != prop2.IsLong);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.IsText != prop2.IsText);

                            // All eight values are compared whatever the type flags say, so a
                            // value left in a slot whose flag is off still counts.
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.BoolValue != prop2.BoolValue);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.DateTimeValue != prop2.DateTimeValue);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.DecimalValue != prop2.DecimalValue);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.DoubleValue != prop2.DoubleValue);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.GuidValue != prop2.GuidValue);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.IntValue != prop2.IntValue);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.LongValue != prop2.LongValue);
                            ObjectsAreUnequal = ObjectsAreUnequal || (prop.TextValue != prop2.TextValue);
                        }
                        else
                        {
                            ObjectsAreUnequal = true;
                        }
                    }
                }
                else
                {
                    //Each object has a different number of properties, so these objects are unequal
                    ObjectsAreUnequal = true;
                }
            }

            return !ObjectsAreUnequal;
        }

        /// <summary>
        /// Makes dso2 a deep copy: Properties and OriginalProperties get new DsProperty instances,
        /// and the Guid lists are copied by value.
        /// </summary>
        public void CloneDsObjectTo(DsObject dso2)
        {
            // Copying onto itself would clear Properties before CloneProperties reads them,
            // leaving both lists empty, so the self case does nothing.
            if (this != dso2)
            {
                //Clone Public Properties
                dso2.Id = Id;

                dso2.ParentId = ParentId;
                dso2.OwnerId = OwnerId;
                dso2.ObjectType = ObjectType;

                dso2.CreateDate = CreateDate;
                dso2.LastDate = LastDate;

                dso2.Depth = Depth;
                dso2.Sort = Sort;
                dso2.IsDeleted = IsDeleted;
                dso2.IsNew = IsNew;
                dso2.IsPrivate = IsPrivate;
                dso2.IsReadOnly = IsReadOnly;

                if (Properties != null)
                {
                    dso2.Properties.Clear();
                    // CloneProperties reads this object's list, which is a different list from
                    // dso2's, so clearing dso2 first does not affect what is copied.
                    dso2.Properties.AddRange(CloneProperties());
                }

                if (Lineage != null)
                {
                    dso2.Lineage.Clear();
                    dso2.Lineage.AddRange(Lineage);
                }

                //Clone Original Properties
                dso2.OriginalId = OriginalId;

                dso2.OriginalParentId = OriginalParentId;
                dso2.OriginalOwnerId = OriginalOwnerId;
                dso2.OriginalObjectType = OriginalObjectType;

                dso2.OriginalCreateDate = OriginalCreateDate;
                dso2.OriginalLastDate = OriginalLastDate;

                dso2.OriginalDepth = OriginalDepth;
                dso2.OriginalSort = OriginalSort;
                dso2.OriginalIsDeleted = OriginalIsDeleted;
                dso2.OriginalIsPrivate = OriginalIsPrivate;
                dso2.OriginalIsReadOnly = OriginalIsReadOnly;

                if (OriginalProperties != null)
                {
                    dso2.OriginalProperties.Clear();
                    // Passing true makes CloneProperties read OriginalProperties instead of
                    // Properties.
                    dso2.OriginalProperties.AddRange(CloneProperties(true));
                }

                if (OriginalLineage != null)
                {
                    dso2.OriginalLineage.Clear();
                    dso2.OriginalLineage.AddRange(OriginalLineage);
                }
            }
        }

        /// <summary>
        /// Builds new DsProperty instances so the result shares no property objects with this one.
        /// Each typed value is copied only when its flag is set, while every Original* field is
        /// copied unconditionally.
        /// </summary>
        public List<DsProperty> CloneProperties(bool cloneOriginalProperties = false)
        {
            List<DsProperty> list = new List<DsProperty>();
            foreach (DsProperty prop in (cloneOriginalProperties ? OriginalProperties.AsEnumerable() : Properties.AsEnumerable()))
            {
                var clone = new DsProperty()
                {
                    Name = prop.Name,
                    Sort = prop.Sort,
                    IsReadOnly = prop.IsReadOnly,
                    IsPrivate = prop.IsPrivate,
                };
                // The flag tests are independent if statements, so a property that reports several
                // types has each of those values copied.
                if (prop.IsBool)
                {
                    clone.BoolValue = prop.BoolValue;
                }
                if (prop.IsDateTime)
                {
                    clone.DateTimeValue = prop.DateTimeValue;
                }
                if (prop.IsDecimal)
                {
                    clone.DecimalValue = prop.DecimalValue;
                }
                if (prop.IsDouble)
                {
                    clone.DoubleValue = prop.DoubleValue;
                }
                if (prop.IsGuid)
                {
                    clone.GuidValue = prop.GuidValue;
                }
                if (prop.IsInt)
                {
                    clone.IntValue = prop.IntValue;
                }
                if (prop.IsLong)
                {
                    clone.LongValue = prop.LongValue;
                }
                if (prop.IsText)
                {
                    clone.TextValue = prop.TextValue;
                }
                // The original type flags are copied as they are instead of being rebuilt from the
                // values above, so the clone's IsDirty compares against the same originals as the
                // source.
                clone.OriginalName = prop.OriginalName;
                clone.OriginalSort = prop.OriginalSort;
                clone.OriginalIsReadOnly = prop.OriginalIsReadOnly;
                clone.OriginalIsPrivate = prop.OriginalIsPrivate;

                clone.OriginalIsBool = prop.OriginalIsBool;
                clone.OriginalIsDateTime = prop.OriginalIsDateTime;
                clone.OriginalIsDecimal = prop.OriginalIsDecimal;
                clone.OriginalIsDouble = prop.OriginalIsDouble;
                clone.OriginalIsGuid = prop.OriginalIsGuid;
                clone.OriginalIsInt = prop.OriginalIsInt;
                clone.OriginalIsLong = prop.OriginalIsLong;
                clone.OriginalIsText = prop.OriginalIsText;
                clone.OriginalBoolValue = prop.OriginalBoolValue;
                clone.OriginalDateTimeValue = prop.OriginalDateTimeValue;
                clone.OriginalDecimalValue = prop.OriginalDecimalValue;
                clone.OriginalDoubleValue = prop.OriginalDoubleValue;
                clone.OriginalGuidValue = prop.OriginalGuidValue;
                clone.OriginalIntValue = prop.OriginalIntValue;
                clone.OriginalLongValue = prop.OriginalLongValue;
                clone.OriginalTextValue = prop.OriginalTextValue;

                list.Add(clone);
            }
            return list;
        }


        //To Serialized JSON
        private static string EncodeForJson(string jsonValue)
        {
            // When Strings.HasValue rejects the input it is returned unchanged.
            string result = jsonValue;
            if (Strings.HasValue(jsonValue))
            {
                // The backslash is doubled first; if it ran after the others it would double the
                // backslashes they insert, turning a tab into \\t. Only these seven characters are
                // escaped, and any other control character passes through unchanged.
                result = result
                    .Replace(@"\", @"\\")
                    .Replace("\b", @"\b")
                    .Replace("\r", @"\r")
                    .Replace("\n", @"\n")
                    .Replace("\f", @"\f")
                    .Replace("\t", @"\t")
                    .Replace("\"", @"\""");
            }
            return result;
        }
        /// <summary>
        /// Reverses EncodeForJson on text values read by DeserializeProperties, one escape at a
        /// time from left to right.
        /// </summary>
        private static string DecodeForJson(string jsonValue)
        {
            string result = jsonValue;
            if (Strings.HasValue(jsonValue))
            {
                // Regex.Replace takes matches left to right without overlap, so the encoded text
                // a\\n (backslash, backslash, n) becomes a backslash followed by n, not a newline.
                // For \\ and \" the default arm returns the captured character itself.
                result = Regex.Replace(result, @"\\([\\brnft""])", m => m.Groups[1].Value switch
                {
                    "b" => "\b", "r" => "\r", "n" => "\n", "f" => "\f", "t" => "\t", _ => m.Groups[1].Value
                });
            }
            return result;
        }

        /// <summary>
        /// Produces a single line with no whitespace. Properties must stay the last key, because
        /// the complete-object reader treats everything after the Properties brace as the nested
        /// object and stops scanning there.
        /// </summary>
        public string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");

            // Guids are written as quoted text, and a null value is written as a bare null, which
            // the reader stores as a null string.
            sb.Append(@"""Id"":" + (Id != null ? @"""" + Id.Value.ToString() + @"""" : "null") + ",");

            sb.Append(@"""ParentId"":" + (ParentId != null ? @"""" + ParentId.Value.ToString() + @"""" : "null") + ",");

            sb.Append(@"""OwnerId"":" + (OwnerId != null ? @"""" + OwnerId.Value.ToString() + @"""" : "null") + ",");

            // The whole lineage is one quoted string of comma-joined Guids, for example "a,b",
            // which Deserialize splits on commas again.
            sb.Append(@"""Lineage"":" + (Lineage != null ? @"""" + string.Join(",",Lineage) + @"""" : "null") + ",");

            sb.Append(@"""ObjectType"":" + (ObjectType != null ? @"""" + EncodeForJson(ObjectType) + @"""" : "null") + ",");
            // The round-trip "o" format keeps the offset and the full precision, so
            // DateTimeOffset.Parse gives back the same instant.
            sb.Append(string.Format(@"""CreateDate"":""{0:o}"",", CreateDate));
            sb.Append(string.Format(@"""LastDate"":""{0:o}"",", LastDate));

            // Flags are written as 1 and 0, and the reader treats only "1" as true.
            sb.Append(@"""IsNew"":" + (IsNew ? "1" : "0") + ",");
            sb.Append(@"""IsDeleted"":" + (IsDeleted ? "1" : "0") + ",");
            sb.Append(@"""IsPrivate"":" + (IsPrivate ? "1" : "0") + ",");
            sb.Append(@"""IsReadOnly"":" + (IsReadOnly ? "1" : "0") + ",");

            sb.Append(string.Format(CultureInfo.InvariantCulture, @"""Sort"":{0},", Sort));
            sb.Append(string.Format(CultureInfo.InvariantCulture, @"""Depth"":{0},", Depth));

            // SerializeProperties supplies its own braces, so the nested object closes before the
            // outer brace is added.
            sb.Append(@"""Properties"":" + SerializeProperties());
            sb.Append('}');

            return sb.ToString();
        }

        /// <summary>
        /// Reads the text written by Serialize. The four lists are cleared first, but any scalar
        /// key that is missing from the text keeps its previous value, and IsNew is the only field
        /// that is not also copied to an Original field. Parse calls throw on malformed Guids,
        /// dates or numbers.
        /// </summary>
        public void Deserialize(string json)
        {
            // Complete-object mode makes the scanner keep the Properties value as the remaining
            // raw text instead of trying to read it as a scalar.
            var props = _DeserializeProperties(json, true);
            Properties.Clear();
            OriginalProperties.Clear();
            Lineage.Clear();
            OriginalLineage.Clear();
            // Keys that are not recognised are ignored, so extra fields in the text do not cause
            // an error.
            foreach (KeyValuePair<string, string> prop in props)
            {
                if (prop.Key == "Id")
                {
                    // Setting OriginalId together with Id makes the root fields match their
                    // copies, so IsDirty stays false after a load unless IsNew was 1.
                    OriginalId = Id = prop.Value != null ? Guid.Parse(prop.Value) : (Guid?)null;
                }
                else if (prop.Key == "ParentId")
                {
                    OriginalParentId = ParentId = prop.Value != null ? Guid.Parse(prop.Value) : (Guid?)null;
                }
                else if (prop.Key == "OwnerId")
                {
                    OriginalOwnerId = OwnerId = prop.Value != null ? Guid.Parse(prop.Value) : (Guid?)null;
                }
                else if (prop.Key == "Lineage" && Strings.HasValue(prop.Value))
                {
                    // Each piece goes to Guid.Parse, so one bad entry throws; when the lineage
                    // value is empty or null this branch is skipped and Lineage stays cleared.
                    foreach (string guidstr in prop.Value.Split(','))
                        Lineage.Add(Guid.Parse(guidstr));
                    OriginalLineage.AddRange(Lineage);
                }
                else if (prop.Key == "ObjectType")
                {
                    OriginalObjectType = ObjectType = DecodeForJson(prop.Value);
                }
                else if (prop.Key == "CreateDate")
                {
                    OriginalCreateDate = CreateDate = DateTimeOffset.Parse(prop.Value);
                }
                else if (prop.Key == "LastDate")
                {
                    OriginalLastDate = LastDate = DateTimeOffset.Parse(prop.Value);
                }
                else if (prop.Key == "IsNew")
                {
                    // IsNew has no Original field; loading "IsNew":1 leaves the object dirty
                    // whatever else it holds.
                    IsNew = (prop.Value == "1");
                }
                else if (prop.Key == "IsDeleted")
                {
                    OriginalIsDeleted = IsDeleted = (prop.Value == "1");
                }
                else if (prop.Key == "IsPrivate")
                {
                    OriginalIsPrivate = IsPrivate = (prop.Value == "1");
                }
                else if (prop.Key == "IsReadOnly")
                {
                    OriginalIsReadOnly = IsReadOnly = (prop.Value == "1");
                }
                else if (prop.Key == "Sort")
                {
                    OriginalSort = Sort = int.Parse(prop.Value);
                }
                else if (prop.Key == "Depth")
                {
                    OriginalDepth = Depth = int.Parse(prop.Value);
                }
                else if (prop.Key == "Properties")
                {
                    // The value here still ends with the nested and outer closing braces; the
                    // scanner stops at the first closing brace it meets between keys, so the outer
                    // one is never read.
                    DeserializeProperties(prop.Value);
                }
            }
        }


        /// <summary>
        /// For each property it writes the value under the property's own name, then nine companion
        /// keys of the form Name_IsBool ... Name_IsReadOnly. For example, Price with the decimal
        /// 12.5 and Sort 2 gives "Price":12.5,"Price_IsBool":0,...,"Price_Sort":2,....
        /// </summary>
        public string SerializeProperties()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            bool firstRun = true;
            foreach (DsProperty prop in Properties)
            {
                // Names are written without escaping, which matches the reader: it takes a key up
                // to the next quote with no escape handling.
                sb.Append((!firstRun ? "," : "") + "\"" + prop.Name + "\":");
                if (prop.IsBool)
                {
                    // A null BoolValue is written as 0, so it reads back as false rather than
                    // null.
                    sb.Append(prop.BoolValue.HasValue && prop.BoolValue.Value ? "1" : "0");
                }
                if (prop.IsDateTime)
                {
                    // Dates and Guids are quoted because the scanner reads a value only when it
                    // starts with a quote, a digit, a minus sign or a dot, or when it is null.
                    sb.Append(!prop.DateTimeValue.HasValue ? "null" :
                        @"""" + prop.DateTimeValue.Value.ToString("o") + @"""");
                }
                if (prop.IsDecimal)
                {
                    // Written in the invariant culture, so the decimal point is always a dot.
                    sb.Append(prop.DecimalValue.HasValue ? prop.DecimalValue.Value.ToString(CultureInfo.InvariantCulture) : "null");
                }
                if (prop.IsDouble)
                {
                    sb.Append(prop.DoubleValue.HasValue ? prop.DoubleValue.Value.ToString(CultureInfo.InvariantCulture) : "null");
                }
                if (prop.IsGuid)
                {
                    sb.Append(
                        !prop.GuidValue.HasValue ? "null" :
                            @"""" + EncodeForJson(prop.GuidValue.Value.ToString()) + @"""");
                }
                if (prop.IsInt)
                {
                    sb.Append(prop.IntValue.HasValue ? prop.IntValue.Value.ToString(CultureInfo.InvariantCulture) : "null");
                }
                if (prop.IsLong)
                {
                    sb.Append(prop.LongValue.HasValue ? prop.LongValue.Value.ToString(CultureInfo.InvariantCulture) : "null");
                }
                if (prop.IsText)
                {
                    sb.Append(
                        prop.TextValue == null ? "null" :
                            @"""" + EncodeForJson(prop.TextValue) + @"""");
                }
                if (!prop.IsBool && !prop.IsDateTime && !prop.IsDecimal && !prop.IsDouble && !prop.IsGuid && !prop.IsInt && !prop.IsLong && !prop.IsText)
                {
                    // A property with no type set holds no value.
                    sb.Append("null");
                }

                // DeserializeProperties reads every one of these keys with the dictionary indexer,
                // so leaving one out makes loading throw KeyNotFoundException.
                sb.Append(@",""" + prop.Name + @"_IsBool"":" + (prop.IsBool ? "1" : "0"));
                sb.Append(@",""" + prop.Name + @"_IsDateTime"":" + (prop.IsDateTime ? "1" : "0"));
                sb.Append(@",""" + prop.Name + @"_IsDecimal"":" + (prop.IsDecimal ? "1" : "0"));
                sb.Append(@",""" + prop.Name + @"_IsDouble"":" + (prop.IsDouble ? "1" : "0"));
                sb.Append(@",""" + prop.Name + @"_IsGuid"":" + (prop.IsGuid ? "1" : "0"));
                sb.Append(@",""" + prop.Name + @"_IsInt"":" + (prop.IsInt ? "1" : "0"));
                sb.Append(@",""" + prop.Name + @"_IsLong"":" + (prop.IsLong ? "1" : "0"));
                sb.Append(@",""" + prop.Name + @"_IsText"":" + (prop.IsText ? "1" : "0"));

                // The _Sort key does two jobs: it holds the sort order, and its presence tells
                // DeserializeProperties that Name is a base name rather than a key that just
                // contains an underscore.
                sb.Append(string.Format(CultureInfo.InvariantCulture, @",""{0}_Sort"":{1}", prop.Name, prop.Sort));
                sb.Append(@",""" + prop.Name + @"_IsPrivate"":" + (prop.IsPrivate ? "1" : "0"));
                sb.Append(@",""" + prop.Name + @"_IsReadOnly"":" + (prop.IsReadOnly ? "1" : "0"));

                firstRun = false;
            }
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// A single pass over the text with two states: looking for a key in quotes, or looking for
        /// its value. Only null, numbers and quoted strings are read as values, and other
        /// characters between tokens are skipped. String values are kept still escaped, and a
        /// repeated key makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, string> _DeserializeProperties(string json, bool usingCompleteObjectMode = false)
        {

            Dictionary<string, string> fieldsAndValues = new Dictionary<string, string>();
            // When Strings.HasValue rejects the text, an empty dictionary is returned.
            if (Strings.HasValue(json))
            {
                bool foundFieldName = false;
                string lastFieldName = "";
                for (int i = 0; i < json.Length; i++)
                {
                    if (foundFieldName == false)
                    {
                        // A closing brace is checked only while looking for a key, so braces
                        // inside string values or after a number do not end the scan early.
                        if (json[i] == '}')
                        {
                            //Reached end of fields
                            i = json.Length;
                        }
                        else
                        {
                            if (json[i] == '"')
                            {
                                // Keys are read up to the next quote with no escape handling; a
                                // key with no closing quote is never recorded and the scan carries
                                // on from the next character.
                                for (int i2 = i + 1; i2 < json.Length; i2++)
                                {
                                    if (json[i2] == '"')
                                    {
                                        //Found opening and closing quotes
                                        lastFieldName = json.Substring(i + 1, i2 - i - 1);
                                        foundFieldName = true;
                                        // i is set one past the closing quote, and the loop's i++
                                        // then moves one further, past the colon that follows.
                                        i = i2 + 1;
                                        i2 = json.Length;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //Look for property value.
                        if (usingCompleteObjectMode && lastFieldName == "Properties")
                        {
                            //Properties object, which means it's a nested JSON Object.
                            if (json[i] == '{')
                            {
                                // The value is everything after the opening brace to the end of
                                // the text, closing braces included; the scan then ends, so any
                                // keys after Properties would not be read.
                                string propvalue = json.Substring(i + 1, json.Length - i - 1);
                                fieldsAndValues.Add(lastFieldName, propvalue);
                                foundFieldName = false;
                                lastFieldName = "";
                                i = json.Length;
                            }
                        }
                        else
                        {
                            // The four characters are compared in lower case, so NULL and Null
                            // also count as null.
                            if (i + 3 < json.Length && json.Substring(i, 4).ToLower() == "null")
                            {
                                //It's a NULL value
                                fieldsAndValues.Add(lastFieldName, null);
                                foundFieldName = false;
                                lastFieldName = "";
                                i += 3;
                            }
                            else if (new char[] { '-', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' }.Contains(json[i]))
                            {
                                //Found a number value, look for end of number
                                for (int i2 = i; i2 < json.Length; i2++)
                                {
                                    // A number runs to the next comma or closing brace; a number
                                    // with neither after it is never recorded.
                                    if (json[i2] == ',' || json[i2] == '}')
                                    {
                                        //Found end of number value
                                        string stringvalue = json.Substring(i, i2 - i);
                                        fieldsAndValues.Add(lastFieldName, stringvalue);
                                        foundFieldName = false;
                                        lastFieldName = "";
                                        // i is left one before the delimiter so that the loop's
                                        // i++ lands on it, which lets a closing brace end the scan
                                        // on the next pass.
                                        i = i2 - 1;
                                        i2 = json.Length;
                                    }
                                }
                            }
                            else if (json[i] == '"')
                            {
                                //It's a string value.  => "
                                //Look for closing quote
                                for (int i2 = i + 1; i2 < json.Length; i2++)
                                {
                                    // A backslash escapes the character after it, so an escaped
                                    // quote does not end the string.
                                    if (json[i2] == '\\')
                                    {
                                        // Skipping the next character keeps \" from being taken as
                                        // the end of the string; for example "a\"b" is read whole
                                        // as a\"b and decoded later.
                                        i2++;
                                    }
                                    else if (json[i2] == '"')
                                    {
                                        //Found closing quote
                                        string stringvalue = json.Substring(i + 1, i2 - i - 1);
                                        fieldsAndValues.Add(lastFieldName, stringvalue);
                                        foundFieldName = false;
                                        lastFieldName = "";
                                        // After i++ the scan resumes just past the closing quote.
                                        i = i2;
                                        i2 = json.Length;
                                    }
                                }
                            }
                        }
                    }

                }
            }
            return fieldsAndValues;
        }
        /// <summary>
        /// Turns the flat key list back into DsProperty objects, setting every current field and
        /// its Original copy to the same value so that each property starts clean. Every base name
        /// must have its value key and all nine companion keys, or the dictionary indexer throws.
        /// </summary>
        public void DeserializeProperties(string json, bool usingCompleteObject = false)
        {
            Dictionary<string, string> fieldsAndValues = _DeserializeProperties(json, usingCompleteObject);
            List<string> propNames = new List<string>();

            // The base name is the key up to its last underscore, where that gives a name with its
            // own _Sort key. For example, "Price_IsBool" and "Price_Sort" both give "Price", and
            // "first_name" stays "first_name". Duplicate base names are kept once.
            foreach (var prop in fieldsAndValues.Select(prop => prop.Key.LastIndexOf('_') > -1 && fieldsAndValues.ContainsKey(prop.Key.Substring(0, prop.Key.LastIndexOf('_')) + "_Sort") ? prop.Key.Substring(0, prop.Key.LastIndexOf('_')) : prop.Key).Where(propName => !propNames.Contains(propName)))
            {
                // The Where filter runs lazily during this loop, so it sees the names already
                // added; this is what removes the duplicates that each property's nine companion
                // keys would otherwise create.
                propNames.Add(prop);
            }




            //Remove old properties

            Properties.Clear();
            // Both lists are replaced, not merged: properties missing from the text are dropped.
            OriginalProperties.Clear();

            foreach (var prop in propNames)
            {
                // The type comes from the _Is flags rather than from the form of the value, so a
                // text value such as "5" stays text.
                DsProperty dsp = new DsProperty();

                dsp.Name = dsp.OriginalName = prop;
                // Only "1" counts as true; "0", null or any other text gives false.
                dsp.IsPrivate = dsp.OriginalIsPrivate = fieldsAndValues[prop + "_IsPrivate"] == "1";
                dsp.IsReadOnly = dsp.OriginalIsReadOnly = fieldsAndValues[prop + "_IsReadOnly"] == "1";
                dsp.Sort = dsp.OriginalSort = int.Parse(fieldsAndValues[prop + "_Sort"]);


                //Bool
                if (fieldsAndValues[prop + "_IsBool"] == "1")
                {

                    // Bools are read only as "1" or not, so a stored null becomes false.
                    dsp.BoolValue = dsp.OriginalBoolValue = fieldsAndValues[prop] == "1";
                }
                //DateTime
                if (fieldsAndValues[prop + "_IsDateTime"] == "1")
                {
                    // A null value gives a null of the flagged type, so a property can keep its
                    // type while it holds no value.
                    dsp.DateTimeValue = dsp.OriginalDateTimeValue = fieldsAndValues[prop] != null ? DateTimeOffset.Parse(fieldsAndValues[prop]) : (DateTimeOffset?)null;
                }
                //Decimal
                if (fieldsAndValues[prop + "_IsDecimal"] == "1")
                {
                    dsp.DecimalValue = dsp.OriginalDecimalValue = fieldsAndValues[prop] != null ? decimal.Parse(fieldsAndValues[prop], CultureInfo.InvariantCulture) : (decimal?)null;
                }
                //Double
                if (fieldsAndValues[prop + "_IsDouble"] == "1")
                {
                    dsp.DoubleValue = dsp.OriginalDoubleValue = fieldsAndValues[prop] != null ? double.Parse(fieldsAndValues[prop], CultureInfo.InvariantCulture) : (double?)null;
                }
                //Guid
                if (fieldsAndValues[prop + "_IsGuid"] == "1")
                {
                    dsp.GuidValue = dsp.OriginalGuidValue = fieldsAndValues[prop] != null ? Guid.Parse(fieldsAndValues[prop]) : (Guid?)null;
                }
                //Int
                if (fieldsAndValues[prop + "_IsInt"] == "1")
                {
                    dsp.IntValue = dsp.OriginalIntValue = fieldsAndValues[prop] != null ? int.Parse(fieldsAndValues[prop]) : (int?)null;
                }
                //Long
                if (fieldsAndValues[prop + "_IsLong"] == "1")
                {
                    dsp.LongValue = dsp.OriginalLongValue = fieldsAndValues[prop] != null ? long.Parse(fieldsAndValues[prop]) : (long?)null;
                }
                //String
                if (fieldsAndValues[prop + "_IsText"] == "1")
                {
                    // Text values are decoded here because the scanner keeps them as they appear
                    // between the quotes, escapes included.
                    dsp.TextValue = dsp.OriginalTextValue = DecodeForJson(fieldsAndValues[prop]);
                }

                // The original type flags are taken from whatever dsp reports after the
                // assignments above, so they match the current flags.
                dsp.OriginalIsBool = dsp.IsBool;
                dsp.OriginalIsDateTime = dsp.IsDateTime;
                dsp.OriginalIsDecimal = dsp.IsDecimal;
                dsp.OriginalIsDouble = dsp.IsDouble;
                dsp.OriginalIsGuid = dsp.IsGuid;
                dsp.OriginalIsInt = dsp.IsInt;
                dsp.OriginalIsLong = dsp.IsLong;
                dsp.OriginalIsText = dsp.IsText;

                Properties.Add(dsp);
            }


            // OriginalProperties gets separate copies of the loaded properties, so later edits to
            // Properties do not change it.
            OriginalProperties.AddRange(CloneProperties());
        }
    }
}
