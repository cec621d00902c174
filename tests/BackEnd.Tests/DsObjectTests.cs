using System;
using Halide;

namespace BackEnd.Tests
{
    public class DsObjectTests
    {
        private static DsObject Sample()
        {
            DsObject dso = new DsObject { ObjectType = "person", ParentId = Guid.NewGuid(), Sort = 2, Depth = 1 };
            dso.Lineage.Add(dso.ParentId.Value);
            dso.Properties.Add(new IntProp("Age", 30));
            dso.Properties.Add(new TextProp("Name", "Ann \"A\"\n"));
            dso.Properties.Add(new BoolProp("Active", true));
            dso.Properties.Add(new DateProp("Born", new DateTimeOffset(1990, 5, 1, 8, 0, 0, TimeSpan.FromHours(2))));
            dso.Properties.Add(new DecimalProp("Price", 12.50M));
            dso.Properties.Add(new DoubleProp("Ratio", 0.25));
            dso.Properties.Add(new GuidProp("Key", Guid.NewGuid()));
            dso.Properties.Add(new LongProp("Big", 9000000000L));
            return dso;
        }

        [Fact]
        public void PropertiesByNameAndThroughTypedProps()
        {
            DsObject dso = Sample();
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
            active.OriginalValue = false;
            Assert.False(active.OriginalBoolValue);
        }

        [Fact]
        public void IsDirtyIsTrueWhenNewFalseOnceLoadedAndTrueAfterAChange()
        {
            DsObject dso = Sample();
            Assert.True(dso.IsDirty);

            DsObject loaded = new DsObject();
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

            clone["Age"].IntValue = 31;
            Assert.False(dso.ObjectsAreEqual(clone));
            Assert.Equal(30, dso["Age"].IntValue);

            clone["Age"].IntValue = 30;
            clone.Lineage.Add(Guid.NewGuid());
            Assert.False(dso.ObjectsAreEqual(clone));
        }

        [Fact]
        public void SerializeThenDeserializeGivesBackTheSameObject()
        {
            DsObject dso = Sample();

            DsObject copy = new DsObject();
            copy.Deserialize(dso.Serialize());
            Assert.True(dso.ObjectsAreEqual(copy));

            DsObject plain = new DsObject(), plainCopy = new DsObject();
            plainCopy.Deserialize(plain.Serialize());
            Assert.True(plain.ObjectsAreEqual(plainCopy));

            DsObject propertiesOnly = new DsObject();
            propertiesOnly.DeserializeProperties(dso.SerializeProperties());
            Assert.Equal(dso.SerializeProperties(), propertiesOnly.SerializeProperties());
            Assert.Equal("Ann \"A\"\n", propertiesOnly["Name"].TextValue);
            Assert.Equal(dso["Born"].DateTimeValue, propertiesOnly["Born"].DateTimeValue);
        }
    }
}
