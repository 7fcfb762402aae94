/*
 * Handles modal lifecycle events for the new-game menu. It routes overlay and close clicks to the
 * view model's Continue and publishes open and close context-menu events on show and exit. Once
 * the out animation ends, it publishes a new-game event only if Finish requested a reset.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Modals;
using Jalbelio.Tower;
using static Jalbelio.Tower.MenuBarChannel;

public class NewGameMenuModal : LanmeLia, IModalEventListener
{
    private ModalViewModel myModalView;
    private NewGameMenuViewModel viewModel;
    /// <summary>
    /// Set by Finish and read when the out animation finishes.
    /// </summary>
    private bool resetStack;

    void Start()
    {
        base.Start();
    }

    /// <summary>
    /// AtModalAttach must run before Finish, because Finish relies on the myModalView stored here.
    /// </summary>
    public void AtModalAttach(AtModalAttach e)
    {
        this.myModalView = e.modalViewModel;
        this.viewModel = this.GetComponent<NewGameMenuViewModel>();
    }

    public void AtModalShow(AtModalShow e)
    {
        EventBus.Instance.Publish(new OpenNewGameContextMenu(false));
    }

    /// <summary>
    /// Dismissing by overlay behaves the same as pressing the continue button.
    /// </summary>
    public void AtModalClickOverlay(AtModalClickOverlay e)
    {
        this.viewModel.Continue();
    }

    public void AtModalClickClose(AtModalTouchClose e)
    {
        this.viewModel.Continue();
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
        EventBus.Instance.Publish(new CloseNewGameContextMenu());
    }

    public void AtModalInAnimationFinished(AtModalInAnimationFinished e)
    {
    }

    public void AtModalOutAnimationFinished(AtModalOutAnimationFinished e)
    {
        if(resetStack)
        {
            EventBus.Instance.Publish(new GameChannel.NewGameSinglePlayerPressed(false));
        }
    }

    /// <summary>
    /// Stores the flag before calling Finish on the view, so it is already set when the out
    /// animation completes.
    /// </summary>
    public void Finish(bool resetStack)
    {
        this.resetStack = resetStack;
        myModalView.Finish();
    }
}
