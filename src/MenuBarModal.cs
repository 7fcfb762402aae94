/*
 * Menu bar modal component that implements every IModalEventListener callback with an empty body,
 * so it accepts all modal lifecycle events without acting on them. Its only behavior is Start,
 * which runs the base LanmeLia Start.
 */
using Jalbelio.Modals;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Base;

public class MenuBarModal : LanmeLia, IModalEventListener {
	// Use this for initialization
	void Start () {
		// Calls the base Start so the LanmeLia setup still runs.
		base.Start();
	}

	/// <summary>
	/// Attach, show, overlay and close clicks, hide, detach, enter, exit and both
	/// animation-finished events all end in these empty handlers.
	/// </summary>
	public void AtModalAttach(AtModalAttach e)
    {
        
    }

    public void AtModalShow(AtModalShow e)
    {
        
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
