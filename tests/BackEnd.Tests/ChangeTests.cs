/*
 * Exercises the bulk change methods of IDataStore on a freshly saved store: increments, date
 * increments, updates, delete and undelete, and purge, each picking its rows through a DsQuery.
 * Every test saves its objects through Store and builds each condition as a new DsQuery. It then
 * checks both what the change method returns and what a later read finds stored. Each test passes
 * its own database name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Halide;
using static Halide.IDataStore.DateTimeIncrements;

namespace BackEnd.Tests
{
    public class ChangeTests
    {
        /// <summary>
        /// Creates the store for the named database and saves all the given objects in one call
        /// before returning it as IDataStore.
        /// </summary>
        private static async Task<IDataStore> Store(string database, params DsObject[] dsos)
        {
            DataStore store = TestStore.Create(database);
            await store.SaveAsync(dsos);
            return store;
        }

        /// <summary>
        /// Adds long, decimal, double and date properties to the person from StoreTests.Person.
        /// Every item starts with the same values: Big 10, Price 1.5, Ratio 0.5 and Due at 10:00
        /// UTC on the last day of January 2024.
        /// </summary>
        private static DsObject Item(string name, int age)
        {
            DsObject dso = StoreTests.Person(name, age);
            dso.Properties.Add(new LongProp("Big", 10L));
            dso.Properties.Add(new DecimalProp("Price", 1.5M));
            dso.Properties.Add(new DoubleProp("Ratio", 0.5));
            dso.Properties.Add(new DateProp("Due", new DateTimeOffset(2024, 1, 31, 10, 0, 0, TimeSpan.Zero)));
            return dso;
        }

        [Fact]
        public async Task IncrementsAddToEveryMatchAndReturnThemInOrder()
        {
            // Ann at 30 and Bob at 40 match Age > 18 while Cy at 5 does not, so Cy is the row
            // every increment must leave alone.
            IDataStore store = await Store("change_increment", Item("Ann", 30), Item("Bob", 40), Item("Cy", 5));
            DsQuery adults = new DsQuery().IntProp("Age").GreaterThan(18);
            DsOrderBy byAge = new DsOrderBy().IntProp("Age").Descending();

            // The result follows byAge: Bob at 40+2=42 comes before Ann at 30+2=32, and the
            // returned objects are already clean.
            List<DsObject> changed = await store.IncrementIntValueAsync("Age", 2, adults, byAge);
            Assert.Equal(new int?[] { 42, 32 }, changed.Select(o => o["Age"].IntValue));
            Assert.All(changed, o => Assert.False(o.IsDirty));
            await store.IncrementLongValueAsync("Big", 5L, new DsQuery().IntProp("Age").GreaterThan(18));
            await store.IncrementDecimalValueAsync("Price", 0.25M, new DsQuery().IntProp("Age").GreaterThan(18));
            // A negative amount subtracts: 0.5 - 1 = -0.5.
            await store.IncrementDoubleValueAsync("Ratio", -1, new DsQuery().IntProp("Age").GreaterThan(18));

            // Read back by ascending age, Cy keeps every starting value, while Ann and Bob show
            // Big 10+5=15 and Price 1.5+0.25=1.75.
            List<DsObject> stored = await store.GetManyAsync(null, new DsOrderBy().IntProp("Age").Ascending());
            Assert.Equal(new int?[] { 5, 32, 42 }, stored.Select(o => o["Age"].IntValue));
            Assert.Equal(new long?[] { 10, 15, 15 }, stored.Select(o => o["Big"].LongValue));
            Assert.Equal(new decimal?[] { 1.5M, 1.75M, 1.75M }, stored.Select(o => o["Price"].DecimalValue));
            Assert.Equal(new double?[] { 0.5, -0.5, -0.5 }, stored.Select(o => o["Ratio"].DoubleValue));
            // No matching row gives an empty list rather than an error.
            Assert.Empty(await store.IncrementIntValueAsync("Age", 1, new DsQuery().IntProp("Age").GreaterThan(100)));
        }

        [Fact]
        public async Task DateIncrementsAddWholeUnitsLikeDateAdd()
        {
            IDataStore store = await Store("change_date", Item("Ann", 30), Item("Bob", 40));

            // Each call changes Ann's stored Due and returns the new value, so every step builds
            // on the previous result rather than on the starting date.
            async Task<DateTimeOffset?> Add(IDataStore.DateTimeIncrements unit, double amount) =>
                (await store.IncrementDateTimeValueAsync("Due", unit, amount, new DsQuery().TextProp("Name").EqualTo("Ann"))).Single()["Due"].DateTimeValue;

            // From 2024-01-31 10:00: the fraction is dropped and the month end is kept in range.
            Assert.Equal(new DateTimeOffset(2024, 2, 29, 10, 0, 0, TimeSpan.Zero), await Add(Month, 1.9));
            // A quarter is three months on from the clamped 29 February, which gives 29 May and
            // not 31 May.
            Assert.Equal(new DateTimeOffset(2024, 5, 29, 10, 0, 0, TimeSpan.Zero), await Add(Quarter, 1));
            // Two weeks add 14 days, moving 29 May to 12 June.
            Assert.Equal(new DateTimeOffset(2024, 6, 12, 10, 0, 0, TimeSpan.Zero), await Add(Week, 2));
            // One weekday back from Wednesday 12 June lands on Tuesday 11 June.
            Assert.Equal(new DateTimeOffset(2024, 6, 11, 10, 0, 0, TimeSpan.Zero), await Add(Weekday, -1));
            // This step is checked only through the next assertion, where the time reads 08:00.
            await Add(Hour, -2);
            Assert.Equal(new DateTimeOffset(2025, 6, 11, 8, 0, 0, TimeSpan.Zero), await Add(Year, 1));
            // Bob matched none of the queries, so his Due still holds the starting value.
            Assert.Equal(new DateTimeOffset(2024, 1, 31, 10, 0, 0, TimeSpan.Zero),
                (await store.GetSingleAsync(new DsQuery().TextProp("Name").EqualTo("Bob")))["Due"].DateTimeValue);
        }

        [Fact]
        public async Task UpdatesSetTheValueOnEveryMatch()
        {
            IDataStore store = await Store("change_update", Item("Ann", 30), Item("Bob", 40));
            Guid key = Guid.NewGuid();
            DateTimeOffset due = new DateTimeOffset(2030, 1, 1, 0, 0, 0, TimeSpan.Zero);
            // The local function gives every call its own fresh query.
            DsQuery Bob() => new DsQuery().TextProp("Name").EqualTo("Bob");

            await store.UpdateBoolValueAsync("Active", true, Bob());
            await store.UpdateDateTimeValueAsync("Due", due, Bob());
            await store.UpdateDecimalValueAsync("Price", 9M, Bob());
            await store.UpdateDoubleValueAsync("Ratio", 2.5, Bob());
            await store.UpdateIntValueAsync("Age", 41, Bob());
            await store.UpdateGuidValueAsync("Key", key, Bob());
            await store.UpdateLongValueAsync("Big", 7L, Bob());
            // Name is changed last because every call finds Bob by name; once he is Rob, any later
            // query would match nothing.
            List<DsObject> changed = await store.UpdateTextValueAsync("Name", "Rob", Bob());

            Assert.Single(changed);
            DsObject rob = await store.GetSingleByIdAsync(changed[0].Id);
            // All eight values are read back from the store by Id rather than taken from the
            // returned object.
            Assert.Equal((true, due, 9M, 2.5, 41, key, 7L, "Rob"), (rob["Active"].BoolValue.Value, rob["Due"].DateTimeValue.Value,
                rob["Price"].DecimalValue.Value, rob["Ratio"].DoubleValue.Value, rob["Age"].IntValue.Value, rob["Key"].GuidValue.Value, rob["Big"].LongValue.Value, rob["Name"].TextValue));
            // Ann, found by her age, keeps her name.
            Assert.Equal("Ann", (await store.GetSingleAsync(new DsQuery().IntProp("Age").EqualTo(30)))["Name"].TextValue);
            // The old name no longer matches any row, so the update returns an empty list.
            Assert.Empty(await store.UpdateTextValueAsync("Name", "X", Bob()));
        }

        [Fact]
        public async Task DeleteAndUndeleteMarkObjectsAndTheInstance()
        {
            DsObject ann = Item("Ann", 30), bob = Item("Bob", 40), cy = Item("Cy", 50);
            IDataStore store = await Store("change_delete", ann, bob, cy);

            // One object is deleted through its instance and one through its Id alone.
            await store.DeleteAsync(ann);
            await store.DeleteAsync(bob.Id);
            // The instance passed in gets IsDeleted set and is left clean.
            Assert.True(ann.IsDeleted);
            Assert.False(ann.IsDirty);
            // A null query reads only the objects that are not deleted.
            Assert.Equal(new[] { cy.Id }, (await store.GetManyAsync(null)).Select(o => o.Id));

            // Age < 35 picks Ann from among the deleted objects; Bob at 40 stays deleted until the
            // call by Id below.
            List<DsObject> undeleted = await store.UndeleteAsync(new DsQuery().IntProp("Age").LessThan(35));
            Assert.Equal(new[] { ann.Id }, undeleted.Select(o => o.Id));
            await store.UndeleteAsync(bob.Id);
            Assert.Equal(3, await store.GetCountAsync(null));

            // Bob and Cy are both over 35. The order of the returned list is not checked, so it is
            // compared as a set.
            List<DsObject> deleted = await store.DeleteAsync(new DsQuery().IntProp("Age").GreaterThan(35));
            Assert.Equal(new HashSet<Guid?> { bob.Id, cy.Id }, deleted.Select(o => o.Id).ToHashSet());
            // Undeleting through the instance clears its IsDeleted flag, while Bob stays deleted,
            // so the count is 2.
            await store.UndeleteAsync(cy);
            Assert.False(cy.IsDeleted);
            Assert.Equal(2, await store.GetCountAsync(null));
            Assert.Empty(await store.DeleteAsync(new DsQuery().IntProp("Age").GreaterThan(100)));
        }

        [Fact]
        public async Task PurgeRemovesRowsAndErasesTheId()
        {
            DsObject ann = Item("Ann", 30), bob = Item("Bob", 40), cy = Item("Cy", 50);
            IDataStore store = await Store("change_purge", ann, bob, cy, Item("Di", 60));
            // The Id is kept first because purging through the instance sets ann.Id to null.
            Guid annId = ann.Id.Value;

            await store.PurgeObjectAsync(ann);
            Assert.Null(ann.Id);
            // Even with true as the second argument, no row comes back for the purged Id.
            Assert.Null(await store.GetSingleByIdAsync(annId, true));

            await store.DeleteAsync(bob);
            // Age < 55 takes Bob, who is already deleted, as well as Cy, leaving only Di at 60.
            await store.PurgeAsync(new DsQuery().IntProp("Age").LessThan(55));
            Assert.Null(await store.GetSingleByIdAsync(bob.Id, true));
            Assert.Equal(new[] { "Di" }, (await store.GetManyAsync(null)).Select(o => o["Name"].TextValue));
        }
    }
}
