/*
 * Builds an ORDER BY text in steps, and models one typed property value whose changes are tracked.
 * Each sort key takes two calls on one shared DsOrderBy. First, a typed Prop method writes the
 * bracketed column name into Orderby and stores it in LastFieldName. Then the matching Direction's
 * Ascending or Descending asks DataStore for a cross-apply entry for that name, appends the
 * keyword and returns the DsOrderBy so the next key can follow. The two calls must stay paired,
 * because the direction step reads LastFieldName. DsProperty keeps one slot per value type, flags
 * which slot is live, and compares everything with a stored Original copy.
 */
using System;

namespace Halide {
  /// <summary>
  /// First step for a boolean sort key. It stores the DsOrderBy it is built with and edits that
  /// object's Orderby, LastFieldName and CrossApplyWithFields.
  /// </summary>
  public class DsOrderByBoolProp {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByBoolProp( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        /// <summary>
        /// Adds one boolean column to the sort. With Orderby empty, BoolProp("Active") leaves
        /// "[Active] ". With Orderby already "[Name] ASC", it leaves "[Name] ASC, [Active] ". The
        /// trailing space lets the direction keyword be appended directly.
        /// </summary>
        public DsOrderByBoolPropDirection BoolProp( string propertyName ) {
            // Stored first because the Direction object reads LastFieldName, not this argument,
            // when it builds the cross-apply entry.
            OrderBy.LastFieldName = propertyName;
            // A separator is added only when earlier keys exist, so the first key has no leading
            // comma.
            if ( Strings.HasValue( OrderBy.Orderby ) ) {
                OrderBy.Orderby += ", ";
            }

            OrderBy.Orderby += "[" + propertyName + "] ";

            // The returned object must receive Ascending or Descending to finish the key; until
            // then Orderby ends in a bare column name and a space.
            return new DsOrderByBoolPropDirection( OrderBy );
        }

    #endregion Public Methods
    }

  /// <summary>
  /// Second step for a boolean key. It ends the entry begun by BoolProp and hands back the
  /// DsOrderBy so another key can follow.
  /// </summary>
  public class DsOrderByBoolPropDirection {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByBoolPropDirection( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        /// <summary>
        /// Adds the cross-apply entry, then the keyword, turning "[Active] " into "[Active] ASC".
        /// Each call appends again, so call one direction, once, per key.
        /// </summary>
        public DsOrderBy Ascending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "ASC";

            return OrderBy;
        }

        /// <summary>
        /// Same two steps with "DESC", giving "[Active] DESC" for the example above.
        /// </summary>
        public DsOrderBy Descending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "DESC";

            return OrderBy;
        }

    #endregion Public Methods

    #region Private Methods

        /// <summary>
        /// Builds the boolean cross-apply entry from LastFieldName, so no other Prop call on this
        /// DsOrderBy may come between BoolProp and the direction.
        /// </summary>
        private void AddCrossApplyWithField() {
            OrderBy.CrossApplyWithFields.Add( DataStore.GetCrossApplyWithBoolProp( OrderBy.LastFieldName ) );
        }
    #endregion Private Methods
    }

  /// <summary>
  /// DateTime counterpart of the boolean entry step. Its text output is the same; only the paired
  /// Direction type differs.
  /// </summary>
  public class DsOrderByDateTimeProp {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByDateTimeProp( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        /// <summary>
        /// Same appending as BoolProp. After "[Active] ASC", DateTimeProp("Created") yields
        /// "[Active] ASC, [Created] ".
        /// </summary>
        public DsOrderByDateTimePropDirection DateTimeProp( string propertyName ) {
            OrderBy.LastFieldName = propertyName;
            if ( Strings.HasValue( OrderBy.Orderby ) ) {
                OrderBy.Orderby += ", ";
            }

            OrderBy.Orderby += "[" + propertyName + "] ";

            return new DsOrderByDateTimePropDirection( OrderBy );
        }

    #endregion Public Methods
    }

