/*
 * Fires one of two public UnityEvent fields, one for in and one for out, when its matching method
 * is called.
 */
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.Events;

public class InOutAnimationCustomTrigger : LanmeLia {

    public UnityEvent INEvent;
    public UnityEvent OUTEvent;

    public void TriggerCustomINEvent() {
        INEvent.Invoke();
    }

    public void TriggerCustomOUTEvent() {
        OUTEvent.Invoke();
    }
}
