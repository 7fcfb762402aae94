/*
 * Runs the account-choice screen that follows a Facebook login or logout when the player's
 * progress may belong to two identities. AtFacebookLogin, AtFacebookLogout and AtLoginFailed clear
 * both documents, show the loading blocker and ask the CIL manager to change identity. On success,
 * ChangeFacebookIdentitySuccessCallback either finishes at once or fills two panels from the
 * wallet's old and new documents. The player picks a panel and sees a confirmation with that
 * document's stats: Yes merges identities through the manager, while No or close goes back a step.
 * Failed steps open a retry popup whose button reruns the step, and InitView must supply the
 * managers and modal before any handler runs.
 */
using System;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Events;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio.TelvoZo;
using Jalbelio.Modals;
using Jalbelio.Utils;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using static Jalbelio.Events.FacebookChannel;
using static Jalbelio.Events.FacebookChannel.Logout;
using static Jalbelio.Framework.PersistentConnection.PersistentConnectionChannel;
using static MyAccountChannel;

namespace Jalbelio.MyAccount
{
    public class MyAccountViewModel : LanmeLia
    {
        public GameObject closeButtonHolder;

        public GameObject loadingBlocker;

        public GameObject accountSelection;

        public Text floorValueLocal;

        public Text scoreValueLocal;

        public Text magicValueLocal;

        public Text facebookTextLocal;

        public Text facebookValueLocal;

        public Text facebookBaseLocal;

        public Button keepPorgressButtonLocal;

        public Text floorValueOther;

        public Text scoreValueOther;

        public Text magicValueOther;

        public Text facebookTextOther;

        public Text facebookValueOther;

        public Text facebookBaseOther;

        public Button keepPorgressButtonOther;

        public GameObject selectionConfirmation;

        public Button yesButton;

        public Button noButton;

        public Text titleTextConfirmation;

        public Text floorValueConfirmation;

        public Text scoreValueConfirmation;

        public Text magicValueConfirmation;

        public Text facebookTextConfirmation;

        public Text facebookValueConfirmation;

        public Text facebookBaseConfirmation;

        public GameObject retryPopup;

        public Button retryButton;

        private CILManagerMultipleIdentitiesSimplified cilManager;
        /// <summary>
        /// Filled from the wallet's old and new documents, and set to null while a Facebook action
        /// is running; AtCloseButtonPressed does nothing while either one is null.
        /// </summary>
        private CILDocument localDocument;
        private CILDocument otherDocument;
        private FacebookManager facebookManager;
        private MyAccountModal modal;

        /// <summary>
        /// Each button's action lives in a ThrottleCallback so that button clicks and the close
        /// button reach it through Trigger; AtCloseButtonPressed reuses the local one.
        /// </summary>
        private ThrottleCallback keepPorgressButtonLocalClick;
        private ThrottleCallback keepPorgressButtonOtherClick;
        private ThrottleCallback yesButtonClick;
        private ThrottleCallback noButtonClick;

        /// <summary>
        /// Which panel the player picked; YesButtonAction reads it to decide how identities are
        /// merged.
        /// </summary>
        private bool localSelection;
        /// <summary>
        /// Copied from the action type that produced the current wallet; every published
        /// MyAccountUserAction uses it to choose the Login or Logout form of the action type.
        /// </summary>
        private bool isLogin;

        /// <summary>
        /// Must run before the Facebook handlers; without a CIL manager, AtFacebookLogin and
        /// AtFacebookLogout only log an error and leave the loading blocker up.
        /// </summary>
        public void InitView(
            CILManagerMultipleIdentitiesSimplified cilManager,
            FacebookManager facebookManager,
            MyAccountModal modal
        )
        {
            this.modal = modal;
            this.cilManager = cilManager;
            this.facebookManager = facebookManager;
        }

        /// <summary>
        /// Creates the ThrottleCallback fields, so AtCloseButtonPressed depends on Start having
        /// run.
        /// </summary>
        private void Start()
        {
            AddButtonsClickListeners();
        }

