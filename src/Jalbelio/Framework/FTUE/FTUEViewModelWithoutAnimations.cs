/*
 * Runs a tutorial modal whose pages are the children of pageContainer, each paired by index with a
 * child of paginationContainer. Start counts the pages, checks that the counts match, shows page 0
 * and publishes a tracking event. NextPage and PreviousPage move a clamped index, redraw, and
 * publish again. UpdatePage activates only the current page and switches on only its pagination
 * Toggle. The close button steps back a page or, on the last page, finishes; finishing drops this
 * object's listeners, optionally registers completion storage, publishes an origin change and
 * finishes the modal.
 */
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Framework.FTUE
{
    public class FTUEViewModelWithoutAnimations : LanmeLia, IModalEventListener
    {
        public GameObject pageContainer;
        public GameObject paginationContainer;
        public bool markFTUECompletedAtFinish;
        protected bool isOpenedFromGame;
        protected int pageCount;
        protected int currentPageIndex;
        protected ModalViewModel myModalView;

        protected ThrottleCallback finishButtonClick;
        
        private void Start()
        {
            pageCount = pageContainer.transform.childCount;
            // Pages and indicators are matched by child index, so a count mismatch stops setup
            // with a UnityException.
            if (paginationContainer.transform.childCount != pageCount)
                throw new UnityException("Page and pagination count do not match!");

            finishButtonClick = new ThrottleCallback(() => {
                Finish();
            }, "FtueFinishClick");
            
            currentPageIndex = 0;
            UpdatePage();

            SendPageEvent();
        }

        public void NextPage()
        {
            // The index is clamped to 0..pageCount-1. With 3 pages, index 2 stays 2, and the
            // tracking event is still sent for the unchanged page.
            currentPageIndex = Mathf.Max(0, Mathf.Min(currentPageIndex + 1, pageCount - 1));
            UpdatePage();

            SendPageEvent();
        }

        public void PreviousPage()
        {
            // At index 0, Min(-1, pageCount-1) gives -1 and Max lifts it back to 0.
            currentPageIndex = Mathf.Max(0, Mathf.Min(currentPageIndex - 1, pageCount - 1));
            UpdatePage();

            SendPageEvent();
        }

        private void SendPageEvent()
        {
            EventBus.Instance.Publish(new NavigationChannelTournament.FTUETracking(currentPageIndex, isOpenedFromGame));
        }

        public void FinishFTUEModal()
        {
            finishButtonClick.Trigger();
        }

        protected void Finish()
        {
            // Listeners are removed before the completion listener is added, so that listener
            // stays registered after Finish.
            EventBus.Instance.RemoveAllListeners(this);

            if (markFTUECompletedAtFinish)
            {
                EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, e => e.instance.SetFinished(true, "main"));
            }

            EventBus.Instance.Publish(new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.AfterPractice));
            myModalView.Finish();
        }

        protected void UpdatePage()
        {
            for(int childIndex = 0; childIndex < pageCount; ++childIndex)
            {
                var page = pageContainer.transform.GetChild(childIndex).gameObject;
                if (childIndex == currentPageIndex)
                {
                    // SetActive is only called when the page's state actually differs.
                    if(page.activeSelf == false)
                        page.SetActive(true);
                }
                else
                {
                    if(page.activeSelf == true)
                        page.SetActive(false);
                }

                var pagination = paginationContainer.transform.GetChild(childIndex).gameObject;
                var pageToggle = pagination.GetComponent<Toggle>();
                if (pageToggle != null)
                {
                    // Only the current page's Toggle is on; pagination children without a Toggle
                    // are skipped.
                    pageToggle.isOn = (childIndex == currentPageIndex);
                }
            }
            
            
        }

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            myModalView = e.modalViewModel;
            // SendPageEvent reports this flag, so tracking events carry false until attach has
            // run.
            isOpenedFromGame = ((FTUENode)myModalView.node).WasOpenedFromGame();
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {

        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            // With a single page, index 0 is also the last, so close finishes instead of doing
            // nothing.
            if (currentPageIndex == pageCount - 1)
            {
                FinishFTUEModal();
            }
            else if (currentPageIndex != 0)
            {
                PreviousPage();
            }
        }
        
        public void AtModalHide(ModalChannel.AtModalHide e)
        {
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e) {
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e)
		{
		}

		public void AtModalExit(ModalChannel.AtModalExit e)
		{
		}

		public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
		{
		}

		public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
		{
		}
    }
}