  /// <summary>
  /// Finishes a DateTime key. It differs from the other Direction types only in which DataStore
  /// helper builds the cross-apply entry.
  /// </summary>
  public class DsOrderByDateTimePropDirection {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByDateTimePropDirection( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        public DsOrderBy Ascending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "ASC";

            return OrderBy;
        }

        /// <summary>
        /// Adds the DateTime cross-apply entry and then "DESC", so "[Created] " becomes "[Created]
        /// DESC".
        /// </summary>
        public DsOrderBy Descending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "DESC";

            return OrderBy;
        }

    #endregion Public Methods

    #region Private Methods

        /// <summary>
        /// Reads LastFieldName, so it uses the name set by the most recent Prop call on this
        /// DsOrderBy.
        /// </summary>
        private void AddCrossApplyWithField() {
            OrderBy.CrossApplyWithFields.Add( DataStore.GetCrossApplyWithDateTimeProp( OrderBy.LastFieldName ) );
        }
    #endregion Private Methods
    }

  /// <summary>
  /// Entry step for a decimal sort key, writing the same comma-separated bracketed name as the
  /// other Prop types.
  /// </summary>
  public class DsOrderByDecimalProp {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByDecimalProp( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        /// <summary>
        /// A first key gives "[Price] "; a later key adds ", [Price] " after the existing text.
        /// </summary>
        public DsOrderByDecimalPropDirection DecimalProp( string propertyName ) {
            OrderBy.LastFieldName = propertyName;
            if ( Strings.HasValue( OrderBy.Orderby ) ) {
                OrderBy.Orderby += ", ";
            }

            OrderBy.Orderby += "[" + propertyName + "] ";

            return new DsOrderByDecimalPropDirection( OrderBy );
        }

    #endregion Public Methods
    }

  /// <summary>
  /// Finishes a decimal key with a decimal cross-apply entry and the chosen keyword.
  /// </summary>
  public class DsOrderByDecimalPropDirection {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByDecimalPropDirection( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        public DsOrderBy Ascending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "ASC";

            return OrderBy;
        }

        public DsOrderBy Descending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "DESC";

            return OrderBy;
        }

    #endregion Public Methods

    #region Private Methods

        /// <summary>
        /// Uses the decimal helper on LastFieldName, so it must run before another Prop call
        /// overwrites that name.
        /// </summary>
        private void AddCrossApplyWithField() {
            OrderBy.CrossApplyWithFields.Add( DataStore.GetCrossApplyWithDecimalProp( OrderBy.LastFieldName ) );
        }
    #endregion Private Methods
    }

  /// <summary>
  /// Entry step for a double sort key; it shares the column text format of every Prop type here.
  /// </summary>
  public class DsOrderByDoubleProp {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByDoubleProp( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        /// <summary>
        /// LastFieldName is set before the text is appended, so the following direction call finds
        /// this name.
        /// </summary>
        public DsOrderByDoublePropDirection DoubleProp( string propertyName ) {
            OrderBy.LastFieldName = propertyName;
            if ( Strings.HasValue( OrderBy.Orderby ) ) {
                OrderBy.Orderby += ", ";
            }

            OrderBy.Orderby += "[" + propertyName + "] ";

            return new DsOrderByDoublePropDirection( OrderBy );
        }

    #endregion Public Methods
    }

  /// <summary>
  /// Finishes a double key and returns the shared DsOrderBy for chaining.
  /// </summary>
  public class DsOrderByDoublePropDirection {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByDoublePropDirection( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        public DsOrderBy Ascending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "ASC";

            return OrderBy;
        }

        public DsOrderBy Descending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "DESC";

            return OrderBy;
        }

    #endregion Public Methods

    #region Private Methods

        /// <summary>
        /// Adds the double-typed cross-apply entry for the last recorded name.
        /// </summary>
        private void AddCrossApplyWithField() {
            OrderBy.CrossApplyWithFields.Add( DataStore.GetCrossApplyWithDoubleProp( OrderBy.LastFieldName ) );
        }
    #endregion Private Methods
    }

