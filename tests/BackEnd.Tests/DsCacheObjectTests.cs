/*
 * Checks how DsCacheObject walks parent and lineage links across a shared list of cached objects,
 * and that it throws when given no list.
 */
using System.Collections.Generic;
using System.Linq;
using Halide;

namespace BackEnd.Tests
{
    public class DsCacheObjectTests
    {
        [Fact]
        public void ChildrenDescendantsAndAncestorsOverACacheList()
        {
            // Each cache object keeps the list it was given, so the list can be filled after the
            // objects are made, here in scrambled order.
            List<DsCacheObject> cache = new List<DsCacheObject>();
            DsCacheObject root = new DsCacheObject(cache, new DsObject());
            DsCacheObject child = new DsCacheObject(cache, Under(root));
            DsCacheObject grandchild = new DsCacheObject(cache, Under(child));
            DsCacheObject other = new DsCacheObject(cache, new DsObject());
            cache.AddRange(new[] { grandchild, other, child, root });

            Assert.Equal(new[] { child }, root.Children());
            // Descendants come back child before grandchild, and Ancestors nearest first, whatever
            // the order of the list.
            Assert.Equal(new[] { child, grandchild }, root.Descendants());
            Assert.Equal(new[] { child, root }, grandchild.Ancestors());
            Assert.Empty(other.Descendants().Concat(other.Ancestors()));
            // With a null list, Children throws exactly Exception.
            Assert.Throws<System.Exception>(() => new DsCacheObject(null, new DsObject()).Children());
        }

        /// <summary>
        /// Builds an object one level down: the parent's Id, depth plus one, and a lineage made of
        /// the parent's lineage followed by the parent's Id, which must already be set.
        /// </summary>
        private static DsObject Under(DsObject parent)
        {
            DsObject dso = new DsObject { ParentId = parent.Id, Depth = parent.Depth + 1 };
            dso.Lineage.AddRange(parent.Lineage);
            dso.Lineage.Add(parent.Id.Value);
            return dso;
        }
    }
}