        /// <summary>
        /// Closing steps back rather than leaving the screen. From the confirmation it returns to
        /// the account selection. From the selection it counts as keeping local progress: it runs
        /// the local button's callback, which opens the confirmation for localDocument.
        /// </summary>
        public void AtCloseButtonPressed()
        {
            if (localDocument == null || otherDocument == null)
                return;

            if (selectionConfirmation.activeSelf)
            {
                if (isLogin)
                    EventBus.Instance.Publish(new MyAccountUserAction(MyAccountActionType.LoginConfirm, MyAccountInputType.Close));
                else
                    EventBus.Instance.Publish(new MyAccountUserAction(MyAccountActionType.LogoutConfirm, MyAccountInputType.Close));

                selectionConfirmation.SetActive(false);
                accountSelection.SetActive(true);
            }
            else
            {
                if (isLogin)
                    EventBus.Instance.Publish(new MyAccountUserAction(MyAccountActionType.Login, MyAccountInputType.Close));
                else
                    EventBus.Instance.Publish(new MyAccountUserAction(MyAccountActionType.Logout, MyAccountInputType.Close));

                keepPorgressButtonLocalClick.Trigger();
            }
        }

        private void AddButtonsClickListeners()
        {
            // Local panel: records the choice and fills the confirmation from localDocument.
            keepPorgressButtonLocalClick = new ThrottleCallback
                (() =>
                {
                    if (isLogin)
                        EventBus.Instance.Publish(new MyAccountUserAction(MyAccountActionType.Login, MyAccountInputType.OldAccount));
                    else
                        EventBus.Instance.Publish(new MyAccountUserAction(MyAccountActionType.Logout, MyAccountInputType.OldAccount));

                    localSelection = true;
                    // Pass the field itself, because SetConfirmationData compares references with
                    // localDocument to pick the title.
                    SetConfirmationData(localDocument);
                    selectionConfirmation.SetActive(true);
                    accountSelection.SetActive(false);
                }, nameof(keepPorgressButtonLocalClick));

            keepPorgressButtonLocal.onClick.AddListener(() =>
            {
                keepPorgressButtonLocalClick.Trigger();
            });

            // Other panel: same flow as the local one, but with otherDocument and localSelection
            // set to false.
            keepPorgressButtonOtherClick = new ThrottleCallback
                (() =>
                {
                    if (isLogin)
                        EventBus.Instance.Publish(new MyAccountUserAction(MyAccountActionType.Login, MyAccountInputType.NewAccount));
                    else
                        EventBus.Instance.Publish(new MyAccountUserAction(MyAccountActionType.Logout, MyAccountInputType.NewAccount));

                    localSelection = false;
                    SetConfirmationData(otherDocument);
                    selectionConfirmation.SetActive(true);
                    accountSelection.SetActive(false);
                }, nameof(keepPorgressButtonOtherClick));

            keepPorgressButtonOther.onClick.AddListener(() =>
            {
                keepPorgressButtonOtherClick.Trigger();
            });

            // Yes: hides the confirmation and keeps input blocked while the merge runs.
            yesButtonClick = new ThrottleCallback
                (() =>
                {
                    if (isLogin)
                        EventBus.Instance.Publish(new MyAccountUserAction(MyAccountActionType.LoginConfirm, MyAccountInputType.Confirm));
                    else
                        EventBus.Instance.Publish(new MyAccountUserAction(MyAccountActionType.LogoutConfirm, MyAccountInputType.Confirm));

                    selectionConfirmation.SetActive(false);
                    loadingBlocker.SetActive(true);
                    YesButtonAction();
                }, nameof(yesButtonClick));

            yesButton.onClick.AddListener(() =>
            {
                yesButtonClick.Trigger();
            });

            // No: returns to the selection without changing any state.
            noButtonClick = new ThrottleCallback
                (() =>
                {
                    if (isLogin)
                        EventBus.Instance.Publish(new MyAccountUserAction(MyAccountActionType.LoginConfirm, MyAccountInputType.Cancel));
                    else
                        EventBus.Instance.Publish(new MyAccountUserAction(MyAccountActionType.LogoutConfirm, MyAccountInputType.Cancel));

                    selectionConfirmation.SetActive(false);
                    accountSelection.SetActive(true);
                }, nameof(noButtonClick));

            noButton.onClick.AddListener(() =>
            {
                noButtonClick.Trigger();
            });
        }

