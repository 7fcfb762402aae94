/*
 * Runs the in-game quit screen. QuitScreenModal calls Init on attach, which wires Continue and
 * Quit to the buttons. Once the tournament manager is provided, Init picks the current tournament
 * or else the practice game, sets the texts and publishes QuitScreenOpened. Continue, Quit, a game
 * start in the tree, and any navigation open or close call Hide, which plays the OUT animations
 * once. HideFinished then either resets the navigation stack after a quit in the tree or finishes
 * the modal, and a game stop finishes the modal at once.
 */
using System.Collections;
using System.Collections.Generic;
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.CIL;
using UnityEngine;
using UnityEngine.UI;

public class QuitScreenViewModel : LanmeLia
{
   #region Public fields

   protected GameKlondikeBase gameManager = null;
   protected QuitScreenModal myModal = null;
   protected GameObject tournamentText = null;
   protected GameObject roundText = null;
   protected Button continueButton = null;
   protected Button quitButton = null;
   protected ITournament tournamentModel = null;
   protected bool isInTree = false;
   /// <summary>
   /// Guards LoadComponents, which both Start and Init call, so the lookups run once whichever
   /// comes first.
   /// </summary>
   protected bool componentsLoaded = false;
   protected bool resetStack = false;
   /// <summary>
   /// Makes Hide run only once, so several close triggers play the OUT animation a single time.
   /// </summary>
   protected bool alreadyFinished = false;

   #endregion

   #region Unity callbacks
   /// <summary>
   /// Use this for initialization
    /// </summary>
   void Start()
   {
      base.Start();
      LoadComponents();
   }

   void OnDestroy()
   {
      RemoveListeners();
   }
   #endregion

   #region Public functions

   public void Init(bool isInTree = false)
   {
      this.isInTree = isInTree;

      LoadComponents();
      AddButtonEventListeners();

      EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (e) =>
      {

         // The provided instance is cast to TournamentManager. Its current tournament is used,
         // with the practice game model as the fallback when there is none.
         TournamentManager TM = e.instance as TournamentManager;

         tournamentModel = TM.GetCurrentTournamentModel();
         if (tournamentModel == null)
            tournamentModel = TM.GetPracticeGameModel();

         SetText();

         EventBus.Instance.Publish(new QuitScreenChannel.QuitScreenOpened(tournamentModel.GetTournamentType(), tournamentModel.GetRoundNumber(), isInTree));
      });

      AddListeners();

      AnimationHelper.StartAllAnimationsInChildren(gameObject, "IN");
   }
   #endregion

   #region Private functions

   private void LoadComponents()
   {
      if (componentsLoaded) { return; }
      componentsLoaded = true;

      myModal = GetComponent<QuitScreenModal>();

      var RibbonBackground = transform.Find("RibbonBackground");

      tournamentText = RibbonBackground.Find("TournamentText").gameObject;
      roundText = RibbonBackground.Find("RoundText").gameObject;
      continueButton = RibbonBackground.Find("ContinueButton").GetComponent<Button>();
      quitButton = RibbonBackground.Find("QuitButton").GetComponent<Button>();
   }

   private void SetText()
   {
      // Any non-practice tournament shows the tournament text, while practice shows the round
      // text.
      if (tournamentModel.GetTournamentType() != TournamentType.Practice)
      {
         tournamentText.SetActive(true);
         roundText.SetActive(false);
      }
      else
      {
         tournamentText.SetActive(false);
         roundText.SetActive(true);
      }
   }

   private void AddButtonEventListeners()
   {
      continueButton.onClick.RemoveAllListeners();
      continueButton.onClick.AddListener(Continue);

      quitButton.onClick.RemoveAllListeners();
      quitButton.onClick.AddListener(Quit);
   }

   /// <summary>
   /// Called when Continue button clicked
   /// </summary>
   public void Continue()
   {
      EventBus.Instance.Publish(new QuitScreenChannel.QuitScreenClosed(tournamentModel.GetTournamentType(), tournamentModel.GetRoundNumber(), isInTree));
      Hide();
   }

   /// <summary>
   /// Called when Quit button clicked
   /// </summary>
   public void Quit()
   {
        EventBus.Instance.Publish(new QuitScreenChannel.Quit(tournamentModel.GetTournamentType(), tournamentModel.GetRoundNumber(), isInTree));
        // Read by HideFinishedDelayed: after a quit the modal is not finished there, and in the
        // tree the stack is reset instead.
        resetStack = true;

        if (isInTree)
        {
            // In the tree the tournament is ended through the provided manager instead of by
            // forfeiting the game below.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (e) =>
            {
                e.instance.EndTournament(false, true);
            });
        }

        Hide();

        if (!isInTree && gameManager != null)
           gameManager.UserForfeit();
   }

   private void AddListeners()
   {
      EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<GameKlondikeBase>>(this, (e) =>
      {
         gameManager = e.instance;
      });

      EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtGameStarted);
      EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtGameStopped);
      EventBus.Instance.AddListener<NavigationChannel.Open>(this, AtNodeAttached);
      EventBus.Instance.AddListener<NavigationChannel.Close>(this, AtNodeClosed);
   }

   private void RemoveListeners()
   {
      // Removes every bus listener this object added, including the provider callbacks from Init
      // and Quit.
      eventBus.RemoveAllListeners(this);
   }

   private void AtGameStarted(GameChannel.StartGame e)
   {
      if (isInTree)
      {
         Hide();
      }
   }

   private void AtGameStopped(GameChannel.StopGame e)
   {
      // A game stop drops all listeners and closes the modal without playing the OUT animation.
      RemoveListeners();
      myModal.Finish();
   }

   private void AtNodeAttached(NavigationChannel.Open e)
   {
      Hide();
   }

   private void AtNodeClosed(NavigationChannel.Close e)
   {
      Hide();
   }

   private void Hide()
   {
      if (alreadyFinished) return;
      alreadyFinished = true;

      AnimationHelper.StartAllAnimationsInChildren(gameObject, "OUT");
      foreach (Button button in GetComponentsInChildren<Button>())
         button.interactable = false;
   }

   /// <summary>
   /// This class never calls it; it defers the close-up by one frame.
   /// </summary>
   public void HideFinished()
   {
      StartCoroutine(HideFinishedDelayed());
   }

   private IEnumerator HideFinishedDelayed()
   {
      // Yielding a plain value waits one frame before the code below runs.
      yield return true;
      if (resetStack)
      {
         if (isInTree)
            EventBus.Instance.Publish(new NavigationChannel.ResetStack());
      }
      else
      {
         RemoveListeners();
         myModal.Finish();
      }
   }
   #endregion
}
