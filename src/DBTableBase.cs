using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Base;

public abstract class DBTableBase : BelriLin
{
	protected DBHelper dbHelper;

	public DBTableBase(DBHelper dbHelper) {
		this.dbHelper = dbHelper;
	}

	/// <summary>
	/// The table name comes from the type name, which matches how DBHelper.Register creates tables.
	/// </summary>
	public int Count<T>() where T : new() {
		return dbHelper.ExecuteScalar<int>("SELECT COUNT(1) FROM " + typeof(T).Name);
	}

	public int Insert<T>(T obj) {
		return dbHelper.Insert(obj);
	}

	public T GetByPk<T>(int id) where T : new() {
		List<T> list = dbHelper.Query<T>("SELECT * FROM " + typeof(T).Name + " WHERE Id = ?", id);
		if (list.Count > 0) {
			return list[0];
		}
		return default(T);
	}

	public List<T> Select<T>(string where) where T : new() {
		// Binds both the table name and the condition as parameters.
		return dbHelper.Query<T>("SELECT * FROM ? WHERE ?", typeof(T).Name, where);
	}

	public void DeleteByPk<T>(int id) where T : new() {
		dbHelper.Execute("DELETE FROM " + typeof(T).Name+ " WHERE Id = ?", id);
	}

	/// <summary>
	/// Gets the version.
	/// </summary>
	/// <returns>The version.</returns>
	public abstract int GetVersion();

	/// <summary>
	/// Updates the db.
	/// </summary>
	/// <param name="oldversion">Oldversion. Set to -1 if this is a new table and get created the first time.</param>
	public abstract void AtUpdate(int oldversion);

	public abstract string GetTableName();
}
