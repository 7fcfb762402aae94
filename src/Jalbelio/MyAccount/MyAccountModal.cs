/*
 * Sets up the My Account modal, but only after two managers arrive asynchronously: the Facebook
 * manager and the multiple-identities CIL manager. It then resumes an identity switch that storage
 * marks as in progress. Init must be called first: it stores the navigation flag, looks up the CIL
 * module and the view model, and subscribes to the provider events. Each provider callback calls
 * InitView, which goes ahead only once both managers are set, and only once. From then on,
 * Facebook login, logout and login-failure events go to the view model, until detaching the modal
 * unsubscribes everything registered under this object.
 */
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Events;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio.Modals;
using UnityEngine;
using static Jalbelio.Events.FacebookChannel;
using CIL=Jalbelio.CIL;
using CILMV2 = Jalbelio.CIL;
using static Jalbelio.Events.StickyChannel;
using static Jalbelio.Events.ModalChannel;
using static Jalbelio.CIL.CilEventChannel;

namespace Jalbelio.MyAccount
{
    public class MyAccountModal : LanmeLia, IModalEventListener
    {
        MyAccountViewModel myAccountViewModel;
        ModalViewModel  myModalView;
        CILMHModule cilModule;
        FacebookManager facebookManager;
        /// <summary>
        /// Set only by the CIL provider callback, and only when multiple-identities support is on;
        /// InitView treats null as not ready yet.
        /// </summary>
        CIL.CILManagerMultipleIdentitiesSimplified cilManager;
        /// <summary>
        /// Only when true does CheckAtStartApp try to resume a pending switch.
        /// </summary>
        bool openedFromNav;
        /// <summary>
        /// Makes InitView run its body once, even if a provider event fires again after both
        /// managers are present.
        /// </summary>
        bool alreadyInitialized;

        private void Start()
        {
            base.Start();
        }

        public void AtModalAttach(AtModalAttach e)
        {
            // Finish closes the modal through this reference, so Finish must not be called before
            // the attach event.
            myModalView = e.modalViewModel;
        }

        public void Init(bool openedFromNavigation)
        {
            openedFromNav = openedFromNavigation;
            // Must be set before the CIL provider callback runs, because that callback reads its
            // support flag.
            cilModule = GetMHModule<CILMHModule>();
            // Fetched before AddListeners because two of its subscriptions pass this view model's
            // methods directly.
            myAccountViewModel = gameObject.GetComponent<MyAccountViewModel>();
            AddListeners();
        }

        void AddListeners()
        {
            // The two providers may answer in either order; each stores its manager and calls
            // InitView, which waits until both are set.
            EventBus.Instance.AddListener<ProviderRequestAsync<FacebookManager>>(this, ev =>
            {
                facebookManager = ev.instance;
                if (facebookManager == null)
                {
                    throw new UnityException("MyAccountModal: facebook manager is NULL!");
                }
                InitView();
            });

            EventBus.Instance.AddListener<ProviderRequestAsync<CILManager>>(this, e =>
            {
                if (cilModule.multiple_identities_support.AsBool)
                {
                    // The cast requires the provided CILManager to be the simplified
                    // multiple-identities type; any other type throws InvalidCastException.
                    cilManager = (CILMV2.CILManagerMultipleIdentitiesSimplified) e.instance;
                    InitView();
                }
                else
                {
                    throw new UnityException("MyAccountModal: Multiple identities not enabled!");
                }
            });

            EventBus.Instance.AddListener<ShowRetryForFail>(this, myAccountViewModel.ShowRetryAtFailedStep);
            EventBus.Instance.AddListener<PersistentConnectionChannel.OnConnectRequestFinished>(this, myAccountViewModel.AtConnectRequestFinished);
        }

        void InitView()
        {
            // Example: if the Facebook event arrives first, cilManager is still null and this
            // returns; the later CIL event calls InitView again and it proceeds.
            if(facebookManager == null || cilManager == null || alreadyInitialized)
            {
                return;
            }
            alreadyInitialized = true;
            myAccountViewModel.InitView(cilManager, facebookManager, this);
            AddFacebookListeners();
            CheckAtStartApp();
        }

        void CheckAtStartApp()
        {
            if (!openedFromNav)
            {
                return;
            }
            // Only the InProgress status leads to recovery; any other stored status leaves the
            // view as InitView set it.
            var multipleIdentitiesManagerStatus = CILMV2.CILManagerMultipleIdentitiesStatusHadler.GetStatusFromStorage();
            if (multipleIdentitiesManagerStatus == CILMV2.CILManagerMultipleIdentitiesStatus.InProgress)
            {
                //this means that we are mid-switching from anonymous to named user
                if (facebookManager.isLoggedInAndHasData())
                {
                    // Logged in to Facebook but the document has no business token yet, so the
                    // login is replayed.
                    if (string.IsNullOrEmpty(cilManager.currentDocument.GetFacebookBusinessToken()))
                    {
                        //we need to trigger login retry
                        myAccountViewModel.AtFacebookLogin(new LoginUserData(facebookManager.userData));
                    }
                    else
                    {
                        // A stored token that differs from the logged-in user's token also replays
                        // the login; an equal token resets the view to default.
                        if (facebookManager.userData.TokenForBusiness != cilManager.currentDocument.GetFacebookBusinessToken())
                        {
                            //we don't match, so we need to trigger linking
                            myAccountViewModel.AtFacebookLogin(new LoginUserData(facebookManager.userData));
                        }
                        else
                        {
                            // this is the case when we are in middle of linking
                            myAccountViewModel.SetViewAndStatusToDefault();
                        }
                    }
                }
                else
                {
                    // Not logged in to Facebook: with no stored token the view resets; with a
                    // stored token a logout is replayed using that token.
                    if (string.IsNullOrEmpty(cilManager.currentDocument.GetFacebookBusinessToken()))
                    {
                        //this mean that we are linking, as user opened modal again.
                        myAccountViewModel.SetViewAndStatusToDefault();
                    }
                    else
                    {
                        myAccountViewModel.AtFacebookLogout(new Logout(cilManager.currentDocument.GetFacebookBusinessToken()));
                    }
                }
            }
        }

        void AddFacebookListeners()
        {
            EventBus.Instance.AddListener<LoginUserData>(this, myAccountViewModel.AtFacebookLogin);
            EventBus.Instance.AddListener<Logout>(this, myAccountViewModel.AtFacebookLogout);
            EventBus.Instance.AddListener<LoginFailed>(this, myAccountViewModel.AtLoginFailed);
        }

        public void AtModalShow(AtModalShow e) { }

        public void AtModalClickOverlay(AtModalClickOverlay e) { }

        public void AtModalClickClose(AtModalTouchClose e)
        {
            // Null when Init has not run, so a close tap before Init does nothing.
            if(myAccountViewModel != null)
            {
                myAccountViewModel.AtCloseButtonPressed();
            }
        }

        public void AtModalHide(AtModalHide e) { }

        public void AtModalDetach(AtModalDetach e)
        {
            // Drops provider, retry, connection and Facebook subscriptions together, since all
            // were registered with this object as owner.
            EventBus.Instance.RemoveAllListeners(this);
        }

        public void AtModalEnter(AtModalEnter e) { }

        public void AtModalExit(AtModalExit e) { }
        public void AtModalInAnimationFinished(AtModalInAnimationFinished e) { }
        public void AtModalOutAnimationFinished(AtModalOutAnimationFinished e) { }

        public void Finish()
        {
            myModalView.Finish();
        }
    }
}
