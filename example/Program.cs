/*
 * Walks one small tree through the store: it saves a team and two players under it, lists players
 * by an integer property sorted high to low, increments one player's value, soft-deletes the other
 * and lists the team's remaining children.
 */
using System;
using System.Collections.Generic;
using Halide;
using SqlServerStandIn;

// The library runs here against the SQL Server stand-in; with a real server, leave out Register()
// and give a SQL Server connection string.
SqlServerStandInFactory.Register();
IDataStore store = new DataStore(new DataStoreSettings { SqlConnectionString = "Database=example", UseLineageFeatures = true });
Console.WriteLine($"Store ready, server version {store.SqlServerVersion}");

DsObject team = new DsObject { ObjectType = "team" };
team.Properties.Add(new TextProp("Name", "Falcons"));

DsObject ann = new DsObject { ObjectType = "player", ParentId = team.Id };
ann.Properties.Add(new TextProp("Name", "Ann"));
ann.Properties.Add(new IntProp("Goals", 7));

DsObject bob = new DsObject { ObjectType = "player", ParentId = team.Id };
bob["Name"].TextValue = "Bob";
bob["Goals"].IntValue = 3;

// The team is first in the list, so its row exists when the players' lineage is built by reading
// their parent from the database.
await store.SaveAsync(new List<DsObject> { team, ann, bob });
Console.WriteLine($"Saved {team["Name"].TextValue}, {ann["Name"].TextValue} (depth {ann.Depth}) and {bob["Name"].TextValue} (depth {bob.Depth})");

List<DsObject> scorers = await store.GetManyAsync(new DsQuery().IntProp("Goals").GreaterThan(0), new DsOrderBy().IntProp("Goals").Descending());
Console.WriteLine("Scorers, most goals first:");
scorers.ForEach(p => Console.WriteLine($"  {p["Name"].TextValue}: {p["Goals"].IntValue}"));

// Bob's 3 becomes 4; the returned list holds the objects as saved, and indexing it at 0 needs at
// least one match.
List<DsObject> incremented = await store.IncrementIntValueAsync("Goals", 1, new DsQuery().TextProp("Name").EqualTo("Bob"));
Console.WriteLine($"After a goal, Bob has {incremented[0]["Goals"].IntValue}");

await store.DeleteAsync(ann);
// Deleting only sets a flag, and reads leave flagged rows out by default, so this lists Bob alone.
List<DsObject> players = await store.GetChildrenAsync(team, null, new DsOrderBy().TextProp("Name").Ascending());
Console.WriteLine($"After deleting Ann, {team["Name"].TextValue} has {players.Count} player(s): {string.Join(", ", players.ConvertAll(p => p["Name"].TextValue))}");
