/*
 * Module hook that builds the AppLovin ad manager when the app starts and keeps it in a field.
 */
using System;
using UnityEngine;

[Serializable]
public class AppLovinMHModule : MHModule
{
    AppLovinManager appLovin;

    public override void AtStartApp()
    {
        appLovin = new AppLovinManager();

        if (appLovin == null)
        {
            throw new UnityException("Could not create AppLovinManager");
        }
    }
}
