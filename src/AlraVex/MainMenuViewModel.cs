/*
 * Runs the main menu modal. When the modal attaches, it wires the play button and an optional
 * leaderboard button, disabled until the in-animation ends. It also asks slot attach points over
 * the EventBus to add the extras, quests, more-games, settings and Facebook prefabs, and takes
 * provider instances and split-test flags through sticky async provider listeners. Play and
 * leaderboard clicks finish the modal, and the back button opens a quit screen. After each
 * Facebook login, logout or failed-login event it attaches the matching button again one second
 * later.
 */
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Base;
using UnityEngine;
using Jalbelio.QuestsV2;
using Jalbelio.SplitTests;
using UnityEngine.UI;
using Jalbelio.Navigation;

namespace AlraVex
{
	/// <summary>
	/// Gets its work through the IModalEventListener callbacks; all EventBus listeners are
	/// registered with this as owner so that AtModalDetach can drop them together.
	/// </summary>
	public class MainMenuViewModel : LanmeLia, IModalEventListener
	{
		/// <summary>
		/// Filled in by the FacebookManager provider listener; both Facebook button click handlers
		/// throw a UnityException while it is still null.
		/// </summary>
		public FacebookManager fbManager;

		/// <summary>
		/// Gates the more-games prefab, which also needs cross-promo to be enabled and initialized
		/// and to have a valid more-games interstitial.
		/// </summary>
		public bool attachMoreGamesButton = true;
		public bool attachSettingsButton = false;

		[HideInInspector]
		public Button extrasButton;

		[HideInInspector]
		public Button playButton;

		[HideInInspector]
		public Button leaderboardButton;

		/// <summary>
		/// Read once on attach; the quest button is set up only when it exists and its enabled
		/// property is true.
		/// </summary>
		QuestMHModule questsV2Module;
		QuestManager questV2Manager;
		protected ModalViewModel myModalView;
		protected GameObject playGO;
		/// <summary>
		/// Wraps AtQuestsV2ButtonClick with a 0.4 s throttleTime, and the quest button calls
		/// Trigger instead of the handler directly.
		/// </summary>
		protected ThrottleCallback questBtn;
		/// <summary>
		/// Both flags start true and take the split-test values only when the manager has data; a
		/// missing key yields the "TRUE" default.
		/// </summary>
		protected bool questButtonEnabled = true;
		protected bool questButtonOpenMHModal = true;

		protected SplitTestsManager splitTestsManager;

		public MainMenuViewModel() { }

		public void AtModalAttach(ModalChannel.AtModalAttach e)
		{
			Log("FBLVM", "AtModalAttach");

			myModalView = e.modalViewModel;

			questsV2Module = LanmeLia.GetMHModule<QuestMHModule>();

			// Unlike the leaderboard, the play child is required: Transform.Find returns null when
			// the path is absent, and the .gameObject access would then throw.
			playGO = transform.Find("Panel/play").gameObject;
			playButton = playGO.GetComponent<Button>();

			// Stays disabled until AnimFinished runs after the in-animation, so play cannot be
			// pressed mid-animation.
			playButton.interactable = false;
			playButton.onClick.AddListener(delegate { AtPlayButtonClick(); });

			// Optional: without this child, leaderboardButton stays null and AnimFinished skips
			// it.
			Transform leaderboardParent = transform.Find("Panel/leaderboard");
			if (leaderboardParent != null)
			{
				GameObject leaderboardGO = leaderboardParent.gameObject;
				leaderboardButton = leaderboardGO.GetComponent<Button>();

				leaderboardButton.interactable = false;
				leaderboardButton.onClick.AddListener(delegate { AtLeaderboardButtonClick(); });
			}

			// extrasButton is assigned only inside this setup callback.
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab("MainMenuExtras", "ExtrasBtn", "extras_button", (go) => {
				extrasButton = go.GetComponent<Button>();
			}));

			// This disable takes effect only if the callback above has already run.
			if(extrasButton != null) {
				extrasButton.interactable = false;
			}


