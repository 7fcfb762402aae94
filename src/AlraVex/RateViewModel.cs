/*
 * Drives a two-step rating prompt inside a modal. The first screen asks whether the player likes
 * the app, and a yes switches to a second screen that asks for a store rating. AtModalAttach fills
 * in the texts, wires the buttons and keeps the ModalViewModel that every exit path later
 * finishes. The active state of pleaseRateText is the only record of which step is showing. Each
 * answer publishes a RateUsTracking event with the step type and a liked flag, and showing the
 * modal records that the prompt was seen.
 */
namespace AlraVex
{
    using Jalbelio.Modals;
    using Jalbelio.Base;
    using Jalbelio.Events;
    using AlraVex;
    using UnityEngine;
    using UnityEngine.UI;

    public class RateViewModel : LanmeLia, IModalEventListener
    {
        /// <summary>
        /// Set in AtModalAttach. The button handlers and the close handler call Finish on it, so
        /// attach must run before any of them.
        /// </summary>
        private ModalViewModel myModalView;
        public GameObject yesGO;
        public GameObject noGO;
        public Transform screen1Transform;
        public Transform screen2Transform;
        public Transform doYouLikeText;
        public Transform pleaseRateText;
        
        /// <summary>
        /// Passed through unchanged to RateHelper.SetRateModalShown when the modal shows.
        /// </summary>
        public bool shouldSaveInCILRateUsSeen = false;

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            Log("RateUs", "AtModalAttach");
            myModalView = e.modalViewModel;

            // Hiding this text puts the prompt on step one. Both button handlers branch on its
            // active state to tell which step a click belongs to.
            pleaseRateText.gameObject.SetActive(false);
            
            if (doYouLikeText != null)
            {
                doYouLikeText.GetComponent<Text>().text =
                    Language.Get("DO_YOU_LIKE", new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "application_name", ConfigManager.ConfigMain.App_name }
                    });
            }
            
            pleaseRateText.GetComponent<Text>().text = Language.Get("PLEASE_RATE",
                new System.Collections.Generic.Dictionary<string, string>
                {
                    {"application_name", ConfigManager.ConfigMain.App_name}
                });
            
            // When the inspector leaves a button unset, it is looked up by name under Panel. If
            // Find returns null, the .gameObject access throws.
            if (yesGO == null)
            {
                yesGO = this.transform.Find("Panel/yes_button").gameObject;
            }

            if (noGO == null)
            {
                noGO = this.transform.Find("Panel/no_button").gameObject;
            }


            // On step one, a yes hides the question, shows the rate text and swaps screen1 for
            // screen2 without closing. On step two, it opens the full store URL and finishes the
            // modal.
            yesGO.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (pleaseRateText.gameObject.activeSelf == false)
                {
                    if (doYouLikeText != null)
                        doYouLikeText.gameObject.SetActive(false);
                    pleaseRateText.gameObject.SetActive(true);
                    
                    screen1Transform.gameObject.SetActive(false);
                    screen2Transform.gameObject.SetActive(true);
                    bool likedUs = true;
                    EventBus.Instance.Publish(new NavigationChannelTournament.RateUsTracking(RateHelper.RateModalType.likeUs, likedUs));
                }
                else
                {
                    bool likedUs = true;
                    EventBus.Instance.Publish(new NavigationChannelTournament.RateUsTracking(RateHelper.RateModalType.rateUs, likedUs));
                    
                    var storesUrl = ConfigManager.ConfigStore.GetFullStoreUrl();
                    Application.OpenURL(storesUrl);
                    myModalView.Finish();
                }
            });

            // A no finishes the modal on either step. Only the tracked type differs: likeUs on
            // step one and rateUs on step two, both with likedUs false.
            noGO.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (pleaseRateText.gameObject.activeSelf == false)
                {
                    bool likedUs = false;
                    EventBus.Instance.Publish(new NavigationChannelTournament.RateUsTracking(RateHelper.RateModalType.likeUs, likedUs));
                    myModalView.Finish();
                }
                else
                {
                    bool likedUs = false;
                    EventBus.Instance.Publish(new NavigationChannelTournament.RateUsTracking(RateHelper.RateModalType.rateUs, likedUs));
                    myModalView.Finish();
                }
            });
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {
            bool promptSeen = true;
            // The prompt is marked as seen as soon as it is displayed, whatever the player then
            // answers.
            RateHelper.SetRateModalShown(promptSeen, shouldSaveInCILRateUsSeen);
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
        }


        public void AtModalHide(ModalChannel.AtModalHide e)
        {
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            // Drops every EventBus subscription this object holds once the modal is detached.
            EventBus.Instance.RemoveAllListeners(this);
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            myModalView.Finish();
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
