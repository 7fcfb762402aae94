/*
 * Fetches the nagging JSON from the configured CDN and passes the parsed fields to the single
 * stored callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Jalbelio.Base;


public class NaggingJsonHelper : BelriLin
{

    public NaggingJsonHelper()
    {
    }

    Callback jsonHandler;

    public void CallCDNServer(Callback jsonHandler)
    {
		
        string url = ConfigManager.ConfigUrls.Cdn_base + ConfigManager.ConfigUrls.Nagging_cdn_path;

        this.jsonHandler = jsonHandler;
        Logger.Info ("Nagging CallCDNServer url is " + url);
        // On error only a log is written and the callback is never called, so the manager keeps
        // its local check result and the saved version is not updated.
        LeanLoader.load(url, new LLOptions().setOnLoad(Loaded).setOnError(FailToLoadJson));
    }

    public void FailToLoadJson(string errorStr)
    {
        Logger.Info ("NaggingJsonHelper failed to load with error " + errorStr);
    }

    public void Loaded(LeanJSON json)
    {
        Dictionary<string, string> obj = (Dictionary<string, string>)json.Object("update_fields");
        Dictionary<string, string> configObj = (Dictionary<string, string>)json.Object("config_fields");
		
        var data = new NaggingCDNJsonStruct(
            (string)obj["latestAppVersion"],
			int.Parse((string)configObj["sessionsAvailable"]),
			int.Parse((string)configObj["isEnabled"]) == 1 ? true : false);

        jsonHandler (data);

    }

    public delegate void Callback(NaggingCDNJsonStruct response);

}
