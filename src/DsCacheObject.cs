/*
 * Represents a tree node that holds a shared flat list of nodes and answers tree queries by
 * scanning that whole list. Children match on a depth one greater and on the parent id.
 * Descendants and ancestors are found through each node's lineage, a collection of ancestor ids.
 * Each query throws when the list is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halide
{
    public class DsCacheObject : DsObject
    {
        public DsCacheObject(List<DsCacheObject> dsObjectCache, DsObject dso)
        {
            DsObjectCache = dsObjectCache;
            // Copies the source node's fields onto this node, while the list reference is stored
            // as passed, so every node built with it shares one cache.
            dso.CloneDsObjectTo(this);
        }

        public List<DsCacheObject> DsObjectCache { get; set; }

        /// <summary>
        /// Returns all child nodes.
        /// </summary>
        public IEnumerable<DsCacheObject> Children()
        {
            if (DsObjectCache != null)
            {
                // The Where query is lazy, so it reflects the list's contents at enumeration time.
                return DsObjectCache.Where(o => o.Depth == this.Depth + 1 && o.ParentId == this.Id);
            }
            throw new Exception("Halide.DataStore() => DsCacheObject is null");
        }
        /// <summary>
        /// Returns all descendant nodes.
        /// </summary>
        public IEnumerable<DsCacheObject> Descendants()
        {
            List<DsCacheObject> descendants = new List<DsCacheObject>();
            if (DsObjectCache != null)
            {
                foreach (DsCacheObject ds in DsObjectCache)
                {
                    // A node without an Id gets an empty result rather than an exception.
                    if (this.Id.HasValue)
                    {
                        if (ds.Lineage.Contains(this.Id.Value))
                        {
                            descendants.Add(ds);
                        }
                    }
                }
                // Ascending depth returns the nearest descendants first.
                return descendants.OrderBy(o => o.Depth);
            }

            throw new Exception("Halide.DataStore() => DsCacheObject is null");
        }
        /// <summary>
        /// Returns all ancestor nodes.
        /// </summary>
        public IEnumerable<DsCacheObject> Ancestors()
        {
            List<DsCacheObject> ancestors = new List<DsCacheObject>();
            if (DsObjectCache != null)
            {
                foreach (DsCacheObject ds in DsObjectCache)
                {
                    if (ds.Id.HasValue)
                    {
                        if (this.Lineage.Contains(ds.Id.Value))
                        {
                            ancestors.Add(ds);
                        }
                    }
                }
                // Descending depth puts the direct parent first and the root last.
                return ancestors.OrderByDescending(o => o.Depth);
            }

            throw new Exception("Halide.DataStore() => DsCacheObject is null");
        }
    }
}
