/*
 * Persists DsObjects as rows of per-name SQL Server tables, with fixed columns and one JSON column
 * for properties. Object reads build their SQL in SelectSql and turn rows into clean objects in
 * ReadObject. Saves go through SaveAsync, which, for lineage tables, recomputes Lineage and Depth
 * from the stored parent, then writes each dirty object in WriteAsync and reads it back. Bulk
 * updates, increments and query deletes load the matching objects, change them in memory and save
 * them one by one. Deleting sets a flag; purging removes rows. DataReader failures become
 * exceptions through ThrowOnError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Halide
{
    /// <summary>
    /// Keeps DsObjects in SQL Server tables named [dbo].[datastore_{name}], one row per object with
    /// its properties as JSON. Constructing it creates the missing tables and runs the migrations.
    /// </summary>
    public class DataStore : IDataStore
    {
        public DataStore(DataStoreSettings settings)
        {
            Settings = settings;

            // Runs synchronously because a constructor cannot await; a bad connection string
            // surfaces here, before any table work.
            using (DataReader dr = new DataReader("SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128)) AS [version]", Settings.SqlConnectionString))
            {
                if (dr.DataReady() && dr.Read())
                {
                    SqlServerVersion = dr.Value<string>("version");
                }
                // Checked after the read, so a failed connection leaves SqlServerVersion null and
                // then throws.
                ThrowOnError(dr, nameof(DataStore));
            }

            // A database without the objects table is new: it gets the 1.3 layout and is recorded
            // as 1.3, so the migrations leave it alone.
            bool isNewDatabase = !TableExists("objects");
            // A null CustomTableDefinitions adds no tables, only objects and status.
            IEnumerable<string> customTableNames = Settings.CustomTableDefinitions?.Select(t => t.TableName) ?? Enumerable.Empty<string>();
            // Where runs lazily inside the foreach, so each TableExists check happens after the
            // previous table was created; a name listed twice is created once.
            foreach (string tableName in new[] { "objects", "status" }.Concat(customTableNames).Where(t => !TableExists(t)))
            {
                // status holds a single version number; every other table gets the object layout
                // that ReadObject and WriteAsync expect.
                Execute(tableName == "status" ? "create table [dbo].[datastore_status] ([version] float not null)" :
                    $"create table {Table(tableName)} ([object_id] uniqueidentifier not null primary key, [object_parent_id] uniqueidentifier null, " +
                    "[object_owner_id] uniqueidentifier null, [object_type] nvarchar(max) null, [object_create_date] datetimeoffset not null, " +
                    "[object_last_date] datetimeoffset not null, [object_lineage] nvarchar(max) null, [object_is_deleted] bit not null, " +
                    "[object_is_private] bit not null, [object_is_readonly] bit not null, [object_sort] int not null, [object_depth] int not null, " +
                    "[object_properties] nvarchar(max) null)");
            }
            // Must follow the loop, since the status table may only just have been created.
            if (isNewDatabase)
            {
                Execute("insert into [dbo].[datastore_status] ([version]) values (@version)", new Dictionary<string, object> { ["@version"] = 1.3 });
            }

            // Runs last, once the status table exists and, for a new database, holds its version.
            new DsMigration(this).RunMigrations();
        }

        public DataStoreSettings Settings { get; set; }

        public string SqlServerVersion { get; set; }


        //Create, read, update, and delete
        public async Task ReloadObjectAsync(string tableName, DsObject dso)
        {
            // Deleted rows are included so a deleted object can be reloaded; when no row is found
            // the instance is left as it is.
            DsObject stored = await GetSingleByIdAsync(tableName, dso.Id, true);
            stored?.CloneDsObjectTo(dso);
        }

        public Task ReloadObjectAsync(DsObject dso) => ReloadObjectAsync("objects", dso);

        public async Task<DsObject> GetSingleByIdAsync(string tableName, Guid? id, bool includeDeleted = false)
        {
            // includeDeleted true maps to deleted: null (both kinds), false to deleted: false
            // (live only). A null id is sent as NULL, and = never matches NULL, so it finds
            // nothing.
            return (await SelectAsync(tableName, null, null, "[o].[object_id] = @id", new Dictionary<string, object> { ["@id"] = id },
                includeDeleted ? null : false, true)).FirstOrDefault();
        }

        public Task<DsObject> GetSingleByIdAsync(Guid? id, bool includeDeleted = false) => GetSingleByIdAsync("objects", id, includeDeleted);

        public async Task<DsObject> GetSingleAsync(DsQuery query = null)
        {
            // No sort is passed, so which match TOP 1 returns is left to the server.
            return (await SelectAsync(QueryTable(query), query, null, single: true)).FirstOrDefault();
        }

        /// <summary>
        /// A null query reads every live object of the objects table.
        /// </summary>
        public Task<List<DsObject>> GetManyAsync(DsQuery query, DsOrderBy orderby = null) => SelectAsync(QueryTable(query), query, orderby);

        public async Task<int> GetCountAsync(DsQuery query)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // SelectSql adds @is_deleted to this same dictionary before DataReader copies it into
            // the command; no sort is passed, as a count needs none.
            using (DataReader dr = new DataReader(SelectSql("COUNT(*) AS [count]", QueryTable(query), query, null, null, parameters, false),
                Settings.SqlConnectionString, parameters))
            {
                // A failed query yields 0 here, but ThrowOnError then throws instead of returning
                // it.
                int count = await dr.DataReadyAsync() && await dr.ReadAsync() ? dr.Value<int>("count") : 0;
                ThrowOnError(dr, nameof(GetCountAsync));
                return count;
            }
        }


        //Lineage methods
        public async Task<List<DsObject>> GetDescendantsAsync(Guid? ancestorId, DsQuery query, DsOrderBy orderby = null, int depth = -1)
        {
            // Lineage is stored as dot-joined Guid text, so a substring match finds the ancestor
            // at any level. A null ancestorId gives %% and matches every non-null lineage.
            string condition = "[o].[object_lineage] LIKE @ancestor";
            Dictionary<string, object> parameters = new Dictionary<string, object> { ["@ancestor"] = $"%{ancestorId}%" };
            // -1 means no limit. Otherwise the limit is relative: an ancestor at depth 2 with
            // depth 1 allows object_depth up to 3, its children only. A missing ancestor counts as
            // depth 0.
            if (depth > -1)
            {
                condition += " AND [o].[object_depth] <= @depth";
                parameters["@depth"] = ((await GetSingleByIdAsync(QueryTable(query), ancestorId, true))?.Depth ?? 0) + depth;
            }
            return await SelectAsync(QueryTable(query), query, orderby, condition, parameters);
        }

        public Task<List<DsObject>> GetDescendantsAsync(DsObject dso, DsQuery query, DsOrderBy orderby = null, int depth = -1) =>
            GetDescendantsAsync(dso.Id, query, orderby, depth);

        public Task<List<DsObject>> GetChildrenAsync(DsObject dso, DsQuery query, DsOrderBy orderby = null) =>
            GetChildrenAsync(dso.Id, query, orderby);

        /// <summary>
        /// A null parentId compares with = NULL and returns nothing; root objects cannot be listed
        /// this way.
        /// </summary>
        public Task<List<DsObject>> GetChildrenAsync(Guid? parentId, DsQuery query, DsOrderBy orderby = null) =>
            SelectAsync(QueryTable(query), query, orderby, "[o].[object_parent_id] = @parentId", new Dictionary<string, object> { ["@parentId"] = parentId });

        /// <summary>
        /// The ancestors come root first, in the order of the object's Lineage.
        /// </summary>
        public async Task<List<DsObject>> GetAncestorsAsync(DsObject dso, DsQuery query)
        {
            // Returns early because an empty IN () list is not valid SQL.
            if (!dso.Lineage.Any())
            {
                return new List<DsObject>();
            }
            // One parameter per ancestor, named @ancestor0, @ancestor1 and so on, matched by a
            // generated IN list.
            Dictionary<string, object> parameters = dso.Lineage.Select((id, i) => (id, i)).ToDictionary(a => "@ancestor" + a.i, a => (object)a.id);
            // Root-first order comes from sorting on stored depth. Deleted ancestors and those the
            // query rejects are missing from the result.
            return await SelectAsync(QueryTable(query), query, new DsOrderBy { Orderby = "[o].[object_depth] ASC" },
                $"[o].[object_id] IN ({string.Join(", ", parameters.Keys)})", parameters);
        }

        public async Task<List<DsObject>> GetAncestorsAsync(Guid? dsoId, DsQuery query)
        {
            // Includes deleted rows so a deleted object's ancestors can still be found; an unknown
            // id gives an empty list.
            DsObject dso = await GetSingleByIdAsync(QueryTable(query), dsoId, true);
            return dso == null ? new List<DsObject>() : await GetAncestorsAsync(dso, query);
        }

        /// <summary>
        /// Recomputes Lineage and Depth of every object under the parent, all the way down.
        /// </summary>
        public async Task UpdateLineagesAsync(string tableName, Guid? parentId = null)
        {
            // Computed once per level and shared by all children of this parent.
            List<Guid> lineage = await LineageUnderAsync(tableName, parentId);
            // Roots need IS NULL because = NULL never matches; deleted: null relinks deleted
            // objects as well.
            List<DsObject> children = await SelectAsync(tableName, null, null,
                parentId == null ? "[o].[object_parent_id] IS NULL" : "[o].[object_parent_id] = @parentId",
                new Dictionary<string, object> { ["@parentId"] = parentId }, null);
            foreach (DsObject child in children)
            {
                // A parent B whose lineage is [A] gives each child [A, B] and depth 2.
                child.Lineage.Clear();
                child.Lineage.AddRange(lineage);
                child.Depth = lineage.Count;
                // Only children whose values changed are written; unchanged ones cost a read but
                // no write.
                if (child.IsDirty)
                {
                    await WriteAsync(tableName, child);
                }
                // Recurses after the write, so the grandchildren's LineageUnderAsync reads this
                // child's new lineage. Every node of the subtree is visited, one query per level
                // and node.
                await UpdateLineagesAsync(tableName, child.Id);
            }
        }

        public Task UpdateLineagesAsync(Guid? parentId = null) => UpdateLineagesAsync("objects", parentId);


        //Save
        public async Task SaveAsync(string tableName, IList<DsObject> dsos)
        {
            // List order matters: a new parent must come before its new children so their lineage
            // lookup finds its row.
            foreach (DsObject dso in dsos.Where(d => d.IsDirty))
            {
                // Only a stored object can have descendants, so a new one never triggers the
                // subtree update.
                bool parentChanged = !dso.IsNew && dso.ParentId != dso.OriginalParentId;
                bool usesLineage = Settings.TableUsesLineageFeatures(tableName);
                if (usesLineage)
                {
                    // Built from the parent's stored row, not from any parent instance in memory.
                    List<Guid> lineage = await LineageUnderAsync(tableName, dso.ParentId);
                    dso.Lineage.Clear();
                    dso.Lineage.AddRange(lineage);
                    dso.Depth = lineage.Count;
                }

                // When the table does not use lineage, Lineage and Depth are written as the object
                // holds them.
                await WriteAsync(tableName, dso);

                // Comes after the write, since the descendants' lineage is read from this object's
                // new row.
                if (usesLineage && parentChanged)
                {
                    await UpdateLineagesAsync(tableName, dso.Id);
                }
            }
        }

        public Task SaveAsync(string tableName, DsObject dso) => SaveAsync(tableName, new List<DsObject> { dso });

        public Task SaveAsync(DsObject dso) => SaveAsync("objects", dso);

        public Task SaveAsync(IList<DsObject> dsos) => SaveAsync("objects", dsos);


        //Incrementing property values
        public Task<List<DsObject>> IncrementDecimalValueAsync(string propName, decimal increment, DsQuery query, DsOrderBy orderby = null) =>
            ChangeValuesAsync(propName, p => p.DecimalValue += increment, query, orderby);

        public Task<List<DsObject>> IncrementDoubleValueAsync(string propName, double increment, DsQuery query, DsOrderBy orderby = null) =>
            ChangeValuesAsync(propName, p => p.DoubleValue += increment, query, orderby);

        /// <summary>
        /// On a null IntValue the lifted += keeps null, so the property stays null; the same holds
        /// for the other increments.
        /// </summary>
        public Task<List<DsObject>> IncrementIntValueAsync(string propName, int increment, DsQuery query, DsOrderBy orderby = null) =>
            ChangeValuesAsync(propName, p => p.IntValue += increment, query, orderby);

        public Task<List<DsObject>> IncrementLongValueAsync(string propName, long increment, DsQuery query, DsOrderBy orderby = null) =>
            ChangeValuesAsync(propName, p => p.LongValue += increment, query, orderby);

        /// <summary>
        /// Adds whole units, as SQL Server's DATEADD does: the fraction of the increment is dropped,
        /// a quarter is three months, a week seven days, and DayOfYear, Day and Weekday add days.
        /// </summary>
        public Task<List<DsObject>> IncrementDateTimeValueAsync(string propName, IDataStore.DateTimeIncrements dateIncrement, double increment,
            DsQuery query, DsOrderBy orderby = null)
        {
            // The cast drops the fraction toward zero: 2.9 adds 2 units and -1.5 subtracts 1. A
            // null DateTimeValue stays null through the ?. calls.
            int units = (int)increment;
            return ChangeValuesAsync(propName, p => p.DateTimeValue = dateIncrement switch
            {
                IDataStore.DateTimeIncrements.Year => p.DateTimeValue?.AddYears(units),
                IDataStore.DateTimeIncrements.Quarter => p.DateTimeValue?.AddMonths(3 * units),
                IDataStore.DateTimeIncrements.Month => p.DateTimeValue?.AddMonths(units),
                IDataStore.DateTimeIncrements.Week => p.DateTimeValue?.AddDays(7 * units),
                IDataStore.DateTimeIncrements.Hour => p.DateTimeValue?.AddHours(units),
                IDataStore.DateTimeIncrements.Minute => p.DateTimeValue?.AddMinutes(units),
                IDataStore.DateTimeIncrements.Second => p.DateTimeValue?.AddSeconds(units),
                IDataStore.DateTimeIncrements.Millisecond => p.DateTimeValue?.AddMilliseconds(units),
                _ => p.DateTimeValue?.AddDays(units)
            }, query, orderby);
        }


        //Updating property values
        public Task<List<DsObject>> UpdateBoolValueAsync(string propName, bool? value, DsQuery query, DsOrderBy orderby = null) =>
            ChangeValuesAsync(propName, p => p.BoolValue = value, query, orderby);

        /// <summary>
        /// Each update sets the same value on every match through ChangeValuesAsync; passing null
        /// stores null.
        /// </summary>
        public Task<List<DsObject>> UpdateDateTimeValueAsync(string propName, DateTimeOffset? value, DsQuery query, DsOrderBy orderby = null) =>
            ChangeValuesAsync(propName, p => p.DateTimeValue = value, query, orderby);

        public Task<List<DsObject>> UpdateDecimalValueAsync(string propName, decimal? value, DsQuery query, DsOrderBy orderby = null) =>
            ChangeValuesAsync(propName, p => p.DecimalValue = value, query, orderby);

        public Task<List<DsObject>> UpdateDoubleValueAsync(string propName, double? value, DsQuery query, DsOrderBy orderby = null) =>
            ChangeValuesAsync(propName, p => p.DoubleValue = value, query, orderby);

        public Task<List<DsObject>> UpdateIntValueAsync(string propName, int? value, DsQuery query, DsOrderBy orderby = null) =>
            ChangeValuesAsync(propName, p => p.IntValue = value, query, orderby);

        public Task<List<DsObject>> UpdateGuidValueAsync(string propName, Guid? value, DsQuery query, DsOrderBy orderby = null) =>
            ChangeValuesAsync(propName, p => p.GuidValue = value, query, orderby);

        public Task<List<DsObject>> UpdateLongValueAsync(string propName, long? value, DsQuery query, DsOrderBy orderby = null) =>
            ChangeValuesAsync(propName, p => p.LongValue = value, query, orderby);

        public Task<List<DsObject>> UpdateTextValueAsync(string propName, string value, DsQuery query, DsOrderBy orderby = null) =>
            ChangeValuesAsync(propName, p => p.TextValue = value, query, orderby);


        //Delete, undelete, and purge
        public Task DeleteAsync(string tableName, DsObject dso) => SetDeletedAsync(tableName, dso, true);

        public Task DeleteAsync(DsObject dso) => DeleteAsync("objects", dso);

        public Task DeleteAsync(string tableName, Guid? objectId) => SetDeletedAsync(tableName, objectId, true);

        public Task DeleteAsync(Guid? objectId) => DeleteAsync("objects", objectId);

        /// <summary>
        /// Returns the objects whose flag was changed, as saved.
        /// </summary>
        public Task<List<DsObject>> DeleteAsync(DsQuery query) => SetDeletedAsync(query, true);

        public Task UndeleteAsync(string tableName, DsObject dso) => SetDeletedAsync(tableName, dso, false);

        public Task UndeleteAsync(DsObject dso) => UndeleteAsync("objects", dso);

        public Task UndeleteAsync(string tableName, Guid? objectId) => SetDeletedAsync(tableName, objectId, false);

        public Task UndeleteAsync(Guid? objectId) => UndeleteAsync("objects", objectId);

        public Task<List<DsObject>> UndeleteAsync(DsQuery query) => SetDeletedAsync(query, false);

        public async Task PurgeObjectAsync(string tableName, DsObject dso)
        {
            // Removes the row itself, unlike DeleteAsync, which only sets object_is_deleted.
            using (DataReader dr = new DataReader($"delete from {Table(tableName)} where [object_id] = @id", Settings.SqlConnectionString,
                new Dictionary<string, object> { ["@id"] = dso.Id }))
            {
                await dr.ExecuteAsync();
                ThrowOnError(dr, nameof(PurgeObjectAsync));
            }
            // With a null Id, later by-id calls on this instance match no row.
            dso.Id = null;
        }

        public Task PurgeObjectAsync(DsObject dso) => PurgeObjectAsync("objects", dso);

        public async Task PurgeAsync(DsQuery query)
        {
            // deleted: null purges deleted and live matches alike; a null query matches every row
            // of the objects table. Each row is removed by its own statement.
            foreach (DsObject dso in await SelectAsync(QueryTable(query), query, null, deleted: null))
            {
                await PurgeObjectAsync(QueryTable(query), dso);
            }
        }


        //OPENJSON WITH fields, one per property kind
        public static string GetCrossApplyWithBoolProp(string propertyName) => GetCrossApplyWithField(propertyName, "bit");

        /// <summary>
        /// Each of these helpers pairs a property kind with the SQL type OPENJSON converts the JSON
        /// value to.
        /// </summary>
        public static string GetCrossApplyWithDateTimeProp(string propertyName) => GetCrossApplyWithField(propertyName, "datetimeoffset");

        public static string GetCrossApplyWithDecimalProp(string propertyName) => GetCrossApplyWithField(propertyName, "decimal(38, 10)");

        public static string GetCrossApplyWithDoubleProp(string propertyName) => GetCrossApplyWithField(propertyName, "float");

        public static string GetCrossApplyWithGuidProp(string propertyName) => GetCrossApplyWithField(propertyName, "uniqueidentifier");

        public static string GetCrossApplyWithIntProp(string propertyName) => GetCrossApplyWithField(propertyName, "int");

        public static string GetCrossApplyWithLongProp(string propertyName) => GetCrossApplyWithField(propertyName, "bigint");

        public static string GetCrossApplyWithTextProp(string propertyName) => GetCrossApplyWithField(propertyName, "nvarchar(max)");

        /// <summary>
        /// For example, Age as int gives [Age] int '$."Age"'. The field takes the property's name, so
        /// query and sort text can name it unqualified.
        /// </summary>
        private static string GetCrossApplyWithField(string propertyName, string sqlType) =>
            $"[{propertyName?.Replace("]", "]]")}] {sqlType} '$.\"{Strings.SqlSanitize(propertyName)}\"'";


        //Private Methods
        private static string Table(string tableName) => $"[dbo].[datastore_{tableName.Replace("]", "]]")}]";

        /// <summary>
        /// A null query or a null TableName both mean the objects table.
        /// </summary>
        private static string QueryTable(DsQuery query) => query?.TableName ?? "objects";

        /// <summary>
        /// Builds the SELECT for a query, a sort and a condition of the store's own. Properties are
        /// read through one OPENJSON WITH list holding each field the query and the sort name.
        /// deleted: false leaves deleted objects out, true reads only those, null reads both.
        /// </summary>
        private static string SelectSql(string columns, string tableName, DsQuery query, DsOrderBy orderby, string condition,
            Dictionary<string, object> parameters, bool? deleted)
        {
            // Distinct drops a field that the query and the sort both name, so it appears once in
            // the WITH list.
            List<string> fields = (query?.CrossApplyWithFields ?? new List<string>()).Concat(orderby?.CrossApplyWithFields ?? new List<string>()).Distinct().ToList();
            List<string> conditions = new List<string>();
            if (deleted != null)
            {
                conditions.Add("[o].[object_is_deleted] = @is_deleted");
                // Written into the caller's dictionary, which the command is later built from.
                parameters["@is_deleted"] = deleted.Value;
            }
            if (condition != null)
            {
                conditions.Add(condition);
            }
            if (Strings.HasValue(query?.Query))
            {
                // The parentheses keep an OR inside the query from binding across the ANDs around
                // it.
                conditions.Add($"({query.Query})");
            }
            // For example, a query and a sort on Goals give SELECT [o].* FROM
            // [dbo].[datastore_objects] AS [o] CROSS APPLY OPENJSON([o].[object_properties]) WITH
            // ([Goals] int '$."Goals"') AS [x] WHERE [o].[object_is_deleted] = @is_deleted AND
            // (query) ORDER BY sort.
            return $"SELECT {columns} FROM {Table(tableName)} AS [o]" +
                (fields.Any() ? $" CROSS APPLY OPENJSON([o].[object_properties]) WITH ({string.Join(", ", fields)}) AS [x]" : "") +
                (conditions.Any() ? " WHERE " + string.Join(" AND ", conditions) : "") +
                (Strings.HasValue(orderby?.Orderby) ? " ORDER BY " + orderby.Orderby : "");
        }

        /// <summary>
        /// caller names the public method in error messages, for example GetManyAsync.
        /// </summary>
        private async Task<List<DsObject>> SelectAsync(string tableName, DsQuery query, DsOrderBy orderby, string condition = null,
            Dictionary<string, object> parameters = null, bool? deleted = false, bool single = false, [CallerMemberName] string caller = "")
        {
            List<DsObject> dsos = new List<DsObject>();
            // Replaced so SelectSql always has a dictionary to add @is_deleted to.
            parameters = parameters ?? new Dictionary<string, object>();
            using (DataReader dr = new DataReader(SelectSql(single ? "TOP 1 [o].*" : "[o].*", tableName, query, orderby, condition, parameters, deleted),
                Settings.SqlConnectionString, parameters))
            {
                // False both for no rows and for a failure; ThrowOnError below tells them apart.
                if (await dr.DataReadyAsync())
                {
                    while (await dr.ReadAsync())
                    {
                        dsos.Add(ReadObject(dr));
                    }
                }
                ThrowOnError(dr, caller);
            }
            return dsos;
        }

        /// <summary>
        /// Changes the named property of every object that matches and stores them, in order.
        /// </summary>
        private async Task<List<DsObject>> ChangeValuesAsync(string propName, Action<DsProperty> change, DsQuery query, DsOrderBy orderby)
        {
            // Only live objects are changed, since GetManyAsync leaves deleted ones out.
            List<DsObject> dsos = await GetManyAsync(query, orderby);
            foreach (DsObject dso in dsos)
            {
                change(dso[propName]);
            }
            // Objects the change left clean are skipped by SaveAsync; the rest are reloaded, so
            // the returned list shows stored values.
            await SaveAsync(QueryTable(query), dsos);
            return dsos;
        }

        /// <summary>
        /// The stored object is changed, so an instance that is out of date still counts; the
        /// instance then gets the flag as stored, and keeps any other change it holds.
        /// </summary>
        private async Task SetDeletedAsync(string tableName, DsObject dso, bool deleted)
        {
            await SetDeletedAsync(tableName, dso.Id, deleted);
            // Setting both the current and the original value keeps the flag from making the
            // instance dirty.
            dso.IsDeleted = dso.OriginalIsDeleted = deleted;
        }

        private async Task SetDeletedAsync(string tableName, Guid? objectId, bool deleted)
        {
            // Deleted rows are included so undeleting can find them; an unknown id does nothing
            // and raises no error.
            DsObject dso = await GetSingleByIdAsync(tableName, objectId, true);
            if (dso != null)
            {
                // A fresh copy is saved, so unsaved edits on the caller's instance are not
                // written.
                dso.IsDeleted = deleted;
                await SaveAsync(tableName, dso);
            }
        }

        /// <summary>
        /// Deleting looks among the objects not deleted, undeleting among the deleted ones.
        /// </summary>
        private async Task<List<DsObject>> SetDeletedAsync(DsQuery query, bool deleted)
        {
            // Deleting selects live objects and undeleting selects deleted ones, so each object
            // changes its flag.
            List<DsObject> dsos = await SelectAsync(QueryTable(query), query, null, deleted: !deleted);
            dsos.ForEach(dso => dso.IsDeleted = deleted);
            await SaveAsync(QueryTable(query), dsos);
            return dsos;
        }

        /// <summary>
        /// Current and Original* fields both get the stored values, so the object starts clean.
        /// </summary>
        private static DsObject ReadObject(DataReader dr)
        {
            // IsNew false makes the next save an update rather than an insert.
            DsObject dso = new DsObject { IsNew = false };
            dso.Id = dso.OriginalId = dr.Value<Guid?>("object_id");
            dso.ParentId = dso.OriginalParentId = dr.Value<Guid?>("object_parent_id");
            dso.OwnerId = dso.OriginalOwnerId = dr.Value<Guid?>("object_owner_id");
            dso.ObjectType = dso.OriginalObjectType = dr.Value<string>("object_type");
            // These columns are not null in the table, so they are read as non-nullable values.
            dso.CreateDate = dso.OriginalCreateDate = dr.Value<DateTimeOffset>("object_create_date");
            dso.LastDate = dso.OriginalLastDate = dr.Value<DateTimeOffset>("object_last_date");
            dso.IsDeleted = dso.OriginalIsDeleted = dr.Value<bool>("object_is_deleted");
            dso.IsPrivate = dso.OriginalIsPrivate = dr.Value<bool>("object_is_private");
            dso.IsReadOnly = dso.OriginalIsReadOnly = dr.Value<bool>("object_is_readonly");
            dso.Sort = dso.OriginalSort = dr.Value<int>("object_sort");
            dso.Depth = dso.OriginalDepth = dr.Value<int>("object_depth");
            // Stored as dot-joined Guids: a.b gives [a, b]; NULL or empty text gives an empty
            // lineage.
            foreach (string id in (dr.Value<string>("object_lineage") ?? "").Split('.', StringSplitOptions.RemoveEmptyEntries))
            {
                dso.Lineage.Add(Guid.Parse(id));
            }
            // A copy, so later changes to Lineage can be compared with the stored value.
            dso.OriginalLineage.AddRange(dso.Lineage);
            dso.DeserializeProperties(dr.Value<string>("object_properties"));
            return dso;
        }

        /// <summary>
        /// Inserts a new object or updates a stored one, then reads it back so that it is clean.
        /// </summary>
        private async Task WriteAsync(string tableName, DsObject dso, [CallerMemberName] string caller = "")
        {
            // Stamped before the parameters are built, so the new time is the one written.
            dso.LastDate = DateTimeOffset.UtcNow;
            Dictionary<string, object> columns = new Dictionary<string, object>
            {
                ["@object_id"] = dso.Id,
                ["@object_parent_id"] = dso.ParentId,
                ["@object_owner_id"] = dso.OwnerId,
                ["@object_type"] = dso.ObjectType,
                ["@object_create_date"] = dso.CreateDate,
                ["@object_last_date"] = dso.LastDate,
                ["@object_lineage"] = string.Join(".", dso.Lineage),
                ["@object_is_deleted"] = dso.IsDeleted,
                ["@object_is_private"] = dso.IsPrivate,
                ["@object_is_readonly"] = dso.IsReadOnly,
                ["@object_sort"] = dso.Sort,
                ["@object_depth"] = dso.Depth,
                ["@object_properties"] = dso.SerializeProperties(),
            };
            // CreateDate is written as the object holds it. Column names come from the keys
            // without the @: @object_sort becomes [object_sort].
            string sql = dso.IsNew
                ? $"insert into {Table(tableName)} ({string.Join(", ", columns.Keys.Select(k => $"[{k.Substring(1)}]"))}) values ({string.Join(", ", columns.Keys)})"
                : $"update {Table(tableName)} set {string.Join(", ", columns.Keys.Skip(1).Select(k => $"[{k.Substring(1)}] = {k}"))} where [object_id] = @object_id";
            using (DataReader dr = new DataReader(sql, Settings.SqlConnectionString, columns))
            {
                await dr.ExecuteAsync();
                ThrowOnError(dr, caller);
            }
            // The reload copies the stored row back, so the instance ends up clean and no longer
            // new.
            await ReloadObjectAsync(tableName, dso);
        }

        /// <summary>
        /// The lineage of an object under the parent: the parent's own lineage, then the parent.
        /// </summary>
        private async Task<List<Guid>> LineageUnderAsync(string tableName, Guid? parentId)
        {
            // An object with no parent is a root, with empty lineage and depth 0.
            if (parentId == null)
            {
                return new List<Guid>();
            }
            // Deleted parents still count. A parent P with lineage [R] gives [R, P]; a parent with
            // no row gives [P], depth 1.
            List<Guid> lineage = (await GetSingleByIdAsync(tableName, parentId, true))?.Lineage ?? new List<Guid>();
            lineage.Add(parentId.Value);
            return lineage;
        }

        private bool TableExists(string tableName)
        {
            // Looks only in the dbo schema, under the datastore_ prefix that Table adds.
            using (DataReader dr = new DataReader("SELECT COUNT(*) AS [count] FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = @name",
                Settings.SqlConnectionString, new Dictionary<string, object> { ["@name"] = "datastore_" + tableName }))
            {
                // The short-circuit skips Read and Value once a step fails; the error is raised
                // next.
                bool exists = dr.DataReady() && dr.Read() && dr.Value<int>("count") > 0;
                ThrowOnError(dr, nameof(DataStore));
                return exists;
            }
        }

        private void Execute(string sql, Dictionary<string, object> parameters = null)
        {
            using (DataReader dr = new DataReader(sql, Settings.SqlConnectionString, parameters))
            {
                dr.Execute();
                ThrowOnError(dr, nameof(DataStore));
            }
        }

        /// <summary>
        /// DataReader keeps a failure in LastError; it reaches the caller as an exception in the
        /// same form as DsMigration's.
        /// </summary>
        private static void ThrowOnError(DataReader dr, string method)
        {
            // For example, a failed write while saving gives Halide.DataStore.SaveAsync() => and
            // the database's message.
            if (dr.LastError.HasValue())
            {
                throw new Exception($"Halide.DataStore.{method}() => " + dr.LastError);
            }
        }
    }
}