			// When the manager has no data, the defaults stay in place.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SplitTestsManager>>(this, (ev) => {
				splitTestsManager = ev.instance;
				if (splitTestsManager.HasData())
				{
					questButtonEnabled = splitTestsManager.GetCurrentData().GetValueFor("quest_button_available", "TRUE").AsBool;
					questButtonOpenMHModal = splitTestsManager.GetCurrentData().GetValueFor("quest_button_our_modal", "TRUE").AsBool;
				}
			});

			if (questsV2Module != null && questsV2Module.enabled.AsBool)
			{
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<QuestManager>>(this, (ev) =>
				{
					questV2Manager = ev.instance;
					if (questV2Manager != null)
					{
						questBtn = new ThrottleCallback(AtQuestsV2ButtonClick, "mainMenuQuestBtn");
						questBtn.throttleTime = 0.4f;

						EventBus.Instance.Publish(new SlotChannel.AttachPrefab("MainMenuExtras" //parentAttachPoint
						, "QuestsV2Btn" //display_order
						, "quests_button" //resource_path
						, delegate (GameObject go) { //CustomModalSetup
							go.GetComponent<Button>().onClick.AddListener(delegate
							{
								questBtn.Trigger();
							});
						}));
					}
				});
			}

			// The checks short-circuit left to right, so GetInstance is not reached when
			// attachMoreGamesButton or isEnabled is false.
			if(attachMoreGamesButton
				&& CrossPromo.MHCrossPromo.isEnabled
				&& CrossPromo.MHCrossPromo.GetInstance().bannerManager.initialized 
				&& CrossPromo.MHCrossPromo.GetInstance().HasAnyValidInterstitials(CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_MORE_GAMES_BUTTON))
			{
				EventBus.Instance.Publish(new SlotChannel.AttachPrefab("XpromoModalsAndBanners" //parentAttachPoint
					, "MoreGamesButton" //display_order
					, "slot_crosspromo_moregames_button" //resource_path
					, null //CustomModalSetup
					, this.gameObject //specificParent
				));				
			}

			if(attachSettingsButton)
			{
				EventBus.Instance.Publish(new SlotChannel.AttachPrefab("MainMenuExtras" //parentAttachPoint
					, "SettingsButton" //display_order
					, "slot_settings_button" //resource_path
					, null //CustomModalSetup
					, this.gameObject //specificParent
				));
			}
			

			// Comes last; it registers the Facebook listeners and attaches the first login or
			// logout button.
			LoadFacebookButton();
		}

        public void AtModalShow(ModalChannel.AtModalShow e)
        {
			Log("FBLVM", "AtModalShow");
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
        }

        public void AtModalHide(ModalChannel.AtModalHide e)
        {
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
			// Removes every EventBus listener owned by this, including the provider and Facebook
			// ones, so later login events no longer schedule buttons.
			EventBus.Instance.RemoveAllListeners(this);
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
			// Only the back button opens the quit screen; other close touches are ignored.
			if(e.isBackButton)
			{
				EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.QuitMenuScreen(Jalbelio.Navigation.Manager.ScreenType.Modal)));
			}
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e)
        {
        }

        public void AtModalExit(ModalChannel.AtModalExit e)
        {
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
			AnimFinished();
        }		

		public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
		{
		}

		/// <summary>
		/// Depends on myModalView, which AtModalAttach sets.
		/// </summary>
		public void AtLeaderboardButtonClick()
		{
			EventBus.Instance.Publish(new NavigationChannel.Continue(new DrabeLia.AfterMenuLeaderboardMetaScreen()));

			myModalView.Finish();
		}

		public void AtPlayButtonClick()
		{
			// The tournament origin is published before the modal finishes.
			EventBus.Instance.Publish(new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.MainMenu));

			Log("MM", "click on play");
			myModalView.Finish();
		}
		

		public void AtQuestsV2ButtonClick()
		{			
			EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.QuestsV2Screen()));

		}

		private void LoadFacebookButton()
		{
			// The three state listeners are registered before the provider request, so logins
			// after attach swap the button.
			EventBus.Instance.AddListener<FacebookChannel.Login>(this, AtFacebookLogin);
			EventBus.Instance.AddListener<FacebookChannel.Logout>(this, AtFacebookLogout);
			EventBus.Instance.AddListener<FacebookChannel.LoginFailed>(this, AtFacebookLoginFailed);

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<FacebookManager>>(this, (ev) =>
			{
				fbManager = ev.instance;
				// Picks the first button from the current state: logged in with data gets logout,
				// anything else gets login.
				if (fbManager.isLoggedInAndHasData())
				{
					AttachLogoutButton();
				}
				else
				{
					AttachLoginButton();
				}
			});
		}

		private void AttachLoginButton()
		{
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab("MainMenuExtras" //parentAttachPoint
					, "FacebookLogin" //display_order
					, "facebook_button_login" //resource_path
					, delegate (GameObject loginGO) { //CustomModalSetup

						// A missing object or Button component leaves the slot without a click
						// handler and logs nothing.
						if (loginGO == null)
						{
							return;
						}

						loginGO.SetActive(true);


						Button loginButton = loginGO.GetComponent<Button>();
						if (loginButton == null)
						{
							return;
						}
						loginButton.onClick.AddListener(delegate
						{
							if (fbManager == null)
							{
								throw new UnityException("fbManager is null in mainmenu");
							}

							fbManager.LoginFB();
							// The pressed button is returned to its pool; its replacement comes
							// from AtFacebookLogin or AtFacebookLoginFailed one second later.
							loginGO.GetComponent<IPoolRelease>().ReleaseObject();

							EventBus.Instance.Publish(new FacebookChannel.FacebookButtonPressed(false));
						});
					} //CustomModalSetup
					, this.gameObject //specificParent
					, true //parentToSelf
			));
		}

		private void AttachLogoutButton()
		{
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab("MainMenuExtras" //parentAttachPoint
					, "FacebookLogout" //display_order
					, "facebook_button_logout" //resource_path
					, delegate (GameObject logoutGO) { //CustomModalSetup
						if (logoutGO == null)
						{
							Debug.LogError("logoutGO is null after attach");
							return;
						}
						logoutGO.SetActive(true);
						Button logoutButton = logoutGO.GetComponent<Button>();
						logoutButton.onClick.AddListener(delegate
						{
							// Unity's == also reports a destroyed object as null, so this catches
							// a button destroyed after setup.
							if (logoutGO == null)
							{
								Debug.LogError("logoutGO is null after pressing it.");
								return;
							}

							if (fbManager == null)
							{
								throw new UnityException("fbManager is null in mainmenu");
							}
							fbManager.Logout();

							var rPool = logoutGO.GetComponent<IPoolRelease>();

							if (rPool == null)
								Debug.LogError("logoutGO missing IPoolRelease");
							else
								rPool.ReleaseObject();

							// Passes true for logout, where the login button passes false.
							EventBus.Instance.Publish(new FacebookChannel.FacebookButtonPressed(true));
						});
					} //CustomModalSetup
					, this.gameObject //specificParent
					, true //parentToSelf
			));
		}

		public void AtFacebookLogin(FacebookChannel.Login e)
		{
			// Invoke finds the method by its name string, so renaming AttachLogoutButton would
			// stop this call without a compile error.
			Invoke("AttachLogoutButton", 1f);
		}

		public void AtFacebookLogout(FacebookChannel.Logout e)
		{			
			Invoke("AttachLoginButton", 1f);
		}

		public void AtFacebookLoginFailed(FacebookChannel.LoginFailed e)
		{
			Invoke("AttachLoginButton", 1f);
		}		

		public void AnimFinished()
		{
			// Each of the three buttons is enabled only if present; the null checks cover a
			// missing leaderboard and an extras button that was never attached.
			if (playButton != null && playButton.gameObject != null && !(playButton.interactable))
			{
				playButton.interactable = true;
			}

			if (extrasButton != null && extrasButton.gameObject != null && !(extrasButton.interactable))
			{ 
			    extrasButton.interactable = true;
			}

			if (leaderboardButton != null && leaderboardButton.gameObject != null && !(leaderboardButton.interactable))
			{
				leaderboardButton.interactable = true;
			}
			
		}
	}
}
