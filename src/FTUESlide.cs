/*
 * Tags an FTUE screen with a slide type and publishes slide opened or closed events carrying it;
 * FTUESimpleVM calls both methods as screens change.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

public class FTUESlide : LanmeLia
{
    public FTUESlideType slideType;

    public void SlideOpen()
    {
        EventBus.Instance.Publish(new FTUENavigationChannel.FTUESlideOpened(slideType));
    }

    public void SlideClosed()
    {
        EventBus.Instance.Publish(new FTUENavigationChannel.FTUESlideClosed(slideType));
    }
}
