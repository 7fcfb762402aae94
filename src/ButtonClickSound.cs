/*
 * Publishes a button click sound event on pointer clicks, routed through a throttle whose
 * throttleTime is 0.2, and stays silent while an attached Button is not interactable.
 */
using Jalbelio.Base;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonClickSound : LanmeLia, IPointerClickHandler
{
    Button button;
    protected ThrottleCallback eventTrigger;
    void Start()
    {
        base.Start();
        button = GetComponent<Button>();
        eventTrigger = new ThrottleCallback(AtTouch, "ButtonClickSound");
        eventTrigger.throttleTime = 0.2f;
    }

    public void OnPointerClick(PointerEventData e)
    {
        eventTrigger.Trigger();
    }

    protected void AtTouch()
    {

        if (button != null)
        {
            if (button.interactable)
            {

                eventBus.Publish(new SoundChannel.ButtonClickSoundEvent());
            }
        }
        else
        {
            // With no Button component, each click that passes the throttle publishes the sound
            // event.
            eventBus.Publish(new SoundChannel.ButtonClickSoundEvent());
        }
    }
}
