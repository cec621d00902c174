/*
 * Tests DsObject on its own, without a store: named property access, the dirty flag, cloning and
 * equality, serialization round trips, and number handling under a culture with a decimal comma.
 * Sample builds the object these tests share. It has one property of each value type, text that
 * needs escaping and two null values.
 */
using System;
using System.Globalization;
using System.Runtime.Loader;
using Halide;

namespace BackEnd.Tests
{
    public class DsObjectTests
    {
        private static DsObject Sample()
        {
            DsObject dso = new DsObject { ObjectType = "person", ParentId = Guid.NewGuid(), Sort = 2, Depth = 1 };
            // Lineage gets the parent's Id, matching ParentId.
            dso.Lineage.Add(dso.ParentId.Value);
            dso.Properties.Add(new IntProp("Age", 30));
            // The quotes, the newline and the backslashes in file_path check escaping during
            // serialization.
            dso.Properties.Add(new TextProp("Name", "Ann \"A\"\n"));
            dso.Properties.Add(new BoolProp("Active", true));
            dso.Properties.Add(new DateProp("Born", new DateTimeOffset(1990, 5, 1, 8, 0, 0, TimeSpan.FromHours(2))));
            dso.Properties.Add(new DecimalProp("Price", 12.50M));
            dso.Properties.Add(new DoubleProp("Ratio", 0.25));
            dso.Properties.Add(new GuidProp("Key", Guid.NewGuid()));
            dso.Properties.Add(new LongProp("Big", 9000000000L));
            dso.Properties.Add(new TextProp("file_path", @"C:\new\"));
            // Two properties hold null: Due through a plain DsProperty and Score through a
            // nullable IntProp.
            dso.Properties.Add(new DsProperty("Due") { DateTimeValue = null });
            dso.Properties.Add(new IntProp("Score", (int?)null));
            return dso;
        }

        [Fact]
        public void PropertiesByNameAndThroughTypedProps()
        {
            DsObject dso = Sample();
            // The indexer adds a property for an unknown name, while Property returns null for
            // one.
            dso["Nick"].TextValue = "Annie";

            Assert.Equal(30, dso["Age"].IntValue);
            Assert.True(dso["Age"].IsInt);
            Assert.Equal(9000000000L, dso.Property("Big").LongValue);
            Assert.Equal(12.50M, dso["Price"].DecimalValue);
            Assert.True(dso["Born"].IsDateTime);
            Assert.Equal("Annie", dso["Nick"].TextValue);
            Assert.True(dso.HasValue("Nick"));
            Assert.Null(dso.Property("Missing"));

            BoolProp active = new BoolProp("Active", true);
            Assert.True(active.BoolValue);
            // OriginalValue is a separate slot that is read back through OriginalBoolValue.
            active.OriginalValue = false;
            Assert.False(active.OriginalBoolValue);

            IntProp age = new IntProp("Age", 30) { Value = null, OriginalValue = null };
            Assert.Null(age.Value);
            Assert.Null(age.OriginalValue);
            LongProp big = new LongProp("Big", 9L) { Value = null, OriginalValue = null };
            Assert.Null(big.Value);
            Assert.Null(big.OriginalValue);
        }

        [Fact]
        public void IsDirtyIsTrueWhenNewFalseOnceLoadedAndTrueAfterAChange()
        {
            DsObject dso = Sample();
            Assert.True(dso.IsDirty);

            DsObject loaded = new DsObject();
            // Flipping IsNew in the serialized text makes the copy look loaded from the store; the
            // Replace depends on that exact JSON form.
            loaded.Deserialize(dso.Serialize().Replace("\"IsNew\":1", "\"IsNew\":0"));
            Assert.False(loaded.IsDirty);

            loaded["Age"].IntValue = 31;
            Assert.True(loaded.IsDirty);
        }

        [Fact]
        public void ObjectsAreEqualAndCloneDsObjectTo()
        {
            DsObject dso = Sample();
            DsObject clone = new DsObject();
            dso.CloneDsObjectTo(clone);

            Assert.True(dso.ObjectsAreEqual(clone));

            // Changing the clone leaves the source at 30, so the two objects do not share property
            // instances.
            clone["Age"].IntValue = 31;
            Assert.False(dso.ObjectsAreEqual(clone));
            Assert.Equal(30, dso["Age"].IntValue);

            clone["Age"].IntValue = 30;
            // With all values equal, one extra lineage entry alone makes the objects differ.
            clone.Lineage.Add(Guid.NewGuid());
            Assert.False(dso.ObjectsAreEqual(clone));

            dso.CloneDsObjectTo(clone);
            clone.RemoveProperty("Age");
            // The same value under another name still counts as a difference.
            clone["Years"].IntValue = 30;
            Assert.False(dso.ObjectsAreEqual(clone));
            Assert.False(clone.HasProperty("Age"));
        }

        [Fact]
        public void SerializeThenDeserializeGivesBackTheSameObject()
        {
            DsObject dso = Sample();
            // Quotes in ObjectType must survive the JSON round trip.
            dso.ObjectType = "say \"hi\"";

            DsObject copy = new DsObject();
            copy.Deserialize(dso.Serialize());
            Assert.True(dso.ObjectsAreEqual(copy));

            // A default object with no properties must round trip as well.
            DsObject plain = new DsObject(), plainCopy = new DsObject();
            plainCopy.Deserialize(plain.Serialize());
            Assert.True(plain.ObjectsAreEqual(plainCopy));

            DsObject propertiesOnly = new DsObject();
            propertiesOnly.DeserializeProperties(dso.SerializeProperties());
            Assert.Equal(dso.SerializeProperties(), propertiesOnly.SerializeProperties());
            Assert.Equal("Ann \"A\"\n", propertiesOnly["Name"].TextValue);
            // DateTimeOffset equality compares the instant, so this checks the 08:00 +02:00 time
            // but not whether the offset is kept.
            Assert.Equal(dso["Born"].DateTimeValue, propertiesOnly["Born"].DateTimeValue);
            Assert.Equal(@"C:\new\", propertiesOnly["file_path"].TextValue);
        }

        [Fact]
        public void NumbersDoNotDependOnTheCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Swedish formatting uses a decimal comma, so any number written or read with the
            // current culture would break the round trip.
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
            try
            {
                DsObject dso = Sample(), copy = new DsObject();
                // A negative value also checks the minus sign.
                dso["Age"].IntValue = -30;
                copy.DeserializeProperties(dso.SerializeProperties());
                Assert.Equal(-30, copy["Age"].IntValue);
                Assert.Equal(12.50M, copy["Price"].DecimalValue);
                Assert.Equal(0.25, copy["Ratio"].DoubleValue);

                // A fresh copy of the library, so that DoubleProp's bounds are read under this culture.
                Type doubleProp = new AssemblyLoadContext(null, true).LoadFromAssemblyPath(typeof(DoubleProp).Assembly.Location).GetType("Halide.DoubleProp");
                Assert.Equal(1.79E+308, doubleProp.GetField("MaxValue").GetValue(null));
            }
            finally
            {
                // Restoring the culture in finally keeps it from leaking into later tests, even
                // when an assertion fails.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