        /// <summary>
        /// If local progress was chosen, both server responses are passed with the local one first;
        /// otherwise only the other document's response is passed. After that the view is reset and
        /// IdentitySwitchFinished is published with the choice and false; only the silent path in
        /// the success callback passes true as the second flag.
        /// </summary>
        private void YesButtonAction()
        {
            this.Log($"Yes button pressed with local selection: {localSelection}");

            loadingBlocker.SetActive(true);

            if (localSelection)
            {
                this.Log($"YES User selected the localDocument...");
                cilManager.MergeIdentitiesAndUpdateCILManager(
                    localDocument.GetServerResponse(),
                    otherDocument.GetServerResponse()
                );

            }
            else
            {
                this.Log($"YES User selected the otherDocument...");
                cilManager.MergeIdentitiesAndUpdateCILManager(
                    otherDocument.GetServerResponse()
                );
            }

            // The status is saved at once, but the panels and blocker stay as they are for about a
            // second (see SetViewAndStatusToDefault).
            SetViewAndStatusToDefault();
            EventBus.Instance.Publish(new CilEventChannel.IdentitySwitchFinished(localSelection, false));
        }

        /// <summary>
        /// Saves NotStarted as the stored status at once. After a one-second DOTween interval it
        /// hides the retry popup, both panels and the blocker, clears the manager's in-progress
        /// flag and finishes the modal if one was given. Because of the delay, the blocker stays
        /// visible for roughly one second after this call.
        /// </summary>
        public void SetViewAndStatusToDefault()
        {
            CILManagerMultipleIdentitiesStatusHadler.SaveStatusOnStorage(
                CILManagerMultipleIdentitiesStatus.NotStarted
            );

            Sequence showView = DOTween.Sequence();
            showView.AppendInterval(1);
            showView.AppendCallback
                (() =>
                {
                    retryPopup.SetActive(false);
                    accountSelection.SetActive(false);

                    selectionConfirmation.SetActive(false);

                    loadingBlocker.SetActive(false);

                    cilManager.SetIdentityChangeInProgress(false);

                    if (modal != null)
                        modal.Finish();
                 });
            showView.Play();
        }

        /// <summary>
        /// The old document fills the local panel and the new document fills the other panel.
        /// </summary>
        private void SetAccountSelectionData(
            CILDocumentWallet cilDocumentWallet,
            bool isLoginAction
        )
        {
            isLogin = isLoginAction;
            localDocument = cilDocumentWallet.oldDocument;
            otherDocument = cilDocumentWallet.newDocument;

            floorValueLocal.text = GetFloorFromDocument(localDocument).ToString();
            scoreValueLocal.text = GetLifetimeScoreFromDocument(localDocument).ToString();
            magicValueLocal.text = GetMagicFromDocument(localDocument).ToString();
            SetFacebookUI(facebookBaseLocal, facebookTextLocal, facebookValueLocal, localDocument);

            floorValueOther.text = GetFloorFromDocument(otherDocument).ToString();
            scoreValueOther.text = GetLifetimeScoreFromDocument(otherDocument).ToString();
            magicValueOther.text = GetMagicFromDocument(otherDocument).ToString();
            SetFacebookUI(facebookBaseOther, facebookTextOther, facebookValueOther, otherDocument);
        }

        /// <summary>
        /// Reuses the same readers as the panels, so the confirmation always matches the stats
        /// shown on the panel that was picked.
        /// </summary>
        private void SetConfirmationData(CILDocument document)
        {
            floorValueConfirmation.text = GetFloorFromDocument(document).ToString();
            scoreValueConfirmation.text = GetLifetimeScoreFromDocument(document).ToString();
            magicValueConfirmation.text = GetMagicFromDocument(document).ToString();
            facebookBaseConfirmation.text = GetAccountTypeFromDocument(document);
            SetFacebookUI(facebookBaseConfirmation, facebookTextConfirmation, facebookValueConfirmation, document);

            if (document == localDocument)
                titleTextConfirmation.text = Language.Get("LOCAL_ACCOUNT");
            else
                titleTextConfirmation.text = Language.Get("OTHER_ACCOUNT");
        }

        /// <summary>
        /// Shows the Facebook name row only when the document has a business token and a name can
        /// be found; otherwise it shows the GUEST or FACEBOOK label. For example, a document with a
        /// token but no stored name shows the base label "FACEBOOK". The name comes from the
        /// Facebook manager and not from the document, so both panels show the same name when both
        /// have tokens.
        /// </summary>
        private void SetFacebookUI(Text baseText, Text titleText, Text valueText, CILDocument document)
        {
            baseText.text = GetAccountTypeFromDocument(document);
            string facebookName = GetFacebookName();

            if (string.IsNullOrEmpty(document.GetFacebookBusinessToken()) || string.IsNullOrEmpty(facebookName))
            {
                baseText.gameObject.SetActive(true);
                titleText.gameObject.SetActive(false);
                valueText.gameObject.SetActive(false);
            }
            else
            {
                baseText.gameObject.SetActive(false);
                titleText.gameObject.SetActive(true);
                valueText.gameObject.SetActive(true);
                valueText.text = facebookName;
            }
        }