  /// <summary>
  /// Entry step for a Guid sort key.
  /// </summary>
  public class DsOrderByGuidProp {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByGuidProp( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        /// <summary>
        /// Appends "[name] " after a comma when Orderby already holds text, as the other Prop
        /// methods do.
        /// </summary>
        public DsOrderByGuidPropDirection GuidProp( string propertyName ) {
            OrderBy.LastFieldName = propertyName;
            if ( Strings.HasValue( OrderBy.Orderby ) ) {
                OrderBy.Orderby += ", ";
            }

            OrderBy.Orderby += "[" + propertyName + "] ";

            return new DsOrderByGuidPropDirection( OrderBy );
        }

    #endregion Public Methods
    }

  /// <summary>
  /// Finishes a Guid key; both direction methods add exactly one cross-apply entry per call.
  /// </summary>
  public class DsOrderByGuidPropDirection {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByGuidPropDirection( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        public DsOrderBy Ascending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "ASC";

            return OrderBy;
        }

        public DsOrderBy Descending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "DESC";

            return OrderBy;
        }

    #endregion Public Methods

    #region Private Methods

        /// <summary>
        /// Uses the Guid helper with LastFieldName.
        /// </summary>
        private void AddCrossApplyWithField() {
            OrderBy.CrossApplyWithFields.Add( DataStore.GetCrossApplyWithGuidProp( OrderBy.LastFieldName ) );
        }
    #endregion Private Methods
    }

  /// <summary>
  /// Entry step for an int sort key.
  /// </summary>
  public class DsOrderByIntProp {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByIntProp( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        /// <summary>
        /// IntProp("Age") after "[Active] ASC" gives "[Active] ASC, [Age] ", waiting for a
        /// direction.
        /// </summary>
        public DsOrderByIntPropDirection IntProp( string propertyName ) {
            OrderBy.LastFieldName = propertyName;
            if ( Strings.HasValue( OrderBy.Orderby ) ) {
                OrderBy.Orderby += ", ";
            }

            OrderBy.Orderby += "[" + propertyName + "] ";

            return new DsOrderByIntPropDirection( OrderBy );
        }

    #endregion Public Methods
    }

  /// <summary>
  /// Finishes an int key; "[Age] " becomes "[Age] ASC" or "[Age] DESC".
  /// </summary>
  public class DsOrderByIntPropDirection {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByIntPropDirection( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        public DsOrderBy Ascending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "ASC";

            return OrderBy;
        }

        public DsOrderBy Descending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "DESC";

            return OrderBy;
        }

    #endregion Public Methods

    #region Private Methods

        /// <summary>
        /// Adds the int cross-apply entry for LastFieldName.
        /// </summary>
        private void AddCrossApplyWithField() {
            OrderBy.CrossApplyWithFields.Add( DataStore.GetCrossApplyWithIntProp( OrderBy.LastFieldName ) );
        }
    #endregion Private Methods
    }

  /// <summary>
  /// Entry step for a long sort key.
  /// </summary>
  public class DsOrderByLongProp {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByLongProp( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        /// <summary>
        /// The same separator and bracket rule as the other Prop methods; the name is inserted as
        /// given.
        /// </summary>
        public DsOrderByLongPropDirection LongProp( string propertyName ) {
            OrderBy.LastFieldName = propertyName;
            if ( Strings.HasValue( OrderBy.Orderby ) ) {
                OrderBy.Orderby += ", ";
            }

            OrderBy.Orderby += "[" + propertyName + "] ";

            return new DsOrderByLongPropDirection( OrderBy );
        }

    #endregion Public Methods
    }

  /// <summary>
  /// Finishes a long key with a long cross-apply entry and the keyword.
  /// </summary>
  public class DsOrderByLongPropDirection {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByLongPropDirection( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        public DsOrderBy Ascending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "ASC";

            return OrderBy;
        }

        public DsOrderBy Descending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "DESC";

            return OrderBy;
        }

    #endregion Public Methods

    #region Private Methods

        /// <summary>
        /// Uses the long helper with LastFieldName.
        /// </summary>
        private void AddCrossApplyWithField() {
            OrderBy.CrossApplyWithFields.Add( DataStore.GetCrossApplyWithLongProp( OrderBy.LastFieldName ) );
        }
    #endregion Private Methods
    }

