using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;

namespace AlraVex
{
    /// <summary>
    /// Modal listener of the tournament tree screens. Once shown it runs the tree of the
    /// TreeViewModel beside it, which calls TreeFinished when its animations are over; a tree
    /// modal without a TreeViewModel (the dummy start screens) finishes as soon as it is shown.
    /// </summary>
    public class TreeModal : LanmeLia, IModalEventListener
    {
        private ModalViewModel myModalView;
        private bool finished;

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            myModalView = e.modalViewModel;
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {
            TreeViewModel tree = GetComponent<TreeViewModel>();
            if (tree != null)
            {
                StartCoroutine(tree.Init());
            }
            else
            {
                TreeFinished();
            }
        }

        /// <summary>
        /// Closes the tree screen once; later calls do nothing.
        /// </summary>
        public void TreeFinished()
        {
            if (finished || myModalView == null)
            {
                return;
            }

            finished = true;
            myModalView.Finish();
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) { }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e) { }

        public void AtModalHide(ModalChannel.AtModalHide e) { }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e) { }

        public void AtModalExit(ModalChannel.AtModalExit e) { }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) { }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) { }
    }
}
