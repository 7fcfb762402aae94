/*
 * Navigation node for the after-practice modal. Its constructor listens for the tournament manager
 * and FTUE storage from providers, and for game stop and finish events. Before a stop it marks the
 * reward as received when FTUE v2 is on and "main" is finished. On finish it stores the game
 * result. IsValid needs no running tournament, a practice game model and a known result; Attach
 * chooses the real or dummy prefab by the flag, and Deattach clears the result.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.FTUE;
using AlraVex;
using UnityEngine;

namespace Jalbelio.Navigation
{
    public class AfterPracticeNode : Node
    {
        private TournamentManager tm;
        private IEndGameResult lastGameResult;

        private FtueMHModule ftueModule;
        private IFtueStorage ftueManager;
        private bool rewardAlreadyReceived;

        public AfterPracticeNode()
        {
            ftueModule = BelriLin.GetMHModule<FtueMHModule>();

            EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>>(this, (ev) =>
            {
                // The as cast leaves tm null for any other manager type, which keeps IsValid
                // false.
                tm = ev.instance as TournamentManager;
            });

            EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, (ev) =>
            {
                ftueManager = ev.instance;
            });

            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeGameFinished);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
        }

        private void AtBeforeGameFinished(GameChannel.BeforeStopGame e)
        {
            if (ftueModule != null && ftueModule.ftue_v2_enabled.AsBool && ftueManager.HasFinished("main"))
            {
                // Nothing in this class resets the flag, so once set, every later Attach shows the
                // dummy prefab.
                rewardAlreadyReceived = true;                
            }
        }

        private void AtGameFinished(GameChannel.TheGameHasFinished e)
        {
            lastGameResult = e.gameResult;
        }

        public override bool IsValid(object args)
        {
            bool isValid = false;
            if (tm != null && tm.GetCurrentTournamentModel() == null && tm.GetPracticeGameModel() != null && LastGameResultIsValid(args))
            {
                isValid = true;
            }
            return isValid;
        }

        private bool LastGameResultIsValid(object args)
        {
            // A result passed as args replaces the stored one; other args fall back to the result
            // recorded at TheGameHasFinished.
            if (args != null && args is IEndGameResult)
            {
                lastGameResult = args as IEndGameResult;
            }
            return lastGameResult != null;
        }

        public override void Attach(MHScreen screen, object args)
        {
            if (!rewardAlreadyReceived)
            {                
                AttachModalWithCallback(new FeatureSkinElementSlugs(GetFeatureSlug(), "AfterPracticePrefab"), screen);
            }
            else
            {                
                AttachModalWithCallback(new FeatureSkinElementSlugs(GetFeatureSlug(), "DummyPrefab"), screen);
            }
        }

        public override void Deattach(MHScreen screen, object args)
        {
            // Clearing means the next IsValid needs a new result from args or a new finished game.
            lastGameResult = null;
        }

        public override string GetFeatureSlug()
        {
            return "AfterPracticeGame";
        }
    }
}