        /// <summary>
        /// Uses the live user data first and the last stored user data second; returns an empty
        /// string when neither exists or when there is no Facebook manager.
        /// </summary>
        private string GetFacebookName()
        {
            string username = string.Empty;

            if (facebookManager != null)
            {
                if (facebookManager.userData != null)
                {
                    username = facebookManager.userData.Name;
                }
                else
                {
                    FacebookLocalUserData localUserData = facebookManager.GetLastUserDataFromStorage();
                    if (localUserData != null)
                        username = localUserData.name;
                }
            }

            return username;
        }

        /// <summary>
        /// A null or empty business token counts as a guest account.
        /// </summary>
        private string GetAccountTypeFromDocument(CILDocument fromdDocument)
        {
            if (string.IsNullOrEmpty(fromdDocument.GetFacebookBusinessToken()))
                return Language.Get("GUEST");
            else
                return Language.Get("FACEBOOK");
        }

        /// <summary>
        /// Reads custom_data.score_sum and returns 0 when the document, projectFields, custom_data
        /// or the key is missing.
        /// </summary>
        private int GetLifetimeScoreFromDocument(CILDocument fromDocument)
        {
            if (fromDocument != null)
            {
                if (fromDocument.projectFields != null)
                {
                    JSONNode custom_data = fromDocument.projectFields["custom_data"];
                    if (custom_data != null && custom_data["score_sum"] != null)
                        return custom_data["score_sum"].AsInt;
                }
            }
            return 0;
        }

        /// <summary>
        /// Same lookup as the score, but for custom_data.round.
        /// </summary>
        private int GetFloorFromDocument(CILDocument fromDocument)
        {
            if (fromDocument != null)
            {
                if (fromDocument.projectFields != null)
                {
                    JSONNode custom_data = fromDocument.projectFields["custom_data"];
                    if (custom_data != null && custom_data["round"] != null)
                        return custom_data["round"].AsInt;
                }
            }
            return 0;
        }

