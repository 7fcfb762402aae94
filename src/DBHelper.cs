/*
 * Keeps one SQLite helper per database file name, cached in a static dictionary so later
 * GetInstance calls reuse it. The constructor creates the directory, opens or creates the file and
 * ensures the version table exists. If that fails, it deletes the file and recreates it once. Most
 * instance methods pass straight through to the connection. Register<T> and Drop<T> keep a
 * per-table version row in step with the real table, and ResetInstance closes and evicts a cached
 * helper.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SQLite4Unity3d;
using UnityEngine;

public class DBHelper
{
	/// <summary>
	/// Only the one-argument GetInstance appends this to the persistent data path, giving a
	/// trailing separator before the file name.
	/// </summary>
	private static readonly string DB_LOCATION = "/db/";

	private string filePath;

	private SQLiteConnection dbConnection;

	/// <summary>
	/// Created lazily on the first GetInstance call and keyed by file name alone, so a later call
	/// with the same name but another path returns the first helper.
	/// </summary>
	private static Dictionary<string, DBHelper> instances;

	/// <summary>
	/// Init DBHelper.
	/// </summary>
	/// <param name="fileName">File name.</param>
	public DBHelper(string path, string fileName) {
		if (!Directory.Exists(path)) {
			Directory.CreateDirectory(path);
		}

		try {
			// Path and file name are concatenated directly, so the path must already end with a
			// separator.
			dbConnection = new SQLiteConnection(path + fileName, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
			CreateVersionMetaTable();	// We must create this table before our first use or DBHelper.Register() and DBHelper.Drop() will crash
		}
		catch(Exception e) {
			UnityEngine.Debug.LogException(e);
			// Any failure while opening or creating the version table deletes the file, losing its
			// data, and builds a fresh database; a second failure escapes the constructor.
			File.Delete(path+fileName);
			dbConnection = new SQLiteConnection(path + fileName, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
			CreateVersionMetaTable();	// We must create this table before our first use or DBHelper.Register() and DBHelper.Drop() will crash
		}

		if ( dbConnection == null )
			throw new UnityException("DBHelper _dbConnection is null " + path + fileName);

		// TimeSpan(days, hours, minutes, seconds, milliseconds) gives a 300 ms busy timeout.
		dbConnection.BusyTimeout = new TimeSpan(0, 0, 0, 0, 300);
		Logger.Info("DBHelper " + path + fileName + " " + dbConnection.BusyTimeout );
	}

	/// <summary>
	/// Gets the singleton instance of a SQLite database helper.
	/// </summary>
	/// <returns>The <see cref="DBHelper"/>.</returns>
	/// <param name="dbFileName">Database file name.</param>
	public static DBHelper GetInstance(string dbFileName) {
		string path = StoragePath.persistentDataPath;
		return GetInstance(path + DBHelper.DB_LOCATION, dbFileName);
	}

	public static DBHelper GetInstance(string path, string dbFileName) {
		if(instances == null) {
			instances = new Dictionary<string, DBHelper>();
		}
		DBHelper helper = null;
		// On a miss, a helper is constructed and then cached; if the constructor throws, nothing
		// is added.
		if(!instances.TryGetValue(dbFileName, out helper)) {
			helper = new DBHelper(path, dbFileName);
			instances.Add(dbFileName, helper);
		}

		if(helper == null)
			throw new ArgumentNullException("Could not find or create DBHelper for " + dbFileName);
		if(helper.dbConnection == null)
			throw new ArgumentNullException("DB connection lost or could not be created for " + dbFileName);

		return helper;
	}

	public static void ResetInstance(string dbFileName)
	{
		if(instances != null && instances.ContainsKey(dbFileName))
		{
			// Closing before removal means the next GetInstance for this name opens a new
			// connection.
			instances[dbFileName].Close();
			instances.Remove(dbFileName);
		}
	}

	public int Execute(string query, params object[] args) {
		return dbConnection.Execute(query, args);
	}

	public T ExecuteScalar<T>(string query, params object[] args) {
		return dbConnection.ExecuteScalar<T>(query, args);
	}

	public List<T> Query<T>(string query, params object[] args) where T : new() {
		return dbConnection.Query<T>(query, args);
	}

	public int Insert(object obj) {
		return dbConnection.Insert(obj);
	}

	public int InsertAll<T>(List<T> objs) {
		return dbConnection.InsertAll(objs);
	}

	public int InsertOrUpdate(object obj) {
		return dbConnection.InsertOrReplace(obj);
	}

	public int Update(object obj) {
		return dbConnection.Update(obj);
	}

	public int Drop<T>() {
		// The version row goes first so that a later Register<T> finds no table, inserts exactly
		// one new row and calls AtUpdate(-1), instead of leaving a stale duplicate.
		dbConnection.Execute("DELETE FROM " + typeof(VersionTableSchema).Name + " WHERE TableName = ?", typeof(T).Name); // remove current table version
		return dbConnection.DropTable<T>();
	}

    public int Delete(object obj) {
        return dbConnection.Delete(obj);
    }

    public SQLite4Unity3d.TableMapping GetMapping<T>() {
        return dbConnection.GetMapping<T>();
    }

	/// <summary>
	/// One row per registered table, keyed by the type's simple name; the SQL table itself is named
	/// after this class.
	/// </summary>
	private class VersionTableSchema
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public string TableName { get; set; }
		public int TableVersion { get; set; }
	}

	public void Register<T>(DBTableBase tableClass) {
		string tableName = typeof(T).Name;
		// Whether the table exists is decided from sqlite_master, not from the version table.
		int tableExists = dbConnection.ExecuteScalar<int>("SELECT COUNT(1) FROM sqlite_master WHERE type='table' AND name=?", new object[] { tableName });
		if (tableExists == 0)
		{
			// The version row is written before the table is created, and AtUpdate(-1) runs only
			// once the table exists.
			dbConnection.Insert(new VersionTableSchema() { TableName = tableName, TableVersion = tableClass.GetVersion() });
			dbConnection.CreateTable<T>(CreateFlags.ImplicitIndex|CreateFlags.ImplicitPK);
			tableClass.AtUpdate(-1); // -1 means "new table"
		}
		else
		{
			List<VersionTableSchema> currentTableVersion = dbConnection.Query<VersionTableSchema>("SELECT * FROM " + typeof(VersionTableSchema).Name + " WHERE TableName = ?", tableName);
			Debug.Assert(currentTableVersion != null);
			Debug.Assert(currentTableVersion.Count <= 1);
			// Upgrades only move forward: with a stored 2 and a GetVersion of 3, AtUpdate(2) runs
			// and the row becomes 3. An equal or higher stored version, or a missing row, does
			// nothing.
			if (currentTableVersion != null && currentTableVersion.Count > 0 && currentTableVersion[0].TableVersion < tableClass.GetVersion())
			{
				tableClass.AtUpdate(currentTableVersion[0].TableVersion);
				// Reusing the existing Id makes this overwrite that row rather than add a second
				// one.
				dbConnection.InsertOrReplace(new VersionTableSchema() { Id = currentTableVersion[0].Id, TableName = tableName, TableVersion = tableClass.GetVersion() });
			}
		}
	}

    public int ExecuteCommand(string query, Dictionary<string, object> parameters) {
        SQLiteCommand cmd = dbConnection.CreateCommand(query);
        // Each dictionary key is bound as a named parameter; a null dictionary throws here.
        foreach( string key in parameters.Keys) {
            cmd.Bind(key,parameters[key]);
        }
		Logger.Info("ExecuteCommand " + cmd.ToString());
        return cmd.ExecuteNonQuery();
    }

	public void Close() {
		dbConnection.Close ();
	}

	private void CreateVersionMetaTable()
	{
		dbConnection.CreateTable<VersionTableSchema>();
	}
}