  /// <summary>
  /// Entry step for a text sort key.
  /// </summary>
  public class DsOrderByTextProp {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByTextProp( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        /// <summary>
        /// A first key gives "[Title] "; later keys are joined with ", ".
        /// </summary>
        public DsOrderByTextPropDirection TextProp( string propertyName ) {
            OrderBy.LastFieldName = propertyName;
            if ( Strings.HasValue( OrderBy.Orderby ) ) {
                OrderBy.Orderby += ", ";
            }

            OrderBy.Orderby += "[" + propertyName + "] ";

            return new DsOrderByTextPropDirection( OrderBy );
        }

    #endregion Public Methods
    }

  /// <summary>
  /// Finishes a text key and returns the DsOrderBy for the next key.
  /// </summary>
  public class DsOrderByTextPropDirection {

    #region Construction and Destruction

        private DsOrderBy OrderBy { get; }

        public DsOrderByTextPropDirection( DsOrderBy orderby ) {
            OrderBy = orderby;
        }

    #endregion Construction and Destruction

    #region Public Methods
        public DsOrderBy Ascending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "ASC";

            return OrderBy;
        }

        public DsOrderBy Descending() {
            AddCrossApplyWithField();
            OrderBy.Orderby += "DESC";

            return OrderBy;
        }

    #endregion Public Methods

    #region Private Methods

        /// <summary>
        /// Adds the text cross-apply entry for the last recorded name.
        /// </summary>
        private void AddCrossApplyWithField() {
            OrderBy.CrossApplyWithFields.Add( DataStore.GetCrossApplyWithTextProp( OrderBy.LastFieldName ) );
        }
    #endregion Private Methods
    }

  /// <summary>
  /// One named property whose value sits in one of eight typed slots, the one its Is* flag marks.
  /// The Original* members hold a snapshot that IsDirty compares against.
  /// </summary>
  public class DsProperty {

    #region Construction and Destruction

        /// <summary>
        /// One backing slot per type. Setting one type's value does not clear the others, so an old
        /// value can remain while its flag is off.
        /// </summary>
        private bool? _boolValue;
        private DateTimeOffset? _dateTimeValue;
        private decimal? _decimalValue;
        private double? _doubleValue;
        private Guid? _guidValue;
        private int? _intValue;
        private long? _longValue;
        private string _textValue;

        public DsProperty() { }

        /// <summary>
        /// Only Name is set here. OriginalName stays null, so IsDirty reports true until the
        /// snapshot is filled in.
        /// </summary>
        public DsProperty( string propertyName ) {
            Name = propertyName;
        }

    #endregion Construction and Destruction

    #region Public Properties

        public string Name { set; get; }
        public int Sort { set; get; }
        public bool IsPrivate { set; get; }
        public bool IsReadOnly { set; get; }

        /// <summary>
        /// Each typed setter below clears all these flags and sets its own. Because the flags are
        /// also publicly settable, several can be true if set directly; Data, OriginalData and
        /// HasValue then each pick by their own check order.
        /// </summary>
        public bool IsBool { set; get; }
        public bool IsDateTime { set; get; }
        public bool IsDecimal { set; get; }
        public bool IsDouble { set; get; }
        public bool IsGuid { set; get; }
        public bool IsInt { set; get; }
        public bool IsLong { set; get; }
        public bool IsText { set; get; }

        public bool? BoolValue {
            // Writing any typed value, even null, also sets the property's type. For example,
            // IntValue = 5 after TextValue = "a" leaves only IsInt true, and the text stays unseen
            // in _textValue.
            set { _boolValue = value; ClearTypeBooleans(); IsBool = true; }
            get { return _boolValue; } }

        public DateTimeOffset? DateTimeValue {
            set { _dateTimeValue = value; ClearTypeBooleans(); IsDateTime = true; }
            get { return _dateTimeValue; } }

        public decimal? DecimalValue {
            set { _decimalValue = value; ClearTypeBooleans(); IsDecimal = true; }
            get { return _decimalValue; } }

