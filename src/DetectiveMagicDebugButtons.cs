/*
 * Debug panel handlers that run the magic manager's numbered steps on the current board and write
 * each card's resulting value onto its card view. Start registers two listeners: one keeps the
 * magic manager handed out by a provider request, and the other takes the user's board view when a
 * game starts. Both must have fired before a step button does anything useful. Each button starts
 * from a fresh set of default card values, so a step shows only its own effect unless the handler
 * chains earlier steps itself, as Step3 and Step8 do.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.BoardV2;
using Jalbelio.BoardV2.Magic;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;

public class DetectiveMagicDebugButtons : LanmeLia
{
    /// <summary>
    /// Stays null until a provider request for the manager arrives; every step handler does nothing
    /// while it is null.
    /// </summary>
    private MagicManagerAndEventsBoardV2 magicManager;
    /// <summary>
    /// Set on each StartGame, so it follows the board of the latest game; the step handlers read it
    /// without a null check.
    /// </summary>
    private SolitaireBoardView boardViewV2;

    public void Start()
    {
        base.Start();
        EventBus.Instance.AddListener(this, delegate (ProviderRequestAsync<MagicManagerAndEventsBoardV2> ev)
        {
            magicManager = ev.instance;
        });
        EventBus.Instance.AddListener(this, delegate (GameChannel.StartGame e)
        {
            boardViewV2 = GameKlondikeBase.Instance.GetUserBoard().boardController.myBoardView;
        });
    }

    /// <summary>
    /// Shows step 1 alone on default values; steps 2 and 4 to 7 follow the same pattern with their
    /// own step.
    /// </summary>
    public void Step1()
    {
        Debug.Log("Step 1 pressed!");
        if (magicManager != null)
        {
            // Values are fetched fresh per press, so repeated presses don't stack step 1 on top of
            // itself.
            Dictionary<Card, int> cardValues = magicManager.GetDefaultCardValues();
            magicManager.DoStep_1_ForMagic(ref cardValues);
            List<Card> cardList = new List<Card>(cardValues.Keys);
            foreach (Card lCard in cardList)
            {
                // This is a hard cast: each card view on the board has to be a
                // DebugPlayingCardView, or the cast throws.
                DebugPlayingCardView lCardView = (DebugPlayingCardView)boardViewV2.GetCardView(lCard);
                lCardView.SetCardText(cardValues[lCard].ToString());
            }
        }
    }

    public void Step2()
    {
        Debug.Log("Step 2 pressed!");
        if (magicManager != null)
        {
            Dictionary<Card, int> cardValues = magicManager.GetDefaultCardValues();
            magicManager.DoStep_2_ForMagic(ref cardValues);
            List<Card> cardList = new List<Card>(cardValues.Keys);
            foreach (Card lCard in cardList)
            {
                DebugPlayingCardView lCardView = (DebugPlayingCardView)boardViewV2.GetCardView(lCard);
                lCardView.SetCardText(cardValues[lCard].ToString());
            }
        }
    }

    public void Step3()
    {
        Debug.Log("Step 3 pressed!");
        if (magicManager != null)
        {
            Dictionary<Card, int> cardValues = magicManager.GetDefaultCardValues();
            // Step 3 works on the output of steps 1 and 2, so both run first on the same
            // dictionary.
            magicManager.DoStep_1_ForMagic(ref cardValues);
            magicManager.DoStep_2_ForMagic(ref cardValues);
            // The returned cards are labelled "4" and every other card "0"; the dictionary values
            // after step 3 are not displayed.
            List<Card> cardsList = magicManager.DoStep_3_ForMagic(ref cardValues);
            List<Card> cardList = new List<Card>(cardValues.Keys);
            foreach (Card lCard in cardList)
            {
                DebugPlayingCardView lCardView = (DebugPlayingCardView)boardViewV2.GetCardView(lCard);
                if (cardsList.Contains(lCard))
                {
                    lCardView.SetCardText(4.ToString());
                }
                else
                {
                    lCardView.SetCardText("0");
                }
            }
        }
    }

    public void Step4()
    {
        Debug.Log("Step 4 pressed!");
        if (magicManager != null)
        {
            Dictionary<Card, int> cardValues = magicManager.GetDefaultCardValues();
            magicManager.DoStep_4_ForMagic(ref cardValues);
            List<Card> cardList = new List<Card>(cardValues.Keys);
            foreach (Card lCard in cardList)
            {
                DebugPlayingCardView lCardView = (DebugPlayingCardView)boardViewV2.GetCardView(lCard);
                lCardView.SetCardText(cardValues[lCard].ToString());
            }
        }
    }

    public void Step5()
    {
        Debug.Log("Step 5 pressed!");
        if (magicManager != null)
        {
            Dictionary<Card, int> cardValues = magicManager.GetDefaultCardValues();
            magicManager.DoStep_5_ForMagic(ref cardValues);
            List<Card> cardList = new List<Card>(cardValues.Keys);
            foreach (Card lCard in cardList)
            {
                DebugPlayingCardView lCardView = (DebugPlayingCardView)boardViewV2.GetCardView(lCard);
                lCardView.SetCardText(cardValues[lCard].ToString());
            }
        }
    }

    public void Step6()
    {
        Debug.Log("Step 6 pressed!");
        if (magicManager != null)
        {
            Dictionary<Card, int> cardValues = magicManager.GetDefaultCardValues();
            magicManager.DoStep_6_ForMagic(ref cardValues);
            List<Card> cardList = new List<Card>(cardValues.Keys);
            foreach (Card lCard in cardList)
            {
                DebugPlayingCardView lCardView = (DebugPlayingCardView)boardViewV2.GetCardView(lCard);
                lCardView.SetCardText(cardValues[lCard].ToString());
            }
        }
    }

    public void Step7()
    {
        Debug.Log("Step 7 pressed!");
        if (magicManager != null)
        {
            Dictionary<Card, int> cardValues = magicManager.GetDefaultCardValues();
            magicManager.DoStep_7_ForMagic(ref cardValues);
            List<Card> cardList = new List<Card>(cardValues.Keys);
            foreach (Card lCard in cardList)
            {
                DebugPlayingCardView lCardView = (DebugPlayingCardView)boardViewV2.GetCardView(lCard);
                lCardView.SetCardText(cardValues[lCard].ToString());
            }
        }
    }

    public void Step8()
    {
        Debug.Log("Step 8 pressed!");
        if (magicManager != null)
        {
            Dictionary<Card, int> cardValues = magicManager.GetDefaultCardValues();
            // The first and second cards are picked from the default values before any step runs.
            // The same list is handed to step 8 after steps 1 to 7 have updated the dictionary.
            List<Card> firstAndSecondCard = magicManager.GetFirstAndSecondCardForMagic(ref cardValues);
            magicManager.DoStep_1_ForMagic(ref cardValues);
            magicManager.DoStep_2_ForMagic(ref cardValues);
            magicManager.DoStep_3_ForMagic(ref cardValues);
            magicManager.DoStep_4_ForMagic(ref cardValues);
            magicManager.DoStep_5_ForMagic(ref cardValues);
            magicManager.DoStep_6_ForMagic(ref cardValues);
            magicManager.DoStep_7_ForMagic(ref cardValues);
            Card thirdCard = magicManager.DoStep_8_ForMagic(ref cardValues, firstAndSecondCard);
            List<Card> cardList = new List<Card>(cardValues.Keys);
            // All texts are cleared first, so only the chosen cards keep a label afterwards.
            foreach (Card lCard in cardList)
            {
                DebugPlayingCardView lCardView = (DebugPlayingCardView)boardViewV2.GetCardView(lCard);
                lCardView.SetCardText(string.Empty);
            }
            // The list may be null or shorter than two, and its entries may be null, so each label
            // is guarded separately. Each label shows the card's final value, e.g. "1st: 12".
            if (firstAndSecondCard != null && firstAndSecondCard.Count > 0 && firstAndSecondCard[0] != null)
            {
                DebugPlayingCardView lFirstCardView = (DebugPlayingCardView)boardViewV2.GetCardView(firstAndSecondCard[0]);
                lFirstCardView.SetCardText("1st: " + cardValues[firstAndSecondCard[0]]);
            }
            if (firstAndSecondCard != null && firstAndSecondCard.Count > 1 && firstAndSecondCard[1] != null)
            {
                DebugPlayingCardView lSecondCardView = (DebugPlayingCardView)boardViewV2.GetCardView(firstAndSecondCard[1]);
                lSecondCardView.SetCardText("2nd: " + cardValues[firstAndSecondCard[1]]);
            }
            // Step 8 may return no card, in which case no third label is written.
            if (thirdCard != null)
            {
                DebugPlayingCardView lThirdCardView = (DebugPlayingCardView)boardViewV2.GetCardView(thirdCard);
                lThirdCardView.SetCardText("3rd: " + cardValues[thirdCard]);
            }
        }
    }

    public void Cancel()
    {
        Debug.Log("Cancel pressed!");
        // The handler only publishes the close event; closing is left to whoever listens for it.
        EventBus.Instance.Publish(new CloseDetectiveMagicModal());
    }
}
