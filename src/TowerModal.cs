/*
 * Modal component for the tower screen that reacts to two modal lifecycle events. When shown, it
 * publishes a navigation Open for the menu bar screen; when detached, it recycles everything held
 * by the TowerVM in its children. Every other modal callback is left empty.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Modals;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Framework.Modules;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using Jalbelio.Tower;
using NavigationChannel = Jalbelio.Navigation.NavigationChannel;
using AlraVex;

public class TowerModal : LanmeLia , IModalEventListener
{
    public TowerModal()
    {
    }

    void Start()
    {
        base.Start();
    }

    public void AtModalAttach(AtModalAttach e)
    {
    }

    public void AtModalShow(AtModalShow e)
    {
        // Runs on every show, so each showing of the modal opens the menu bar screen again.
        EventBus.Instance.Publish(new NavigationChannel.Open(
            new DrabeLia.MenuBarScreen(Manager.ScreenType.Screen))
        );
    }

    public void AtModalClickOverlay(AtModalClickOverlay e)
    {
    }

    public void AtModalClickClose(AtModalTouchClose e)
    {
    }

    public void AtModalHide(AtModalHide e)
    {
    }

    public void AtModalDetach(AtModalDetach e)
    {
        // Expects a TowerVM on this object or a child; without one, GetComponentInChildren returns
        // null and this call throws.
        GetComponentInChildren<TowerVM>().RecycleAll();
    }

    public void AtModalEnter(AtModalEnter e)
    {
    }

    public void AtModalExit(AtModalExit e)
    {
    }

    public void AtModalInAnimationFinished(AtModalInAnimationFinished e)
    {
    }

    public void AtModalOutAnimationFinished(AtModalOutAnimationFinished e)
    {
    }
}
