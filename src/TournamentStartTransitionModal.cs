/*
 * Modal behaviour for the tournament start transition. On attach it keeps the modal view model and
 * looks up the Facebook module. On show it clears the session-expired login flag when that module
 * exists, publishes TournamentStartTransitionComplete and finishes the modal at once.
 * AtModalAttach must run before show or close, since Finish uses the stored view model.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Tower;
using AlraVex;

public class TournamentStartTransitionModal : LanmeLia, IModalEventListener
{
    private ModalViewModel myModalView;
    private FacebookMHModule fbModule;

    public TournamentStartTransitionModal() { }

    private void Start() {
        base.Start();
    }

    public void AtModalAttach(ModalChannel.AtModalAttach e) {
        myModalView = e.modalViewModel;
        fbModule = GetMHModule<FacebookMHModule>();
    }

    public void AtModalShow(ModalChannel.AtModalShow e) {
        if (fbModule != null) {
            FacebookSessionExpiredManager.Instance.SetUserLoggedInFromSessionExpired(false);
        }

        EventBus.Instance.Publish(new TowerChannel.TournamentStartTransitionComplete());

        Finish();
    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) {

    }

    public void AtModalClickClose(ModalChannel.AtModalTouchClose e) {
        Finish();
    }

    public void AtModalHide(ModalChannel.AtModalHide e) {

    }

    public void AtModalDetach(ModalChannel.AtModalDetach e) {
        // Removes every listener this component registered on the global bus once the modal is
        // detached.
        EventBus.Instance.RemoveAllListeners(this);
    }

    public void AtModalEnter(ModalChannel.AtModalEnter e) { }

    public void AtModalExit(ModalChannel.AtModalExit e) { }

    public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) { }

    public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) { }

    public void Finish() {
        myModalView.Finish();
    }

}