        public double? DoubleValue {
            set { _doubleValue = value; ClearTypeBooleans(); IsDouble = true; }
            get { return _doubleValue; } }

        public Guid? GuidValue {
            set { _guidValue = value; ClearTypeBooleans(); IsGuid = true; }
            get { return _guidValue; } }

        public int? IntValue {
            set { _intValue = value; ClearTypeBooleans(); IsInt = true; }
            get { return _intValue; } }

        public long? LongValue {
            set { _longValue = value; ClearTypeBooleans(); IsLong = true; }
            get { return _longValue; } }

        public string TextValue {
            set { _textValue = value; ClearTypeBooleans(); IsText = true; }
            get { return _textValue; } }

        /// <summary>
        /// The live value of the slot the type flags choose, as an object; the typed Prop classes
        /// read and write their value through it. With no flag set it holds nothing.
        /// </summary>
        public object Data {
            // Casts to the flagged type, then goes through that typed setter, which resets the
            // flags and sets the same one again. The cast unboxes exactly: with IsLong set,
            // assigning a boxed int 5 throws InvalidCastException, while null stores null. With no
            // flag set, the value is dropped.
            set {
                if ( IsBool ) { BoolValue = (bool?) value; }
                else if ( IsDateTime ) { DateTimeValue = (DateTimeOffset?) value; }
                else if ( IsDecimal ) { DecimalValue = (decimal?) value; }
                else if ( IsDouble ) { DoubleValue = (double?) value; }
                else if ( IsGuid ) { GuidValue = (Guid?) value; }
                else if ( IsInt ) { IntValue = (int?) value; }
                else if ( IsLong ) { LongValue = (long?) value; }
                else if ( IsText ) { TextValue = (string) value; } }
            // Flags are checked from Bool to Text, and the first true flag wins.
            get {
                if ( IsBool ) { return BoolValue; }
                else if ( IsDateTime ) { return DateTimeValue; }
                else if ( IsDecimal ) { return DecimalValue; }
                else if ( IsDouble ) { return DoubleValue; }
                else if ( IsGuid ) { return GuidValue; }
                else if ( IsInt ) { return IntValue; }
                else if ( IsLong ) { return LongValue; }
                else if ( IsText ) { return TextValue; }
                // Reached only when no flag is set, for example right after ClearTypeBooleans.
                return null; } }

        /// <summary>
        /// The Original* twin of Data: the original slot of the type the flags choose.
        /// </summary>
        public object OriginalData {
            // Chooses the slot by the current Is* flags, not the Original ones, and sets no
            // Original flag, so set the type before the original value.
            set {
                if ( IsBool ) { OriginalBoolValue = (bool?) value; }
                else if ( IsDateTime ) { OriginalDateTimeValue = (DateTimeOffset?) value; }
                else if ( IsDecimal ) { OriginalDecimalValue = (decimal?) value; }
                else if ( IsDouble ) { OriginalDoubleValue = (double?) value; }
                else if ( IsGuid ) { OriginalGuidValue = (Guid?) value; }
                else if ( IsInt ) { OriginalIntValue = (int?) value; }
                else if ( IsLong ) { OriginalLongValue = (long?) value; }
                else if ( IsText ) { OriginalTextValue = (string) value; } }
            // Also keyed on the current flags. After a type change it reads the original slot of
            // the new type, which may never have been filled.
            get {
                if ( IsBool ) { return OriginalBoolValue; }
                else if ( IsDateTime ) { return OriginalDateTimeValue; }
                else if ( IsDecimal ) { return OriginalDecimalValue; }
                else if ( IsDouble ) { return OriginalDoubleValue; }
                else if ( IsGuid ) { return OriginalGuidValue; }
                else if ( IsInt ) { return OriginalIntValue; }
                else if ( IsLong ) { return OriginalLongValue; }
                else if ( IsText ) { return OriginalTextValue; }
                return null; } }