        /// <summary>
        /// Walks the currency array and returns the "q" value as an int from the first entry whose
        /// "n" matches the Magic currency name, ignoring case and surrounding spaces. For example,
        /// [{"n":" MAGIC ","q":40}] gives 40. An empty array or no match gives 0.
        /// </summary>
        private int GetMagicFromDocument(CILDocument fromDocument)
        {
            if (fromDocument.projectFields["currency"] != null)
            {
                if (fromDocument.projectFields["currency"].AsArray != null)
                {
                    if (fromDocument.projectFields["currency"].AsArray.Count > 0)
                    {
                        foreach (JSONNode currency in fromDocument.projectFields["currency"].Childs)
                        {
                            string currencyName = (string)currency["n"];
                            int currencyQuantity = currency["q"].AsInt;

                            if (currencyName.ToLower().Trim() == Currencies.CurrencyName.Magic.ToString().ToLower().Trim())
                            {
                                return currencyQuantity;
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Nulling both documents makes the close button do nothing until a new wallet arrives.
        /// </summary>
        private void SetUIBeforeFacebookAction()
        {
            this.Log("SetUIBeforeFacebookAction");
            localDocument = otherDocument = null;
            loadingBlocker.SetActive(true);
        }

        /// <summary>
        /// Adds a listener only while the popup is hidden, so repeated failure events while it is
        /// shown don't stack callbacks. The listener removes all listeners before calling back, so
        /// each press runs the callback once.
        /// </summary>
        public void ShowRetryAtFailedStep(CilEventChannel.ShowRetryForFail e)
        {
            if (!retryPopup.activeSelf)
            {
                retryButton.onClick.AddListener(() =>
                {
                    retryButton.onClick.RemoveAllListeners();
                    retryPopup.SetActive(false);
                    e.callback?.Invoke();
                });

                retryPopup.SetActive(true);
            }
        }

        /// <summary>
        /// When the connection comes back while the popup is open, this presses retry by invoking
        /// the button's onClick.
        /// </summary>
        public void AtConnectRequestFinished(OnConnectRequestFinished e)
        {
            if (e.connected && retryPopup.activeSelf)
                retryButton.onClick.Invoke();
        }

        /// <summary>
        /// Uses the logged-in user's TokenForBusiness; a failure opens a retry that reruns this
        /// whole handler with the same event.
        /// </summary>
        public void AtFacebookLogin(LoginUserData e)
        {
            this.Log("AtFacebookUserLogin...");

            SetUIBeforeFacebookAction();
            if (cilManager != null)
            {
                //either of user logs in or system auto logs in
                cilManager.ChangeFacebookIdentity(
                    MyAccountActionType.Login,
                    e.user.TokenForBusiness,
                    ChangeFacebookIdentitySuccessCallback,
                    () =>
                    {
                        this.Log("AtFacebookLogout -> ChangeFacebookIdentity failed!");
                        RetryAtLogin(e);
                    }
                );
            }
            else
            {
                Debug.LogError("CIL manager is null, abort everything...");
            }
        }

        /// <summary>
        /// The listener removes itself before calling AtFacebookLogin again, so a repeated failure
        /// adds exactly one new listener.
        /// </summary>
        private void RetryAtLogin(LoginUserData e)
        {
            retryButton.onClick.AddListener(() =>
            {
                retryButton.onClick.RemoveAllListeners();
                retryPopup.SetActive(false);
                AtFacebookLogin(e);
            });

            retryPopup.SetActive(true);
        }

        /// <summary>
        /// Accepts a null event, as AtLoginFailed passes.
        /// </summary>
        public void AtFacebookLogout(Logout e)
        {
            this.Log("AtFacebookLogout...");

            SetUIBeforeFacebookAction();

            if (cilManager != null)
            {
                // Uses the event's old business token when it is present and non-empty; otherwise
                // it asks the manager for the token stored in its documents.
                string oldBussinessTokenCopySet =
                    e != null && !string.IsNullOrEmpty(e.oldBusinessToken) ?
                    e.oldBusinessToken :
                    cilManager.GetBusinessTokenFromDocuments();

                cilManager.ChangeFacebookIdentity(
                    MyAccountActionType.Logout,
                    oldBussinessTokenCopySet,
                    ChangeFacebookIdentitySuccessCallback,
                    () =>
                    {
                        this.Log("AtFacebookLogout -> GetAllIdentities failed!");
                        RetryAtLogout(e);
                    }
                );
            }
            else
            {
                Debug.LogError("CIL manager is null, abort everything...");
            }
        }

        private void RetryAtLogout(Logout e)
        {
            retryButton.onClick.AddListener(() =>
            {
                retryButton.onClick.RemoveAllListeners();
                retryPopup.SetActive(false);
                AtFacebookLogout(e);
            });

            retryPopup.SetActive(true);
        }

        /// <summary>
        /// With no business token on the current document there is nothing to undo, so only the
        /// status and view are reset; otherwise a logout runs with a null event, so the token comes
        /// from the manager's documents.
        /// </summary>
        public void AtLoginFailed(LoginFailed e)
        {
            //this action is necessary only for unknown source of token in cil document, try to see if there
            //are an user logged in with facebook
            if (string.IsNullOrEmpty(cilManager.currentDocument.GetFacebookBusinessToken()))
                SetViewAndStatusToDefault();
            else
                AtFacebookLogout(null);
        }

        /// <summary>
        /// The wallet's showDocumentSelectionModal decides between letting the player choose and
        /// switching silently. The silent path publishes SilentLogin, saves NotStarted at once
        /// without the one-second delay, publishes IdentitySwitchFinished(true, true) and finishes
        /// the modal.
        /// </summary>
        private void ChangeFacebookIdentitySuccessCallback(
            MyAccountActionType type,
            CILDocumentWallet cilDocumentWallet
        )
        {
            if (cilDocumentWallet.showDocumentSelectionModal)
            {
                EventBus.Instance.Publish(new MyAccountUserAction(type, MyAccountInputType.Open));
                SetAccountSelectionData(cilDocumentWallet, type == MyAccountActionType.Login);
                accountSelection.SetActive(true);
                loadingBlocker.SetActive(false);
            }
            else
            {
                EventBus.Instance.Publish(new MyAccountUserAction(type, MyAccountInputType.SilentLogin));
                loadingBlocker.SetActive(false);

                CILManagerMultipleIdentitiesStatusHadler.SaveStatusOnStorage(
                        CILManagerMultipleIdentitiesStatus.NotStarted
                    );

                EventBus.Instance.Publish(new CilEventChannel.IdentitySwitchFinished(true, true));

                if (modal != null)
                    modal.Finish();
            }
        }
    }
}
