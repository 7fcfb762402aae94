// Stand-in for the Bugsnag crash-reporting client (global class Bugsnag). A crash-report service is
// not rebuilt: the metadata tabs that would go with a report are kept and logged.
using System.Collections.Generic;
using UnityEngine;

public static class Bugsnag
{
    private static readonly Dictionary<string, Dictionary<string, string>> tabs = new Dictionary<string, Dictionary<string, string>>();

    public static void AddToTab(string tabName, string attributeName, string attributeValue)
    {
        lock (tabs)
        {
            if (!tabs.TryGetValue(tabName, out Dictionary<string, string> tab))
            {
                tabs[tabName] = tab = new Dictionary<string, string>();
            }
            tab[attributeName] = attributeValue;
        }
        if (Debug.isDebugBuild)
        {
            Debug.Log("[Bugsnag stand-in] " + tabName + "." + attributeName + " = " + attributeValue);
        }
    }

    public static void ClearTab(string tabName)
    {
        lock (tabs)
        {
            tabs.Remove(tabName);
        }
    }
}
