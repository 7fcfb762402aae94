// Stand-in for the Firebase Analytics SDK (Firebase.Analytics). An analytics service is not
// rebuilt: events are accepted and logged.
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
    public class Parameter
    {
        public string Name { get; private set; }
        public object Value { get; private set; }

        public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, long parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, double parameterValue) { Name = parameterName; Value = parameterValue; }
    }

    public static class FirebaseAnalytics
    {
        public const string ParameterValue = "value";
        public const string ParameterCurrency = "currency";

        /// <summary>
        /// Only writes the event name and parameters to the Unity log, whereas the real SDK sends
        /// events to Firebase Analytics.
        /// </summary>
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Debug.Log("[Firebase Analytics stand-in] " + name + " {" + string.Join(", ", parameters.Select(p => p.Name + "=" + p.Value)) + "}");
        }
    }
}
