/*
 * A component with an empty Start; it adds no behaviour beyond its base class.
 */
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.MHAppsFlyer {
    public class AppsFlyerManager : LanmeLia {
        void Start () {
        }
    }
}
