using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Halide
{
	/// <summary>
	/// A method for storing and retrieving database-independent data.
	/// </summary>
	public interface IDataStore
	{
		#region Properties

		/// <summary>
		/// Settings used to control DataStore.
		/// </summary>
		public DataStoreSettings Settings { get; set; }

		/// <summary>
		/// The version of SQL Server this DataStore is connecting to.
		/// </summary>
		string SqlServerVersion { get; set; }

		#endregion
		
		#region Create, read, update, and delete

		/// <summary>
		/// Retrieves one DsObject by Id from the specified table.
		/// </summary>
		/// <param name="tableName">The name of the requested table.</param>
		/// <param name="dso">The DsObject to reload.</param>
		public Task ReloadObjectAsync(string tableName, DsObject dso);

		/// <summary>
		/// Retrieves one DsObject by Id.
		/// </summary>
		/// <param name="dso">The DsObject to reload.</param>
		public Task ReloadObjectAsync(DsObject dso);

		/// <summary>
		/// Retrieves one DsObject by Id from the specified table.
		/// </summary>
		/// <param name="tableName">The name of the requested table.</param>
		/// <param name="id">The unique identifier of the object.</param>
		/// <param name="includeDeleted">Whether records flagged as deleted should be included.</param>
		public Task<DsObject> GetSingleByIdAsync(string tableName, Guid? id, bool includeDeleted = false);

		/// <summary>
		/// Retrieves one DsObject by Id.
		/// </summary>
		/// <param name="id">The unique identifier of the object.</param>
		/// <param name="includeDeleted">Whether records flagged as deleted should be included.</param>
		public Task<DsObject> GetSingleByIdAsync(Guid? id, bool includeDeleted = false);

		/// <summary>
		/// Retrieves one DsObject that matches the specified DsQuery. If multiple records match the
		/// query only the first record is returned.
		/// </summary>
		/// <param name="query">The DsQuery that results must match.</param>
		public Task<DsObject> GetSingleAsync(DsQuery query = null);

		/// <summary>
		/// Retrieves a List of DsObjects that match the specified DsQuery. If the query retrieves
		/// no results an empty List is returned.
		/// </summary>
		/// <param name="query">The DsQuery that results must match.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> GetManyAsync(DsQuery query, DsOrderBy orderby = null);

		/// <summary>
		/// Returns a count of objects that match the specified DsQuery.
		/// </summary>
		/// <param name="query">The DsQuery that results must match.</param>
		public Task<int> GetCountAsync(DsQuery query);

		#endregion

		#region Lineage methods

		/// <summary>
		/// Returns all descendant objects that match the specified criteria.
		/// </summary>
		/// <param name="ancestorId">The Id of the ancestor.</param>
		/// <param name="query">The DsQuery that results must match.</param>
		/// <param name="depth">
		/// Descendants are stored in the Lineage property as a period-separated sequence of item Ids.
		/// This parameter allows the method to return only those items the specified distance from
		/// the ancestor. For example, if the depth is set to 1 only the ancestor's children will be
		/// returned, where 2 means children and grandchildren. A depth of -1 results in all descendants
		/// being retrieved.
		/// </param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> GetDescendantsAsync(Guid? ancestorId, DsQuery query,
				DsOrderBy orderby = null, int depth = -1);

		/// <summary>
		/// Returns all descendant objects that match the specified criteria.
		/// </summary>
		/// <param name="dso">The ancestor.</param>
		/// <param name="query">The DsQuery that results must match.</param>
		/// <param name="depth">
		/// Descendants are stored in the Lineage property as a period-separated sequence of item Ids.
		/// This parameter allows the method to return only those items the specified distance from
		/// the ancestor. For example, if the depth is set to 1 only the ancestor's children will be
		/// returned, where 2 means children and grandchildren. A depth of -1 results in all descendants
		/// being retrieved.
		/// </param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> GetDescendantsAsync(DsObject dso, DsQuery query,
				DsOrderBy orderby = null, int depth = -1);

		/// <summary>
		/// Returns all children (descendants with a depth of 1) that match the specified criteria.
		/// </summary>
		/// <param name="dso">The parent of the collection of children.</param>
		/// <param name="query">The DsQuery that results must match.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> GetChildrenAsync(DsObject dso, DsQuery query,
				DsOrderBy orderby = null);

		/// <summary>
		/// Returns all children (descendants with a depth of 1) that match the specified criteria.
		/// </summary>
		/// <param name="parentId">The Id of the parent of the collection of children.</param>
		/// <param name="query">The DsQuery that results must match.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> GetChildrenAsync(Guid? parentId, DsQuery query,
				DsOrderBy orderby = null);

		/// <summary>
		/// Returns all ancestor objects that match the specified criteria.
		/// </summary>
		/// <param name="dso">The object for which ancestors should be returned.</param>
		/// <param name="query">The DsQuery that results must match.</param>
		public Task<List<DsObject>> GetAncestorsAsync(DsObject dso, DsQuery query);

		/// <summary>
		/// Returns all ancestor objects that match the specified criteria.
		/// </summary>
		/// <param name="dsoId">The Id of the object for which ancestors should be returned.</param>
		/// <param name="query">The DsQuery that results must match.</param>
		public Task<List<DsObject>> GetAncestorsAsync(Guid? dsoId, DsQuery query);
		
		/// <summary>
		/// Updates the lineage for all records that share the specified parent.
		/// </summary>
		/// <param name="tableName">The name of the table to retrieve information from.</param>
		/// <param name="parentId">
		/// The parent of the objects for which lineage should be updated. The default value of NULL is
		/// provided so that this method can be used to initially populate lineage.
		/// </param>
		public Task UpdateLineagesAsync(string tableName, Guid? parentId = null);

		/// <summary>
		/// Updates the lineage for all records that share the specified parent.
		/// </summary>
		/// <param name="parentId">
		/// The parent of the objects for which lineage should be updated. The default value of NULL is
		/// provided so that this method can be used to initially populate lineage.
		/// </param>
		public Task UpdateLineagesAsync(Guid? parentId = null);

		#endregion

		#region Save

		/// <summary>
		/// Inserts or updates a List of DsObjects in the specified table. Also processes updates to
		/// lineage.
		/// </summary>
		/// <param name="tableName">The name of the table containing the object.</param>
		/// <param name="dsos">A list of DsObjects to insert or update.</param>
		public Task SaveAsync(string tableName, IList<DsObject> dsos);

		/// <summary>
		/// Inserts or updates a DsObject in the specified table. Also processes updates to lineage.
		/// </summary>
		/// <param name="tableName">The name of the table containing the object.</param>
		/// <param name="dso">The DsObject to insert or update.</param>
		public Task SaveAsync(string tableName, DsObject dso);

		/// <summary>
		/// Inserts or updates a DsObject in the table specified by its partition. Also processes
		/// updates to lineage.
		/// </summary>
		/// <param name="dso">The DsObject to insert or update.</param>
		public Task SaveAsync(DsObject dso);

		/// <summary>
		/// Inserts or updates a List of DsObjects in the table specified by their partitions. Also
		/// processes updates to lineage.
		/// </summary>
		/// <param name="dsos">A List of DsObjects to insert or update.</param>
		public Task SaveAsync(IList<DsObject> dsos);

		#endregion

		#region Incrementing property values

		/// <summary>
		/// Adds a specified amount to a DecimalProp property value for all items that match a given
		/// query. Supports any numeral (integer, decimal, etc).
		/// </summary>
		/// <param name="propName">The name of the decimal property.</param>
		/// <param name="increment">The amount to add.</param>
		/// <param name="query">The DsQuery of the items to be incremented.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> IncrementDecimalValueAsync(string propName, decimal increment,
				DsQuery query, DsOrderBy orderby = null);

		/// <summary>
		/// Adds a specified amount to a DoubleProp property value for all items that match a given
		/// query. Supports any numeral (integer, decimal, etc).
		/// </summary>
		/// <param name="propName">The name of the double property.</param>
		/// <param name="increment">The amount to add.</param>
		/// <param name="query">The DsQuery of the items to be incremented.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> IncrementDoubleValueAsync(string propName, double increment,
				DsQuery query, DsOrderBy orderby = null);

		/// <summary>
		/// Adds a specified amount to an IntProp property value for all items that match a given
		/// query. Supports any numeral (integer, decimal, etc).
		/// </summary>
		/// <param name="propName">The name of the int property.</param>
		/// <param name="increment">The amount to add.</param>
		/// <param name="query">The DsQuery of the items to be incremented.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> IncrementIntValueAsync(string propName, int increment,
				DsQuery query, DsOrderBy orderby = null);

		/// <summary>
		/// Adds a specified amount to an LongProp property value for all items that match a given
		/// query. Supports any numeral (integer, decimal, etc).
		/// </summary>
		/// <param name="propName">The name of the long property.</param>
		/// <param name="increment">The amount to add.</param>
		/// <param name="query">The DsQuery of the items to be incremented.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> IncrementLongValueAsync(string propName, long increment,
				DsQuery query, DsOrderBy orderby = null);

		/// <summary>
		/// Adds a specified amount to a DateTimeOffsetProp property value for all items that match
		/// a given query.
		/// </summary>
		/// <param name="propName">The name of the datetime property.</param>
		/// <param name="dateIncrement">The amount to add (year, month, day, etc)</param>
		/// <param name="increment">The amount to add.</param>
		/// <param name="query">The DsQuery of the items to be incremented.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> IncrementDateTimeValueAsync(string propName,
				DateTimeIncrements dateIncrement, double increment, DsQuery query,
				DsOrderBy orderby = null);
		
		#endregion

		#region Updating property values

		/// <summary>
		/// Updates a BoolProp property value for all items that match a given query.
		/// </summary>
		/// <param name="propName">The name of the bool property.</param>
		/// <param name="value">The new value.</param>
		/// <param name="query">The DsQuery of the items to be updated.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> UpdateBoolValueAsync(string propName, bool? value,
				DsQuery query, DsOrderBy orderby = null);

		/// <summary>
		/// Updates a DateTimeOffsetProp property value for all items that match a given query.
		/// </summary>
		/// <param name="propName">The name of the datetime property.</param>
		/// <param name="value">The new value.</param>
		/// <param name="query">The DsQuery of the items to be updated.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> UpdateDateTimeValueAsync(string propName, DateTimeOffset? value,
				DsQuery query, DsOrderBy orderby = null);

		/// <summary>
		/// Updates a DecimalProp property value for all items that match a given query.
		/// </summary>
		/// <param name="propName">The name of the decimal property.</param>
		/// <param name="value">The new value.</param>
		/// <param name="query">The DsQuery of the items to be updated.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> UpdateDecimalValueAsync(string propName, decimal? value,
				DsQuery query, DsOrderBy orderby = null);

		/// <summary>
		/// Updates a DoubleProp property value for all items that match a given query.
		/// </summary>
		/// <param name="propName">The name of the double property.</param>
		/// <param name="value">The new value.</param>
		/// <param name="query">The DsQuery of the items to be updated.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> UpdateDoubleValueAsync(string propName, double? value,
				DsQuery query, DsOrderBy orderby = null);

		/// <summary>
		/// Updates an IntProp property value for all items that match a given query.
		/// </summary>
		/// <param name="propName">The name of the int property.</param>
		/// <param name="value">The new value.</param>
		/// <param name="query">The DsQuery of the items to be updated.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> UpdateIntValueAsync(string propName, int? value,
				DsQuery query, DsOrderBy orderby = null);

		/// <summary>
		/// Updates a GuidProp property value for all items that match a given query.
		/// </summary>
		/// <param name="propName">The name of the guid property.</param>
		/// <param name="value">The new value.</param>
		/// <param name="query">The DsQuery of the items to be updated.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> UpdateGuidValueAsync(string propName, Guid? value,
				DsQuery query, DsOrderBy orderby = null);

		/// <summary>
		/// Updates an LongProp property value for all items that match a given query.
		/// </summary>
		/// <param name="propName">The name of the long property.</param>
		/// <param name="value">The new value.</param>
		/// <param name="query">The DsQuery of the items to be updated.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> UpdateLongValueAsync(string propName, long? value,
				DsQuery query, DsOrderBy orderby = null);

		/// <summary>
		/// Updates a TextProp property value for all items that match a given query.
		/// </summary>
		/// <param name="propName">The name of the text property.</param>
		/// <param name="value">The new value.</param>
		/// <param name="query">The DsQuery of the items to be updated.</param>
		/// <param name="orderby">The DsOrderBy describing the sort order of the result set.</param>
		public Task<List<DsObject>> UpdateTextValueAsync(string propName, string value,
				DsQuery query, DsOrderBy orderby = null);

		#endregion

		#region Delete, undelete, and purge

		/// <summary>
		/// Marks an object as deleted. The record still resides in the database and can be restored
		/// by calling the Undelete methods. Deleted objects are not returned by default in any query.
		/// </summary>
		/// <param name="tableName">The name of the table containing the object to be marked as deleted.</param>
		/// <param name="dso">The object to be marked as deleted.</param>
		public Task DeleteAsync(string tableName, DsObject dso);

		/// <summary>
		/// Marks an object as deleted. The record still resides in the database and can be restored
		/// by calling the Undelete methods. Deleted objects are not returned by default in any query.
		/// </summary>
		/// <param name="dso">The object to be marked as deleted.</param>
		public Task DeleteAsync(DsObject dso);

		/// <summary>
		/// Marks an object as deleted. The record still resides in the database and can be restored
		/// by calling the Undelete methods. Deleted objects are not returned by default in any query.
		/// </summary>
		/// <param name="tableName">The name of the table containing the object to be marked as deleted.</param>
		/// <param name="objectId">The Id of the object to be marked as deleted.</param>
		public Task DeleteAsync(string tableName, Guid? objectId);

		/// <summary>
		/// Marks an object as deleted. The record still resides in the database and can be restored
		/// by calling the Undelete methods. Deleted objects are not returned by default in any query.
		/// </summary>
		/// <param name="objectId">The Id of the object to be marked as deleted.</param>
		public Task DeleteAsync(Guid? objectId);

		/// <summary>
		/// Marks one or more objects as deleted. The records still reside in the database and can be
		/// restored by calling the Undelete methods. Deleted objects are not returned by default in
		/// any query.
		/// </summary>
		/// <param name="query">Objects matching the query will be updated.</param>
		public Task<List<DsObject>> DeleteAsync(DsQuery query);

		
		/// <summary>
		/// Undeletes an object that was marked as deleted and makes it available in subsequent
		/// queries.
		/// </summary>
		/// <param name="tableName">
		/// The name of the table containing the object to be marked as not deleted.
		/// </param>
		/// <param name="dso">The object to be marked as not deleted.</param>
		public Task UndeleteAsync(string tableName, DsObject dso);

		/// <summary>
		/// Undeletes an object that was marked as deleted and makes it available in subsequent
		/// queries.
		/// </summary>
		/// <param name="dso">The object to be marked as not deleted.</param>
		public Task UndeleteAsync(DsObject dso);

		/// <summary>
		/// Undeletes an object that was marked as deleted and makes it available in subsequent
		/// queries.
		/// </summary>
		/// <param name="tableName">
		/// The name of the table containing the object to be marked as not deleted.
		/// </param>
		/// <param name="objectId">The Id of the object to be marked as not deleted.</param>
		public Task UndeleteAsync(string tableName, Guid? objectId);

		/// <summary>
		/// Undeletes an object that was marked as deleted and makes it available in subsequent
		/// queries.
		/// </summary>
		/// <param name="objectId">The Id of the object to be marked as not deleted.</param>
		public Task UndeleteAsync(Guid? objectId);

		/// <summary>
		/// Undeletes one or more objects that were marked as deleted and makes them available in
		/// subsequent queries.
		/// </summary>
		/// <param name="query">Objects matching the query will be undeleted.</param>
		public Task<List<DsObject>> UndeleteAsync(DsQuery query);


		/// <summary>
		/// Removes and object completely from the backend table and erases the Id.
		/// </summary>
		/// <param name="tableName">The table containing the object to be purged.</param>
		/// <param name="dso">The object to be purged.</param>
		public Task PurgeObjectAsync(string tableName, DsObject dso);

		/// <summary>
		/// Removes and object completely from the backend table and erases the Id.
		/// </summary>
		/// <param name="dso">The object to be purged.</param>
		public Task PurgeObjectAsync(DsObject dso);

		/// <summary>
		/// Removes one or more objects completely from the backend table and erases their Ids.
		/// </summary>
		/// <param name="query">Objects to be purged.</param>
		public Task PurgeAsync(DsQuery query);

		#endregion

		/// <summary>
		/// Lists the property kinds, one for each Update*ValueAsync method in this interface.
		/// Values follow the declared order (Bool = 0 through Text = 7), so inserting or reordering
		/// members changes the number of every member after the change.
		/// </summary>
		public enum AllTypes
		{
			Bool,
			DateTime,
			Decimal,
			Double,
			Guid,
			Integer,
			Long,
			Text
		}

		/// <summary>
		/// Lists the kinds that have an Increment*ValueAsync method: decimal, double, int and long.
		/// DateTime is not here because it has its own increment method, which also takes a
		/// DateTimeIncrements unit. Values follow the declared order, from Decimal = 0 to Long = 3.
		/// </summary>
		public enum NumericTypes
		{
			Decimal,
			Double,
			Integer,
			Long
		}

		/// <summary>
		/// Unit of the amount passed to IncrementDateTimeValueAsync, whose increment is a double.
		/// The member names match the SQL Server DATEADD date parts. Values follow the declared
		/// order, from Year = 0 to Millisecond = 10, so reordering changes them.
		/// </summary>
		public enum DateTimeIncrements
		{
			Year,
			Quarter,
			Month,
			DayOfYear,
			Day,
			Week,
			Weekday,
			Hour,
			Minute,
			Second,
			Millisecond
		}
	}
}
