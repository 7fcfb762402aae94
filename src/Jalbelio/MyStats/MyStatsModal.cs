/*
 * Controls the stats modal. On attach it stores the modal view model that Finish later closes, a
 * close touch finishes the modal, and detaching removes all of this object's EventBus listeners.
 * The other modal events are accepted but ignored, and Finish needs an attach to have happened
 * first.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using SimpleJSON;
using UnityEngine;
using static Jalbelio.Events.ModalChannel;
using UnityEngine.UI;
using Jalbelio.Framework.Modules;

namespace Jalbelio.MyStats
{
    public class MyStatsModal : LanmeLia, IModalEventListener
    {
        private ModalViewModel myModalView;

        private void Start()
        {
            base.Start();
        }

        public void AtModalAttach(AtModalAttach e)
        {
            // Saved here because Finish closes the modal through this view model.
            myModalView = e.modalViewModel;

            AddListeners();
        }

        private void AddListeners()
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
            Finish();
        }

        public void AtModalHide(AtModalHide e)
        {
        }

        public void AtModalDetach(AtModalDetach e)
        {
            // Removes every EventBus listener registered for this object so that no handler
            // outlives the modal.
            EventBus.Instance.RemoveAllListeners(this);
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

        public void Finish()
        {
            myModalView.Finish();
        }
    }
}
