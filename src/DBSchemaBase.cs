/*
 * Abstract base that gives every mapped row an auto-increment integer key, Id.
 */
using SQLite4Unity3d;

public abstract class DBSchemaBase
{
	protected DBSchemaBase() {
		// do nothing
	}

	[PrimaryKey, AutoIncrement]
	public int Id { get; set; }
}
