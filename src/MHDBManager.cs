/*
 * On Start, obtains the shared "mhdb" helper, keeps it in a static field and announces InitDone.
 * GetHelper returns null until that has happened.
 */
using Jalbelio.Base;
using Jalbelio.Events;

public class MHDBManager : LanmeLia
{
	private static DBHelper dbHelperInstance;

    private readonly string DB_FILE = "mhdb";

    protected override void Start() {
        base.Start();
		dbHelperInstance = DBHelper.GetInstance(DB_FILE);
		if(dbHelperInstance != null)
			EventBus.Instance.Publish(new DBChannel.InitDone());
	}

    public static DBHelper GetHelper() {
        return dbHelperInstance;
    }
}