        /// <summary>
        /// Snapshot members. They are plain auto-properties with no side effects, and nothing here
        /// copies the live values into them.
        /// </summary>
        public string OriginalName { set; get; }
        public int OriginalSort { set; get; }
        public bool OriginalIsPrivate { set; get; }
        public bool OriginalIsReadOnly { set; get; }

        public bool OriginalIsBool { set; get; }
        public bool OriginalIsDateTime { set; get; }
        public bool OriginalIsDecimal { set; get; }
        public bool OriginalIsDouble { set; get; }
        public bool OriginalIsGuid { set; get; }
        public bool OriginalIsInt { set; get; }
        public bool OriginalIsLong { set; get; }
        public bool OriginalIsText { set; get; }

        public bool? OriginalBoolValue { set; get; }
        public DateTimeOffset? OriginalDateTimeValue { set; get; }
        public decimal? OriginalDecimalValue { set; get; }
        public double? OriginalDoubleValue { set; get; }
        public Guid? OriginalGuidValue { set; get; }
        public int? OriginalIntValue { set; get; }
        public long? OriginalLongValue { set; get; }
        public string OriginalTextValue { set; get; }

    #endregion Public Properties

    #region Public Methods

        /// <summary>
        /// Clears the type flags only; every stored value, live and original, is kept.
        /// </summary>
        public void ClearTypeBooleans() {
            IsBool      = false;
            IsDateTime  = false;
            IsDecimal   = false;
            IsDouble    = false;
            IsGuid      = false;
            IsInt       = false;
            IsLong      = false;
            IsText      = false; }

    #endregion Public Methods

    #region Read-Only Public Properties

        /// <summary>
        /// True when some flagged slot is non-null. An empty string, false or zero all count as
        /// values, since only null is tested.
        /// </summary>
        public bool HasValue {
            get {
                if ( IsText == true && TextValue != null ) {
                    return true;
                } else if ( IsGuid == true && GuidValue != null ) {
                    return true;
                } else if ( IsInt == true && IntValue != null ) {
                    return true;
                } else if ( IsBool == true && BoolValue != null ) {
                    return true;
                } else if ( IsDateTime == true && DateTimeValue != null ) {
                    return true;
                } else if ( IsDecimal == true && DecimalValue != null ) {
                    return true;
                } else if ( IsDouble == true && DoubleValue != null ) {
                    return true;
                } else if ( IsLong == true && LongValue != null ) {
                    return true;
                } else {
                    return false;
                } } }

        public bool IsDirty {
            get {
                // Name and settings are checked first, with Name compared by ordinal string
                // equality. Any difference here makes the property dirty, whatever the value.
                if ( Name != OriginalName || Sort != OriginalSort || IsPrivate != OriginalIsPrivate || IsReadOnly != OriginalIsReadOnly) {
                    return true;
                } else if ( IsBool != OriginalIsBool ) {
                    return true;
                } else if ( IsDateTime != OriginalIsDateTime ) {
                    return true;
                } else if ( IsDecimal != OriginalIsDecimal ) {
                    return true;
                } else if ( IsDouble != OriginalIsDouble ) {
                    return true;
                } else if ( IsGuid != OriginalIsGuid ) {
                    return true;
                } else if ( IsInt != OriginalIsInt ) {
                    return true;
                } else if ( IsLong != OriginalIsLong ) {
                    return true;
                } else if ( IsText != OriginalIsText ) {
                    return true;
                } else if (IsBool == true) {
                    return OriginalBoolValue != BoolValue;
                } else if (IsDateTime == true) {
                    return OriginalDateTimeValue != DateTimeValue;
                } else if (IsDecimal == true) {
                    return OriginalDecimalValue != DecimalValue;
                } else if (IsDouble == true) {
                    return OriginalDoubleValue != DoubleValue;
                } else if (IsGuid == true) {
                    return OriginalGuidValue != GuidValue;
                } else if (IsInt == true) {
                    return OriginalIntValue != IntValue;
                } else if (IsLong == true) {
                    return OriginalLongValue != LongValue;
                } else {
                    // Also reached when no flag is set on either side; the text slots then decide.
                    return OriginalTextValue != TextValue; } } }

    #endregion Read-Only Public Properties
    }
}
