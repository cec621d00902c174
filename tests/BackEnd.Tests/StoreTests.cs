/*
 * Round-trip tests of DataStore, each against its own named database from TestStore. They cover
 * saving lists and single objects, reloading, querying with DsQuery and DsOrderBy, soft deletion,
 * error reporting and custom tables. Person builds every object with a Name text property and an
 * Age int property, which the queries filter and sort on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Halide;

namespace BackEnd.Tests
{
    public class StoreTests
    {
        /// <summary>
        /// The type defaults to "person". Passing "pet" shows that queries here don't filter by
        /// type: Di is a pet yet still matches the age query.
        /// </summary>
        internal static DsObject Person(string name, int age, string type = "person")
        {
            DsObject dso = new DsObject { ObjectType = type };
            dso.Properties.Add(new TextProp("Name", name));
            dso.Properties.Add(new IntProp("Age", age));
            return dso;
        }

        [Fact]
        public async Task SaveInsertsThenUpdatesAndLeavesTheObjectClean()
        {
            DataStore store = TestStore.Create("store_save");
            DsObject ann = Person("Ann", 30), bob = Person("Bob", 40);
            // Captured before the save to prove that saving keeps the object's CreateDate
            // unchanged.
            DateTimeOffset created = ann.CreateDate;

            await store.SaveAsync(new List<DsObject> { ann, bob });

            Assert.False(ann.IsDirty);
            Assert.False(ann.IsNew);
            Assert.Equal(created, ann.CreateDate);
            DsObject stored = await store.GetSingleByIdAsync(ann.Id);
            Assert.False(stored.IsDirty);
            // Compares the caller's instance with a freshly read copy, so saved and loaded state
            // must agree.
            Assert.True(ann.ObjectsAreEqual(stored));
            Assert.Equal(40, (await store.GetSingleByIdAsync(bob.Id))["Age"].IntValue);

            // The first save's LastDate is the baseline that the second save must move forward.
            DateTimeOffset firstSave = ann.LastDate;
            ann["Age"].IntValue = 31;
            ann.OwnerId = bob.Id;
            await store.SaveAsync(ann);

            Assert.False(ann.IsDirty);
            Assert.True(ann.LastDate > firstSave);
            stored = await store.GetSingleByIdAsync(ann.Id);
            Assert.Equal(31, stored["Age"].IntValue);
            Assert.Equal(bob.Id, stored.OwnerId);
            // Two objects were saved, so a count of 2 proves the update didn't add a row.
            Assert.Equal(2, await store.GetCountAsync(null));
            // An unknown id yields null rather than an exception.
            Assert.Null(await store.GetSingleByIdAsync(Guid.NewGuid()));
        }

        [Fact]
        public async Task ReloadObjectPutsTheStoredStateBack()
        {
            DataStore store = TestStore.Create("store_reload");
            DsObject ann = Person("Ann", 30);
            await store.SaveAsync(new List<DsObject> { ann, Person("Bob", 40) });

            ann["Age"].IntValue = 99;
            // The reload must bring back both a changed value and a removed property, and clear
            // the dirty flag.
            ann.RemoveProperty("Name");
            await store.ReloadObjectAsync(ann);

            Assert.Equal(30, ann["Age"].IntValue);
            Assert.Equal("Ann", ann["Name"].TextValue);
            Assert.False(ann.IsDirty);
        }

        [Fact]
        public async Task QueriesMatchSortAndCount()
        {
            DataStore store = TestStore.Create("store_query");
            await store.SaveAsync(new List<DsObject> { Person("Ann", 30), Person("bob", 40), Person("Cy", 50), Person("Di", 60, "pet") });

            // Age >= 40 matches bob (40), Cy (50) and Di (60); descending order gives Di, Cy, bob.
            DsQuery adults = new DsQuery().IntProp("Age").GreaterThanOrEqualTo(40);
            List<DsObject> many = await store.GetManyAsync(adults, new DsOrderBy().IntProp("Age").Descending());
            Assert.Equal(new[] { "Di", "Cy", "bob" }, many.Select(o => o["Name"].TextValue));
            Assert.Equal(3, await store.GetCountAsync(new DsQuery().IntProp("Age").GreaterThanOrEqualTo(40)));

            // The query and the sort name the same field; it goes into the WITH list once.
            many = await store.GetManyAsync(new DsQuery().TextProp("Name").Contains("B").Or().IntProp("Age").EqualTo(30),
                new DsOrderBy().TextProp("Name").Ascending());
            // Contains("B") matches "bob" even though the query uses a capital letter, and Age 30
            // adds Ann; ascending Name order then gives Ann, bob.
            Assert.Equal(new[] { "Ann", "bob" }, many.Select(o => o["Name"].TextValue));

            // The default text comparison ignores case, so "BOB" finds "bob".
            Assert.Equal("bob", (await store.GetSingleAsync(new DsQuery().TextProp("Name").EqualTo("BOB")))["Name"].TextValue);
            // The true argument turns case-insensitive matching off, so "BOB" no longer matches.
            Assert.Null(await store.GetSingleAsync(new DsQuery().TextProp("Name").EqualTo("BOB", true)));
            // Only "bob" starts with a b, and with case-sensitive matching even that fails, so the
            // result is empty.
            Assert.Empty(await store.GetManyAsync(new DsQuery().TextProp("Name").StartsWith("B", true)));
            // A null query returns every object, both persons and the pet.
            Assert.Equal(4, (await store.GetManyAsync(null)).Count);
            Assert.Equal(0, await store.GetCountAsync(new DsQuery().IntProp("Age").LessThan(0)));
        }

        [Fact]
        public async Task DeletedObjectsAreLeftOutUnlessIncluded()
        {
            DataStore store = TestStore.Create("store_deleted");
            DsObject ann = Person("Ann", 30);
            ann.IsDeleted = true;
            await store.SaveAsync(new List<DsObject> { ann, Person("Bob", 40) });

            // Ann was saved already flagged deleted; the plain lookup hides her, while passing
            // true includes her.
            Assert.Null(await store.GetSingleByIdAsync(ann.Id));
            Assert.True((await store.GetSingleByIdAsync(ann.Id, true)).IsDeleted);
            Assert.Equal(1, await store.GetCountAsync(null));
            // With no query, Bob is the only non-deleted object left to return.
            Assert.Equal("Bob", (await store.GetSingleAsync())["Name"].TextValue);
        }

        [Fact]
        public async Task AFailingQueryReachesTheCallerWithLastError()
        {
            DataStore store = TestStore.Create("store_error");

            // "[Age] >" is incomplete. ThrowsAsync needs the exact type Exception, and the message
            // must start with the method name.
            Exception e = await Assert.ThrowsAsync<Exception>(() => store.GetManyAsync(new DsQuery { Query = "[Age] >" }));

            Assert.StartsWith("Halide.DataStore.GetManyAsync() => ", e.Message);
        }

        [Fact]
        public async Task CustomTablesKeepTheirOwnObjects()
        {
            // Declaring "pets" as a custom table lets objects saved under that name stay apart
            // from the default table.
            DataStore store = new DataStore(new DataStoreSettings
            {
                SqlConnectionString = TestStore.ConnectionString("store_custom"),
                CustomTableDefinitions = new[] { new DataStoreTableSetting { TableName = "pets" } }
            });
            DsObject rex = Person("Rex", 3, "pet");
            await store.SaveAsync("pets", new List<DsObject> { rex, Person("Tom", 5, "pet") });
            await store.SaveAsync(Person("Ann", 30));

            Assert.Equal("Rex", (await store.GetSingleByIdAsync("pets", rex.Id))["Name"].TextValue);
            // Rex lives only in "pets", so a lookup in the default table finds nothing.
            Assert.Null(await store.GetSingleByIdAsync(rex.Id));
            Assert.Equal(2, await store.GetCountAsync(new DsQuery { TableName = "pets" }));
            // The default table holds only Ann.
            Assert.Equal(1, await store.GetCountAsync(null));
        }
    }
}
