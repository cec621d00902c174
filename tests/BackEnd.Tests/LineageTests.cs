/*
 * Tests how a store made with TestStore.Create(database, true) keeps Lineage and Depth. They are
 * set on save from the parent, used to read descendants, children and ancestors, and carried along
 * when an object moves. UpdateLineagesAsync fills them for a whole table. Tree saves root above
 * child above grandchild, plus one unrelated object, which most tests start from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Halide;

namespace BackEnd.Tests
{
    public class LineageTests
    {
        private static async Task<(DataStore store, DsObject root, DsObject child, DsObject grandchild, DsObject other)> Tree(string database)
        {
            DataStore store = TestStore.Create(database, true);
            DsObject root = StoreTests.Person("Root", 70), other = StoreTests.Person("Other", 60);
            DsObject child = StoreTests.Person("Child", 40), grandchild = StoreTests.Person("Grandchild", 10);
            // Parents are linked through Ids that already exist before saving, and all four
            // objects are saved in one call.
            child.ParentId = root.Id;
            grandchild.ParentId = child.Id;
            await store.SaveAsync(new List<DsObject> { root, other, child, grandchild });
            return (store, root, child, grandchild, other);
        }

        [Fact]
        public async Task SaveSetsLineageAndDepthFromTheParent()
        {
            var (store, root, child, grandchild, _) = await Tree("lineage_save");

            // Lineage runs from the top, root then child, and the depth equals its count of
            // entries.
            Assert.Equal(new[] { root.Id.Value, child.Id.Value }, grandchild.Lineage);
            Assert.Equal(2, grandchild.Depth);
            Assert.Equal(new[] { root.Id.Value, child.Id.Value }, (await store.GetSingleByIdAsync(grandchild.Id)).Lineage);
            Assert.Equal(0, root.Depth);
        }

        [Fact]
        public async Task DescendantsChildrenAndAncestors()
        {
            var (store, root, child, grandchild, _) = await Tree("lineage_read");
            DsOrderBy byAge = new DsOrderBy().IntProp("Age").Ascending();

            // Ordered by ascending age, the grandchild at 10 comes before the child at 40.
            Assert.Equal(new[] { grandchild.Id, child.Id }, (await store.GetDescendantsAsync(root, null, byAge)).Select(o => o.Id));
            // With 1 as the fourth argument, only the child one level down comes back.
            Assert.Equal(new[] { child.Id }, (await store.GetDescendantsAsync(root.Id, null, null, 1)).Select(o => o.Id));
            // The query filters the descendants: the grandchild at 10 fails Age > 20.
            Assert.Equal(new[] { child.Id }, (await store.GetDescendantsAsync(root.Id, new DsQuery().IntProp("Age").GreaterThan(20))).Select(o => o.Id));
            Assert.Equal(new[] { child.Id }, (await store.GetChildrenAsync(root, null)).Select(o => o.Id));
            Assert.Equal(new[] { grandchild.Id }, (await store.GetChildrenAsync(child.Id, null, byAge)).Select(o => o.Id));
            // Ancestors come back root first.
            Assert.Equal(new[] { root.Id, child.Id }, (await store.GetAncestorsAsync(grandchild, null)).Select(o => o.Id));
            // Root at 70 fails Age < 50.
            Assert.Equal(new[] { child.Id }, (await store.GetAncestorsAsync(grandchild.Id, new DsQuery().IntProp("Age").LessThan(50))).Select(o => o.Id));

            // An unknown Id, or an object without parents, gives an empty list.
            Assert.Empty(await store.GetDescendantsAsync(Guid.NewGuid(), null));
            Assert.Empty(await store.GetAncestorsAsync(root, null));
            Assert.Empty(await store.GetAncestorsAsync(Guid.NewGuid(), null));
        }

        [Fact]
        public async Task MovingAnObjectCarriesItsDescendants()
        {
            var (store, root, child, grandchild, other) = await Tree("lineage_move");

            child.ParentId = other.Id;
            // Only the moved object is saved; the grandchild's stored lineage must change as part
            // of that save.
            await store.SaveAsync(child);

            Assert.Equal(new[] { other.Id.Value }, child.Lineage);
            DsObject moved = await store.GetSingleByIdAsync(grandchild.Id);
            Assert.Equal(new[] { other.Id.Value, child.Id.Value }, moved.Lineage);
            // Depth stays 2, since the new parent is also at the top.
            Assert.Equal(2, moved.Depth);
            // Root has no descendants left.
            Assert.Empty(await store.GetDescendantsAsync(root, null));
        }

        [Fact]
        public async Task UpdateLineagesFillsAWholeTable()
        {
            // A store made without the second argument saves the tree without any lineage.
            DataStore flat = TestStore.Create("lineage_fill");
            DsObject root = StoreTests.Person("Root", 70), child = StoreTests.Person("Child", 40), grandchild = StoreTests.Person("Grandchild", 10);
            child.ParentId = root.Id;
            grandchild.ParentId = child.Id;
            await flat.SaveAsync(new List<DsObject> { root, child, grandchild });
            Assert.Empty(grandchild.Lineage);

            // A second store on the same database fills in every lineage and depth in one call.
            await TestStore.Create("lineage_fill", true).UpdateLineagesAsync();

            // Reading back through the first store shows that the stored rows changed.
            DsObject stored = await flat.GetSingleByIdAsync(grandchild.Id);
            Assert.Equal(new[] { root.Id.Value, child.Id.Value }, stored.Lineage);
            Assert.Equal(2, stored.Depth);
            Assert.Equal(1, (await flat.GetSingleByIdAsync(child.Id)).Depth);
        }
    }
}
