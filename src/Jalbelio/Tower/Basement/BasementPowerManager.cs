/*
 * Tracks the basement player's power during a solitaire round. It drains power through penalties,
 * refills it from light cards taken off the board, charges it after wins, and pauses the game to
 * offer a refill shop when power reaches zero. Everything it changes lives on the shared
 * BasementPlayerStorage singleton, and it reacts to game, tournament, shop and basement events
 * that it subscribes to when constructed. Items found this round are counted so that a
 * PreReshuffle stop can undo what they granted. The refill shop's outcome either resumes the
 * paused game or ends it on the board's bus as a power loss.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using Jalbelio.BoardV2;
using Jalbelio.Navigation;
using Jalbelio.Base;
using AlraVex;
using Jalbelio.ShuffleIDUsage;
using SolitaireBoardModel = Jalbelio.BoardV2.SolitaireBoardModel;

namespace Jalbelio.Tower.Basement
{

    /// <summary>
    /// Registers itself as Instance and subscribes to all its events from the constructor, so one
    /// construction makes it live; myBoard is filled only by a StartGame in an active basement.
    /// </summary>
    public class BasementPowerManager : BelriLin
    {
        /// <summary>
        /// Taken from GameKlondikeBase at each basement StartGame; ApplyPenalty and the power-loss
        /// ending in AtShopModalFinished read it, so they depend on a game having started.
        /// </summary>
        public SolitaireBoardModel myBoard;

        IFtueStorage towerFtueStorage;

        /// <summary>
        /// Counts of Charger, Lamp and Generator cards consumed this round, keyed by type; Battery
        /// cards are never added. It is created on the first recorded item, so it can be null until
        /// then.
        /// </summary>
        Dictionary<LightCard.LightType, int> currentRoundItems;

        /// <summary>
        /// Set by RestorePlayerPower and cleared by RegeneratePowerAfterWinOrReshuffle;
        /// CanChargeBattery falls back to it when given null.
        /// </summary>
        IEndGameResult lastGameResult;

        private static BasementPowerManager instance;
        /// <summary>
        /// Null until the constructor has run; a second construction replaces the first.
        /// </summary>
        public static BasementPowerManager Instance
        {
            get
            {
                return instance;
            }
        }

        public BasementPowerManager()
        {
            instance = this;

            AttachListeners();
        }

        private void AttachListeners()
        {
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
            EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtTheGameHasFinished);
            // Keeps the FTUE storage when its provider is announced; until then towerFtueStorage
            // is null and the generator tutorial step in ConsumeLightCard is skipped.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, 
                (e) => {
                    towerFtueStorage = e.instance;
                });

            EventBus.Instance.AddListener<BasementChannel.RestorePlayerPower>(this, AtRestorePlayerPower);
            EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopModalFinished);
        }

        private void AtStartGame(GameChannel.StartGame e)
        {
            // Returns only when storage exists and is inactive; with no storage at all the handler
            // carries on.
            if(BasementPlayerStorage.Instance != null && !BasementPlayerStorage.Instance.IsActive())
            {
                return;
            }

            // Passing null takes the clearing branch, so every item count from an earlier round is
            // dropped before play starts.
            ClearItmesUnlockedCurrentRound(null);
            myBoard = GameKlondikeBase.Instance.GetUserBoard();

            BasementPlayerStorage.Instance.SaveAndSync();

            // atStart lets the shop open even before gameStarted is set; a battery already at 0
            // pauses the game and shows the shop after 0.3 s.
            OpenRefillShop(true);
        }

        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {         
            // Only a PreReshuffle result in an active basement rolls back this round's items;
            // other results leave the counts for the next StartGame to clear.
            if(BasementPlayerStorage.Instance != null && BasementPlayerStorage.Instance.IsActive() && e.gameResult != null && e.gameResult.GetResult() == ResultType.PreReshuffle)
            {
                ClearItmesUnlockedCurrentRound(e.gameResult);
            }
        }

        private void AtTheGameHasFinished(NavigationChannelTournament.TournamentRoundEnd e)
        {
            if(BasementPlayerStorage.Instance != null && !BasementPlayerStorage.Instance.IsActive())
            {
                return;
            }

            DashboardEvents.DashboardEventsManager eventsManager = null;
            // The manager is captured by a listener registered here; if its callback has not run
            // by the check below, eventsManager stays null and the reset is skipped.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEvents.DashboardEventsManager>>(this, (ev) => {
                eventsManager = ev.instance;
            });

            // Storage is reset only when the round was lost, the active event is a basement event,
            // and that event's status is anything other than Active.
            if(e.gameResult.IsAnyLose() && eventsManager != null && eventsManager.GetActiveEvent() != null && DashboardEventsBundles.IsBasementEvent(eventsManager.GetActiveEvent().functionalityBundle) && eventsManager.GetActiveEventStatus() != DashboardEvents.DashboardEvent.Status.Active)
            {
                Log("Resetting player storage because finished basement round outside of event!");
                BasementPlayerStorage.Instance.Reset();
            }

            // Storage is saved after every tournament round end in an active basement, whether or
            // not it was reset.
            BasementPlayerStorage.Instance.SaveAndSync();
        }

        private void AtRestorePlayerPower(BasementChannel.RestorePlayerPower e)
        {
            // Stored before the checks so a later CanChargeBattery(null) can reuse this result.
            this.lastGameResult = e.gameResult;

            // A win with a chargeable battery plays a timed sequence; every other case, including
            // a null result, calls the callback at once.
            if(lastGameResult != null && lastGameResult.IsAnyWin() && CanChargeBattery(lastGameResult))
            {
                // Timeline: after 0.1 s UpdatePowerFromCharger is published, then after a further
                // 2 s the callback runs, so the caller waits about 2.1 s in all.
                Sequence seqCharge = DOTween.Sequence();
                seqCharge.AppendInterval(0.1f);
                seqCharge.AppendCallback(()=>{
                    EventBus.Instance.Publish<BasementChannel.UpdatePowerFromCharger>(new BasementChannel.UpdatePowerFromCharger());
                });
                seqCharge.AppendInterval(2.0f);
                seqCharge.AppendCallback(()=>{
                    if(e.callback != null)
                    {
                        e.callback();
                    }
                });
                seqCharge.Play();
            }
            else if(e.callback != null)
            {
                e.callback();
            }
        }

        /// <summary>
        /// Charging needs, in order: an active storage, health not equal to the maximum, round 2 or
        /// later, and the charger unlocked; then the result must be a win or a PreReshuffle.
        /// Example: health 3 of 5, round 2, charger unlocked and a win gives true; the same at
        /// round 1 gives false.
        /// </summary>
        public bool CanChargeBattery(IEndGameResult gameResult)
        {
            if(gameResult == null)
            {
                // A null argument falls back to the result saved by the last RestorePlayerPower;
                // if that was cleared too, the method returns false.
                gameResult = lastGameResult;
            }

            BasementPlayerStorage storage = BasementPlayerStorage.Instance;
            if(storage == null || !storage.IsActive())
            {
                return false;
            }

            if(storage.healthPoints == storage.maxHealthPoints)
            {
                //Full battey
                return false;
            }

            if(storage.round < 2 || !storage.chargerUnlocked)
            {
                return false;
            }

            if(gameResult != null)
            {
                if(gameResult.IsAnyWin() || gameResult.GetResult() == ResultType.PreReshuffle)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds healthPointRegeneration straight onto health and clears lastGameResult, so a
        /// following CanChargeBattery(null) returns false until the next RestorePlayerPower.
        /// </summary>
        public void RegeneratePowerAfterWinOrReshuffle()
        {
            BasementPlayerStorage storage = BasementPlayerStorage.Instance;
            if(storage != null && storage.IsActive())
            {
                storage.healthPoints += storage.healthPointRegeneration;
                lastGameResult = null;
            }
        }

        /// <summary>
        /// Does nothing while auto-win is missing or running, or when powerLoss is 0. Otherwise
        /// subtracts powerLoss and lets OpenRefillShop decide whether to pause; for example health
        /// 2 with powerLoss 2 reaches 0 and the shop opens.
        /// </summary>
        public void ApplyPenalty()
        {
            if (myBoard.managers.autoWin == null || myBoard.managers.autoWin.isRunning)
                return;

            if(BasementPlayerStorage.Instance == null || BasementPlayerStorage.Instance.powerLoss == 0)
            {
                return;
            }

            BasementPlayerStorage.Instance.healthPoints -= BasementPlayerStorage.Instance.powerLoss;

            OpenRefillShop();
        }

        /// <summary>
        /// Applies a light card's effect to storage; a null or invalid card, or missing storage,
        /// changes nothing.
        /// </summary>
        public void ConsumeLightCard(LightCard card)
        {
            BasementPlayerStorage storage = BasementPlayerStorage.Instance;

            if(card == null || !card.IsValid || storage == null)
            {
                return;
            }

            // The type checks are separate ifs but test one value, so at most one branch runs. A
            // battery adds healthPointsFromItem without being recorded for rollback.
            if(card.lightType == LightCard.LightType.Battery)
            {
                storage.healthPoints += storage.healthPointsFromItem;
            }

            // Recorded so a PreReshuffle can set chargerUnlocked back to false.
            if(card.lightType == LightCard.LightType.Charger)
            {
                AddItemUnlockedCurrentRound(LightCard.LightType.Charger);

                storage.chargerUnlocked = true;
            }

            // A Lamp refills to maxHealthPoints whatever the current health, and is recorded for
            // rollback.
            if(card.lightType == LightCard.LightType.Lamp)
            {
                AddItemUnlockedCurrentRound(LightCard.LightType.Lamp);

                storage.healthPoints = storage.maxHealthPoints;
            }

            if(card.lightType == LightCard.LightType.Generator)
            {
                AddItemUnlockedCurrentRound(LightCard.LightType.Generator);

                // Each Generator card adds one part and is counted, so a PreReshuffle can subtract
                // the same number.
                storage.generatorParts += 1;

                if(towerFtueStorage != null)
                {
                    bool hasGeneratorParts = storage.generatorParts >= storage.maxGeneratorParts;
                    // Fires when parts reach the maximum while the basement tutorial step is below
                    // 6; e.g. parts going from 2 to 3 with maxGeneratorParts 3 and step 4 passes,
                    // while a step already at 6 or 7 does not.
                    bool shouldShowFtue = hasGeneratorParts && towerFtueStorage.GetStepFor("basement") < 6;

                    if(shouldShowFtue && hasGeneratorParts)
                    {
                        // Step 6 and the checkpoint are set before GeneratorFixed is published,
                        // and step 7 is written right after it.
                        towerFtueStorage.SetStepFor(6, "basement", false);
                        storage.passedCheckpoint = true;

                        EventBus.Instance.Publish<BasementChannel.GeneratorFixed>(new BasementChannel.GeneratorFixed());

                        towerFtueStorage.SetStepFor(7, "basement", false);
                    }                    
                }
            }
        }


        /// <summary>
        /// Creates the dictionary on first use and increments the count for the type, starting at
        /// 1.
        /// </summary>
        private void AddItemUnlockedCurrentRound(LightCard.LightType item)
        {
            if(currentRoundItems == null)
            {
                currentRoundItems = new Dictionary<LightCard.LightType, int>();
            }

            if(currentRoundItems.ContainsKey(item))
            {
                currentRoundItems[item]++;
            }
            else
            {
                currentRoundItems.Add(item, 1);
            }
        }

        /// <summary>
        /// With a PreReshuffle result, undoes what this round's items granted, checking Generator,
        /// then Lamp, then Charger and acting only on the first type present; the counts stay in
        /// the dictionary. Any other result, including null, just empties the counts. Example: two
        /// Generators and a Lamp lower generatorParts by 2 through the Generator branch alone.
        /// </summary>
        private void ClearItmesUnlockedCurrentRound(IEndGameResult gameResult)
        {            
            BasementPlayerStorage storage = BasementPlayerStorage.Instance;

            if(currentRoundItems == null || storage == null)
            {
                return;
            }

            if(gameResult != null && gameResult.GetResult() == ResultType.PreReshuffle)
            {
                if(currentRoundItems.ContainsKey(LightCard.LightType.Generator))
                {
                    storage.generatorParts -= currentRoundItems[LightCard.LightType.Generator];
                }
                else if(currentRoundItems.ContainsKey(LightCard.LightType.Lamp))
                {
                    storage.ResetHealthAfterLoss();
                }
                else if(currentRoundItems.ContainsKey(LightCard.LightType.Charger))
                {
                    storage.chargerUnlocked = false;
                }
            }
            else
            {
                currentRoundItems.Clear();
            }
        }

        /// <summary>
        /// Maps card types to inventory items: Lamp to Battery, Generator to Generator, Charger to
        /// Charger. Battery is never recorded, so it never matches.
        /// </summary>
        public bool HasFoundItemThisRound(BasementPlayerStorage.InventoryItem item)
        {
            if(currentRoundItems == null || currentRoundItems.Count == 0)
            {
                return false;
            }

            // Returns on the first recorded type that maps to the requested item; only key
            // presence matters, not the count.
            foreach(KeyValuePair<LightCard.LightType, int> element in currentRoundItems)
            {
                if(element.Key == LightCard.LightType.Lamp && item == BasementPlayerStorage.InventoryItem.Battery)
                {
                    return true;
                }
                else if(element.Key == LightCard.LightType.Generator && item == BasementPlayerStorage.InventoryItem.Generator)
                {
                    return true;
                }
                else if(element.Key == LightCard.LightType.Charger && item == BasementPlayerStorage.InventoryItem.Charger)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Outside StartGame it does nothing before gameStarted is set. Only health of exactly 0,
        /// with the power tutorial complete, opens the shop: the power display is updated, the game
        /// paused, and the PowerShopMetaScreen opened after 0.3 s at start or with no interval
        /// otherwise.
        /// </summary>
        private void OpenRefillShop(bool atStart=false)
        {
            if(!atStart && !GameKlondikeBase.Instance.gameStarted)
            {
                return;
            }

            if(BasementPlayerStorage.Instance.healthPoints == 0 && BasementTutorialManager.Instance != null && BasementTutorialManager.Instance.PowerFTUEComplete())
            {
                EventBus.Instance.Publish<BasementChannel.UpdatePowerVisually>(new BasementChannel.UpdatePowerVisually(false));
                EventBus.Instance.Publish<GameChannel.PauseGame>(new GameChannel.PauseGame());

                Sequence seq = DOTween.Sequence();
                seq.AppendInterval(atStart ? 0.3f : 0.0f);
                seq.AppendCallback(()=>{
                    EventBus.Instance.Publish<NavigationChannel.Open>(new NavigationChannel.Open(new BasementNavigationChannel.PowerShopMetaScreen()));
                });
                seq.Play();
            }
        }

        /// <summary>
        /// Shop closes outside an active basement, from other shop models, or from a shop the user
        /// opened manually leave the game as it is.
        /// </summary>
        private void AtShopModalFinished(ShopChannel.ShopModalFinished e)
        {
            if(BasementPlayerStorage.Instance != null && !BasementPlayerStorage.Instance.IsActive())
            {
                return;
            }

            if(!(e.shopModel is IAP.PowerShopModel))
            {
                return;
            }

            IAP.PowerShopModel shopModel = (IAP.PowerShopModel)e.shopModel;
            if(shopModel.openedManually)
            {
                return;
            }
            
            // Decides between resuming the paused game and ending it as a power loss.
            bool shouldResumeGame = false;

            if(e.userPurchased)
            {                
                // A purchase that still leaves health at 0 or below is logged and handled like a
                // skip, ending the game.
                if(BasementPlayerStorage.Instance.healthPoints <= 0)
                {
                    Logger.LogDebugException(new UnityEngine.UnityException("Shop for refill closed but battery is still 0!"));
                    shouldResumeGame = false;
                }
                else
                {
                    shouldResumeGame = true;
                }
            }
            else
            {
                // Skipping the first modal while a second power shop offer is valid returns
                // without resuming or ending, so the game stays paused.
                if(!shopModel.isSecondModal && BasementPlayerStorage.Instance.IsSecondPowerShopvalid())
                {
                    //Mandatory offer available after first skip
                    return;
                }

                //Skip pressed
                shouldResumeGame = false;
            }

            if(shouldResumeGame)
            {
                EventBus.Instance.Publish<GameChannel.ResumeGame>(new GameChannel.ResumeGame());
            }
            else
            {
                // Ends the round through the board's own bus with ResultType.LosePower.
                myBoard.myBus.Publish(new BoardChannel.UserFinishedGame(myBoard.player, false, true, ResultType.LosePower));
            }
        }
    }
}
