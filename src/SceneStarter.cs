/*
 * On start, registers the opponents table schema with the database helper and creates a session id
 * object; the table is built with the same helper it is registered on.
 */
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneStarter : MonoBehaviour
{
    public OpponentsTable table;
    static string LOG_LOCATION = "OpponentsDBHelper ";
    private void WarningsClear() {
        if (LOG_LOCATION == "OpponentsDBHelper ") {
            // this is for unused variables warning
        }
    }
    private void Start() {
        DBHelper dBHelper = MHDBManager.GetHelper();
        dBHelper.Register<OpponentsTable.OpponentsSchema>(new OpponentsTable(dBHelper));
        MHSessionID mHSessionID = new MHSessionID();
    }
}
