using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.TrackingChannel;
using Jalbelio.Modals;
using AlraVex;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Turns game, shop, purchase, tutorial and settings events into category/action/label analytics
/// events. Listeners on the global bus live for the object's lifetime; listeners on the per-game
/// board buses are added at game start and removed at game stop.
/// </summary>
public class TrackingManager : TrackingBase
{
    protected BaseTournamentManager tournamentManager;
    protected IShopManager shopManager;
    protected StatsManager statsManager;

    protected IEventBus solitaireBoardBus;     
    protected IEventBus opponentSolitaireBoardBus;

    protected IEventBus endGameBus;

    protected bool isGameRunning;

    protected int ftueLastSlideTracked = -1;

    protected bool afterMagicHint;

    private DRADAFEN.PayingStatus userStatusAtStartPurchase;
    private bool isWithMissout;

    protected Jalbelio.CIL.CILManager cilManager;
    protected Jalbelio.Diamonds.DiamondsManager diamondsManager;
    protected Jalbelio.PiggyBank.PiggyBankManager piggyBankManager;
    protected Jalbelio.Framework.FTUE.FtueStorageDefaultMobile ftueManager;
    protected Jalbelio.SplitTests.SplitTestsManager splitTestManager;
    protected ConverterPiggyToDiamondsMHModule converterPiggyToDiamondsModule;
    protected Jalbelio.Leaderboard.ILeaderboardTypes ldbTypesManager;

    protected TournamentStartOrigin tournamentStartOrigin;

    protected TournamentTracking tournamentTracking;

    protected QuestEventsTrackingManager questEventTracking;

    protected Jalbelio.Modals.ModalViewModel topModal;
    

    public const string magicBalanceAtStartAppKey = "mb_asap";

    /// <summary>
    /// Each sticky provider handler only stores a manager reference. Quest tracking needs four of
    /// them, so every handler that supplies one of those four retries InitQuestTracking, and
    /// whichever arrives last creates it.
    /// </summary>
    public TrackingManager()
    {
        // get some managers that are already inited    
        Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (ev) =>
        {
            tournamentManager = ev.instance;
        });
        Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<UserManager>>(this, (ev) =>
        {
            this.userManager = ev.instance;
            
            InitQuestTracking();
        });
        Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<StatsManager>>(this, (ev) =>
        {
            statsManager = ev.instance;
        });
        Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<IShopManager>>(this, (ev) =>
        {
            shopManager = ev.instance;
        });
        Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<MagicManager>>(this, (ev) =>
        {
            magicManager = ev.instance;
            InitQuestTracking();
        });

        Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.Framework.FTUE.IFtueStorage>>(this, (ev) =>
        {
            // The cast throws InvalidCastException if the registered IFtueStorage is any other
            // implementation.
            ftueManager = (Jalbelio.Framework.FTUE.FtueStorageDefaultMobile)ev.instance;
        });

        Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.Diamonds.DiamondsManager>>(this, (ev) =>
        {
            diamondsManager = ev.instance;
            InitQuestTracking();
        });
        Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.PiggyBank.PiggyBankManager>>(this, (ev) =>
        {
            piggyBankManager = ev.instance;
            InitQuestTracking();
        });
        Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.SplitTests.SplitTestsManager>>(this, (ev) =>
        {
            splitTestManager = ev.instance;
        });

        Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.Leaderboard.ILeaderboardTypes>>(this, (ev) =>
        {
            ldbTypesManager = ev.instance;
        });

        Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.CIL.CILManager>>(this, (ev) =>
        {
            cilManager = ev.instance;
        });

        // Listeners are attached before this object is published as a provider, so handlers are in
        // place before anything can look up this instance.
        AttachListeners();

        // Tried once more here so that creating quest tracking does not depend on which provider
        // handler ran last.
        InitQuestTracking();

        Jalbelio.Events.EventBus.Instance.Publish(new Jalbelio.Events.StickyChannel.ProviderRequestAsync<TrackingManager>(this));
    }
    
    /// <summary>
    /// Does nothing until the user, magic, diamonds and piggy bank managers are all set. Creates
    /// the tracker at most once, so a provider published again later never replaces it.
    /// </summary>
    void InitQuestTracking()
    {        
        if (userManager == null || magicManager == null || diamondsManager == null || piggyBankManager == null)
        {
            return;
        }

        if (questEventTracking != null)
        {
            return;
        }
        questEventTracking = new QuestEventsTrackingManager(userManager, magicManager, diamondsManager, piggyBankManager);
    }

    

    #region ATTACH_ADD_REMOVE_LISTENERS

    /// <summary>
    /// Subscribes only to the global bus. Listeners on the board buses are added per game in
    /// AddBoardListeners. Overrides can add more subscriptions.
    /// </summary>
    protected virtual void AttachListeners()
    {
        EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
        EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);

        EventBus.Instance.AddListener<TournamentChannel.TournamentStarted>(this, AtTournamentStarted);
        EventBus.Instance.AddListener<TournamentChannel.TournamentEnded>(this, AtTournamentEnded);

        EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundStart>(this, AtTournamentRoundStart);
        EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtTournamentRoundEnd);

        EventBus.Instance.AddListener<Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Jalbelio.Currencies.Currency.Magic>>(this, AtMagicQuantityUpdate);
        EventBus.Instance.AddListener<Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Jalbelio.Currencies.Currency.Diamonds>>(this, AtDiamondsQuantityUpdate);
        EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopOpened);
        EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopClosed);
        EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundOpened>(this, AtConvertDuringRoundOpened);
        EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundFinished>(this, AtConvertDuringRoundClosed);
        EventBus.Instance.AddListener<DRADAFEN.IAPChannel.PurchaseStart>(this, AtPurchaseStart);
        EventBus.Instance.AddListener<DRADAFEN.IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
        EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.SessionStart>(this, AtSessionStart);
        EventBus.Instance.AddListener<Jalbelio.Events.XPromoChannel.LogEvent>(this, AtXpromoLogEvent);
        EventBus.Instance.AddListener<Jalbelio.Events.XPromoChannel.XpromoInstallFromOtherSource>(this, AtXpromoInstallFromDifferentSource);
        EventBus.Instance.AddListener<Jalbelio.Events.XPromoChannel.XPromoInstallFromAppsFlyer>(this, AtXpromoInstallFromAppsFLyer);
        EventBus.Instance.AddListener<NavigationChannelTournament.RateUsTracking>(this, AtRateUsTrackingEvent);
        EventBus.Instance.AddListener<NavigationChannelTournament.FTUETracking>(this, AtFTUETrackingEvent);
        EventBus.Instance.AddListener<Jalbelio.Currencies.CurrenciesChannel.RewardWasClaimed<Jalbelio.Currencies.Rewards.FreeMagicCooldown>>(this, AtDailyFreeMagicClaim);
        EventBus.Instance.AddListener<Jalbelio.Currencies.CurrenciesChannel.RewardWasClaimed<Jalbelio.Currencies.Rewards.FreeDiamondsCooldown>>(this, AtDailyFreeDiamondsClaim);
        EventBus.Instance.AddListener<ShopChannel.ShopHelpBubbleOpened>(this, AtShopHelpBubbleOpened);
        EventBus.Instance.AddListener<ShopChannel.CurrencyInfoBubbleOpened>(this, AtCurrencyInfoBubbleOpened);
        EventBus.Instance.AddListener<NavigationChannelTournament.FirstAppOpenTracking>(this, AtFirstAppOpened);
        EventBus.Instance.AddListener<VolumeEventChannel.SoundButtonOpened>(this, AtSoundButtonOpened);
        EventBus.Instance.AddListener<VolumeEventChannel.SoundButtonPressed>(this, AtSoundButtonPressed);
        EventBus.Instance.AddListener<TournamentChannel.TournamentOriginChanged>(this, AtTournamentOriginChanged);
        EventBus.Instance.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished>(this, AtSplashScreenFinished);
        EventBus.Instance.AddListener<TournamentChannel.AfterPracticeOpen>(this, AtAfterPracticeOpen);
        EventBus.Instance.AddListener<TournamentChannel.AfterPracticeStartTournament>(this, AtAfterPracticeStartTournament);
        EventBus.Instance.AddListener<Jalbelio.Framework.FTUE.FtueChannel.FtueV2Step>(this, AtFtueV2Step);
        EventBus.Instance.AddListener<BreadcrumbsChannel.LogEvent>(this, AtBreadcrumbsEvent);
        EventBus.Instance.AddListener<Jalbelio.Navigation.NavigationChannel.AutoOpen>(this, AtAutoOpenNode);
        EventBus.Instance.AddListener<Jalbelio.Navigation.NavigationChannel.AutoClose>(this, AtAutoCloseNode);
        EventBus.Instance.AddListener<QuitScreenChannel.QuitScreenOpened>(this, AtQuitScreenOpened);
        EventBus.Instance.AddListener<QuitScreenChannel.QuitScreenClosed>(this, AtQuitScreenClosed);
        EventBus.Instance.AddListener<QuitScreenChannel.Quit>(this, AtQuitScreenQuit);
        EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(this, AtApplicationPaused);
        EventBus.Instance.AddListener<QuitScreenChannel.QuitAppMenuOpened>(this, AtQuitMenuOpened);
        EventBus.Instance.AddListener<QuitScreenChannel.QuitAppMenuClosed>(this, AtQuitMenuClosed);
        EventBus.Instance.AddListener<Jalbelio.QuestsV2.QuestChannel.QuestModalOpened>(this, AtQuestV2ModalOpened);
        EventBus.Instance.AddListener<Jalbelio.QuestsV2.QuestChannel.QuestModalClosed>(this, AtQuestV2ModalClosed);
        EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.FacebookButtonPressed>(this, AtFacebookButton);
        EventBus.Instance.AddListener<SlotChannel.CurrentModalChanged>(this, AtTopModalChanged);
        EventBus.Instance.AddListener<Jalbelio.Currencies.CurrenciesChannel.CurrencyWasConverted<Jalbelio.Currencies.Currency.Diamonds, Jalbelio.Currencies.Currency.Magic>>(this, AtDiamondsConvertedToMagic);
        
        EventBus.Instance.AddListener<Jalbelio.AdsFree.RewardedAdChannel.WatchStart>(this, AtWatchStart);
        EventBus.Instance.AddListener<Jalbelio.AdsFree.RewardedAdChannel.WatchEnd>(this, AtWatchEnd);
        EventBus.Instance.AddListener<Jalbelio.AdsFree.RewardedAdChannel.WatchButtonVisible>(this, AtWatchVisible);
        EventBus.Instance.AddListener<Jalbelio.AdsFree.RewardedAdChannel.RewardedAdLimitReached>(this, AtReardedAdLimitReached);
                
        EventBus.Instance.AddListener<Jalbelio.CIL.CilEventChannel.Register>(this, AtCilRegister);
        EventBus.Instance.AddListener<Jalbelio.CIL.CilEventChannel.DocumentUpdate>(this, AtCilDocumentUpdate);
        EventBus.Instance.AddListener<Jalbelio.Framework.FTUE.FtueChannel.AfterPracticeClosed>(this, AtAfterPracticeClosed);
        EventBus.Instance.AddListener<ShopChannel.GiftModalOpened>(this, AtGiftModalOpened);
        EventBus.Instance.AddListener<ShopChannel.GiftModalClaimed>(this, AtGiftModalClaimed);

        EventBus.Instance.AddListener<ShopChannel.WelcomeGiftAvailable>(this, AtWelcomeGiftAvailable);
        EventBus.Instance.AddListener<ShopChannel.WelcomeGiftModalOpened>(this, AtWelcomeGiftModalOpened);
        EventBus.Instance.AddListener<ShopChannel.WelcomeGiftAvailableInNewGameShop>(this, AtWelcomeGiftAvailableInNewGameShop);
        EventBus.Instance.AddListener<ShopChannel.WelcomePackageAvailable>(this, AtWelcomePackageAvailable);

        EventBus.Instance.AddListener<Jalbelio.ShuffleIDUsage.ShuffleIDUsageChannel.ShuffleIDUsageTrackingError>(this, AtShuffleIDUsageError);
        EventBus.Instance.AddListener<LeaderboardChannel.LeaderboardRewardOpened>(this, AtLeaderboardRewardOpened);
        EventBus.Instance.AddListener<LeaderboardChannel.LeaderboardRewardClosed>(this, AtLeaderboardRewardClosed);
        EventBus.Instance.AddListener<LeaderboardChannel.LeaderboardOpenedByUser>(this, AtLeaderboardOpenedByUser);
        EventBus.Instance.AddListener<LeaderboardChannel.LeaderboardClosedByUser>(this, AtLeaderboardClosedByUser);

        EventBus.Instance.AddListener<Jalbelio.BoardV2.BoardV2Channel.MagicUsedWhileCurrentHintIsMagic>(this, AtMagicUsedWhileCurrentHintIsMagic);

        EventBus.Instance.AddListener<UserProfileSettingsChannel.BatterySaver>(this, AtProfileBatterySaverToggle);

        EventBus.Instance.AddListener<Jalbelio.SendFeedback.SendUsFeedbackChannel.SendUsFeedbackSend>( this, AtSendUsFeedbackSend);
    }

    /// <summary>
    /// Global listeners are removed first, then the per-game board listeners, including the one
    /// kept on the global bus.
    /// </summary>
    void OnDestroy()
    {
        EventBus.Instance.RemoveAllListeners(this);
        RemoveBoardListeners();
    }

    /// <summary>
    /// Called at the end of AtStartGame, once the buses for the new game are stored.
    /// MagicAtChanceActionEvent goes on the global bus, but only while a board bus exists. The
    /// opponent and end-game buses only report UserGotStuck, so stuck events from the AI side are
    /// logged too.
    /// </summary>
    protected virtual void AddBoardListeners()
    {
        if (solitaireBoardBus!=null)
        {
            solitaireBoardBus.AddListener<BoardChannel.HintActionEventValid>(this, AtHintActionEventValid);
            solitaireBoardBus.AddListener<BoardChannel.AutoHintActionEvent>(this, AtAutoHintActionEventValid);
            solitaireBoardBus.AddListener<BoardChannel.UndoActionEventValid>(this, AtUndoActionEventValid);
            // Because this listener is on the global bus, RemoveAllListeners on the board bus does
            // not remove it. RemoveBoardListeners removes it by name.
            EventBus.Instance.AddListener<BoardChannel.MagicAtChanceActionEvent>(this, AtMagicAtChanceActionEvent);
            solitaireBoardBus.AddListener<BoardChannel.HintAnimationStart>(this, AtHintAnimationStart);
            solitaireBoardBus.AddListener<BoardChannel.HintAnimationFinish>(this, AtHintAnimationFinish);
            solitaireBoardBus.AddListener<BoardChannel.UserGotStuck>(this, AtUserGotStuck);
        }

        if (opponentSolitaireBoardBus != null)
        {
            opponentSolitaireBoardBus.AddListener<BoardChannel.UserGotStuck>(this, AtUserGotStuck);
        }

        if (endGameBus != null)
        {
            endGameBus.AddListener<BoardChannel.UserGotStuck>(this, AtUserGotStuck);
        }
    }

    /// <summary>
    /// RemoveAllListeners on the board bus also drops the one-shot FTUE foundation listeners that
    /// AtStartGame added, if they have not fired yet.
    /// </summary>
    protected virtual void RemoveBoardListeners()
    {
        if (solitaireBoardBus != null)
        {
            solitaireBoardBus.RemoveAllListeners(this);
        }

        if (endGameBus!=null)
        {
            endGameBus.RemoveAllListeners(this);
        }

        EventBus.Instance.RemoveListener<BoardChannel.MagicAtChanceActionEvent>(this, AtMagicAtChanceActionEvent);
    }


    /// <summary>
    /// Every hint animation resets afterMagicHint. It is set again only for a magic hint when
    /// GameKlondikeBase has no instance or no user board. While it is set, magic spends also log
    /// "Magic after hint".
    /// </summary>
    protected virtual void AtHintAnimationStart(BoardChannel.HintAnimationStart e)
    {
        String hintType = String.Empty;
        afterMagicHint = false;
        // Casts to TournamentManager. This throws if the manager is null or is a different
        // BaseTournamentManager subclass.
        if (!((TournamentManager)tournamentManager).IsInTournamentRound())
        {
            hintType = "Practice";
        }
        else
        {
            hintType = GetTournamentTrackingLabel();
        }

        if (e.type == HintPowerUp.HintType.Magic)
        {            
            if (GameKlondikeBase.Instance == null ||
            GameKlondikeBase.Instance.GetUserBoard() == null)
            {
                afterMagicHint = true;
            }

            LogEvent("Magic", "Magic hint", hintType);
        }
    }

    protected virtual void AtHintAnimationFinish(BoardChannel.HintAnimationFinish e)
    {

    }
    #endregion

    #region GAME_EVENTS

    /// <summary>
    /// Leaderboard reward shops are never logged here. The menu shop only bumps the "Sum" counter.
    /// Every other shop logs its own category event first and then the same counter.
    /// </summary>
    protected virtual void AtShopOpened(ShopChannel.ShopModalOpened e)
    {
        if (e.shopModel.GetShopType().type == DRADAFEN.ShopType.Type.leaderboardReward)
        {
            return;
        }
        if (e.shopModel.GetShopType().type == DRADAFEN.ShopType.Type.menuShop)
        {
            LogEvent("Sum", "Shop", "Open");
            return;
        }
        string shopCategory = GetShopCategory(e.shopModel);
        string userStatus = GetUserPayingStatus(e.shopModel);
        string action = e.loadFailed ? "Shop load failed" : "Open";
        LogEvent(shopCategory, action, userStatus);
        LogEvent("Sum", "Shop", "Open"); 
    }

    /// <summary>
    /// Closing a shop does not touch the "Sum" counter. Leaderboard reward shops and the menu shop
    /// log nothing.
    /// </summary>
    protected virtual void AtShopClosed(ShopChannel.ShopModalFinished e)
    {
        if (e.shopModel.GetShopType().type == DRADAFEN.ShopType.Type.leaderboardReward)
        {
            return;
        }
        if (e.shopModel.GetShopType().type == DRADAFEN.ShopType.Type.menuShop)
        {
            return;
        }

        string shopCategory = GetShopCategory(e.shopModel);
        string userStatus = GetUserPayingStatus(e.shopModel);
        string action = e.loadFailed ? "Shop load failed closed" : "Close";
        LogEvent(shopCategory, action, userStatus);
    }
    protected void AtConvertDuringRoundOpened(ShopChannel.ConvertDuringRoundOpened e)
    {
        string shopCategory = GetShopCategory(e.shopModel);
        string userStatus = GetUserPayingStatus();
        LogEvent(shopCategory, "Open", userStatus);
    }

    protected void AtConvertDuringRoundClosed(ShopChannel.ConvertDuringRoundFinished e)
    {
        string shopCategory = GetShopCategory(e.shopModel);
        string userStatus = GetUserPayingStatus();
        LogEvent(shopCategory, "Close", userStatus);
    }

    /// <summary>
    /// The paying status is stored at purchase start. The purchase-end labels then show the status
    /// the player had when the purchase began, not the status read at the end.
    /// </summary>
    protected void AtPurchaseStart(DRADAFEN.IAPChannel.PurchaseStart e)
    {
        if (e.package is DRADAFEN.IRewardedAdPackage)
        {
            string shopCategory = GetShopCategory(shopManager.GetLastOpenedShop());
            string userStatus = GetUserPayingStatus();
            LogEvent(shopCategory, "Incentivized ad watch", userStatus);
        }

        userStatusAtStartPurchase = userManager.UserPayingStatus;        
    }

    /// <summary>
    /// shopCategory and the status label stay empty when there is no shop manager or no last-opened
    /// shop. In that case a store package only logs the "Sum" events. isWithMissout comes from the
    /// most recent cross-promo sale VIEW event.
    /// </summary>
    protected void AtPurchaseEnd(DRADAFEN.IAPChannel.PurchaseEnd e)
    {
        string shopCategory = String.Empty;
        string userPayingStatusAndPurchaseInfo = String.Empty;
        ShopModel lastOpenedShopModel = null;

        if (shopManager!=null)
        {
            lastOpenedShopModel = shopManager.GetLastOpenedShop();
        }        

        if (lastOpenedShopModel!=null)
        {
            shopCategory = GetShopCategory(lastOpenedShopModel, isWithMissout);
            userPayingStatusAndPurchaseInfo = GetUserLabelInfoAtPurchasePackage(lastOpenedShopModel, e.package, e.result);
        }
        // Per-shop purchase events are logged only when both strings are non-empty. An unhandled
        // paying status gives an empty label, so those events are skipped as well.
        bool userStatusAndProductInfoFilled = !string.IsNullOrEmpty(shopCategory) && !string.IsNullOrEmpty(userPayingStatusAndPurchaseInfo);

        if (e.package.IsStorePackage())
        {
            // The keep-multiplier shop reports only the current paying status, without package
            // quantities.
            if (userStatusAndProductInfoFilled && lastOpenedShopModel.GetShopType() == DRADAFEN.ShopType.keepMultiplierShop)
            {
                userPayingStatusAndPurchaseInfo = GetUserPayingStatus();
            }

            switch (e.result)
            {
                case DRADAFEN.PurchaseResult.success:
                    if (userStatusAndProductInfoFilled)
                    {
                        // For piggy-bank packages in the leaderboard reward shop, the piggy
                        // quantity is sent as the event value. This relies on the package being a
                        // PiggyBankPackage whose first product is a PiggyBankProduct. Otherwise
                        // the as casts give null and the next line throws.
                        if (lastOpenedShopModel.GetShopType().type == DRADAFEN.ShopType.Type.leaderboardReward
                            && e.package.currencyType == CurrencyName.PiggyBank)
                        {
                            var piggyPack = e.package as DRADAFEN.PiggyBankPackage;
                            var firstProd = piggyPack.GetFirstProduct() as DRADAFEN.PiggyBankProduct;
                            int pigCur = firstProd.GetQuantity();
                            LogEvent(shopCategory, "Purchase", userPayingStatusAndPurchaseInfo, pigCur);
                        }
                        else
                        {
                            LogEvent(shopCategory, "Purchase", userPayingStatusAndPurchaseInfo);
                        }
                    }
                    // The "Sum" purchase counter is logged whether or not the per-shop event was,
                    // with the price SKU as the value.
                    LogEvent("Sum", "Purchase", "Purchase", e.package.GetPriceSku());
                    break;
                case DRADAFEN.PurchaseResult.notValid:
                    if (userStatusAndProductInfoFilled)
                    {
                        if (lastOpenedShopModel.GetShopType().type == DRADAFEN.ShopType.Type.leaderboardReward
                            && e.package.currencyType == CurrencyName.PiggyBank)
                        {
                            var piggyPack = e.package as DRADAFEN.PiggyBankPackage;
                            var firstProd = piggyPack.GetFirstProduct() as DRADAFEN.PiggyBankProduct;
                            int pigCur = firstProd.GetQuantity();
                            LogEvent(shopCategory, "Purchase validation fail", userPayingStatusAndPurchaseInfo, pigCur);
                        }
                        else
                        {
                            LogEvent(shopCategory, "Purchase validation fail", userPayingStatusAndPurchaseInfo);
                        }
                    }
                    LogEvent("Sum", "Purchase", "Purchase validation fail", e.package.GetPriceSku());
                    break;
                default:
                    if (userStatusAndProductInfoFilled)
                    {
                        if (lastOpenedShopModel.GetShopType().type == DRADAFEN.ShopType.Type.leaderboardReward
                            && e.package.currencyType == CurrencyName.PiggyBank)
                        {
                            var piggyPack = e.package as DRADAFEN.PiggyBankPackage;
                            var firstProd = piggyPack.GetFirstProduct() as DRADAFEN.PiggyBankProduct;
                            int pigCur = firstProd.GetQuantity();
                            LogEvent(shopCategory, "Purchase fail", userPayingStatusAndPurchaseInfo, pigCur);
                        }
                        else
                        {
                            LogEvent(shopCategory, "Purchase fail", userPayingStatusAndPurchaseInfo);
                        }
                    }
                    LogEvent("Sum", "Purchase", "Purchase fail", e.package.GetPriceSku());
                    break;
            }

            // && binds tighter than ||. An Android success logs the order even with an empty order
            // id. A notValid result logs it on any platform, but only when the order id is
            // non-empty.
            if (((ConfigManager.ConfigMain.projectUnityPlatform == RuntimePlatform.Android) && e.result == DRADAFEN.PurchaseResult.success) ||
                (e.result == DRADAFEN.PurchaseResult.notValid) && !String.IsNullOrEmpty(e.response.orderId))
            {
                LogEvent("Purchase", "Order", e.response.orderId);
            }
            
        }
        else if (e.package is DRADAFEN.IRewardedAdPackage)
        {
            // A skipped ad flow counts as rewarded, the same as a success.
            if (e.result == DRADAFEN.PurchaseResult.success ||
                e.result == DRADAFEN.PurchaseResult.skippedFlow)
            {
                LogEvent(shopCategory, "Incentivized ad rewarded", userPayingStatusAndPurchaseInfo);
            }
        }   
    }

    /// <summary>
    /// Builds "&lt;status&gt; &lt;qty&gt;", or "&lt;status&gt; &lt;qty1&gt; &lt;qty2&gt;" when the
    /// package has more than one product and the shop is not a narrow-loss shop. For example, a
    /// regular payer buying a 50 + 10 package gets "regular 50 10". Narrow-loss shops always show
    /// one quantity. The status is the one captured at purchase start, and an unhandled status
    /// gives an empty string.
    /// </summary>
    protected virtual string GetUserLabelInfoAtPurchasePackage(ShopModel shopModel, DRADAFEN.CurrencyPackage package, DRADAFEN.PurchaseResult result)
    {
        if (package.currencyType == CurrencyName.PiggyBank)
        {
            return GetUserLabelInfoAtPurchasePiggyBank(shopModel, package, result);
        }
        int productCount = package.GetProducts().Count;
        bool isNarrowLoss = shopModel.GetShopType().type == DRADAFEN.ShopType.Type.narrowLoss;
        bool is2ProductsSale = productCount > 1 && !isNarrowLoss;
        string labelInfo = string.Empty;

        switch (userStatusAtStartPurchase)
        {
            case DRADAFEN.PayingStatus.nonPayer:
                if (is2ProductsSale)
                {
                    labelInfo = string.Format("non-payer {0} {1}", package.GetFirstProduct().GetQuantity(), package.GetSecondProduct().GetQuantity());
                }
                else
                {
                    labelInfo = string.Format("non-payer {0}", package.GetFirstProduct().GetQuantity());
                }
                break;
            case DRADAFEN.PayingStatus.regular:
                if (is2ProductsSale)
                {
                    labelInfo = string.Format("regular {0} {1}", package.GetFirstProduct().GetQuantity(), package.GetSecondProduct().GetQuantity());
                }
                else
                {
                    labelInfo = string.Format("regular {0}", package.GetFirstProduct().GetQuantity());
                }
                break;
            case DRADAFEN.PayingStatus.dolphin:
                if (is2ProductsSale)
                {
                    labelInfo = string.Format("dolphin {0} {1}", package.GetFirstProduct().GetQuantity(), package.GetSecondProduct().GetQuantity());
                }
                else
                {
                    labelInfo = string.Format("dolphin {0}", package.GetFirstProduct().GetQuantity());
                }
                break;
            case DRADAFEN.PayingStatus.whale:
                if (is2ProductsSale)
                {
                    labelInfo = string.Format("whale {0} {1}", package.GetFirstProduct().GetQuantity(), package.GetSecondProduct().GetQuantity());
                }
                else
                {
                    labelInfo = string.Format("whale {0}", package.GetFirstProduct().GetQuantity());
                }
                break;
        }
        return labelInfo;
    }

    /// <summary>
    /// Piggy-bank label as "&lt;status&gt; &lt;tier&gt; &lt;quantity&gt;", using the status from
    /// purchase start.
    /// </summary>
    protected string GetUserLabelInfoAtPurchasePiggyBank(ShopModel shopModel, DRADAFEN.CurrencyPackage package, DRADAFEN.PurchaseResult result)
    {
        string labelInfo = string.Empty;
        string tierNumberString = string.Empty;
        string piggyQuantityString = string.Empty;
        int tierNumber = 0;
        int purchaseNumber = 0;

        purchaseNumber = piggyBankManager.GetPiggyBankPurchaseNumber();
        // On success or notValid the stored purchase number is used as it is. Any other result
        // adds one, so a failed attempt is labelled with the tier of the next purchase.
        if (result == DRADAFEN.PurchaseResult.success || result == DRADAFEN.PurchaseResult.notValid)
        {
            tierNumber = purchaseNumber;
        }
        else
        {
            tierNumber = purchaseNumber + 1;
        }

        // Tiers below 3 appear as the number itself. 3 and 4 become "3-4", and 5 and above become
        // "5+". For example, a failed attempt with purchase number 3 gives tier 4, labelled "3-4".
        if (tierNumber < 3)
        {
            tierNumberString = tierNumber.ToString();
        }
        else if (tierNumber < 5)
        {
            tierNumberString = "3-4";
        }
        else
        {
            tierNumberString = "5+";
        }

        //In the leaderboard reward shop we don't need the balance since there is only one scenario
        if (shopModel.GetShopType() == DRADAFEN.ShopType.leaderboardRewardShop)
        {
            return String.Format("Tier {0}", tierNumberString);
        }

        var logDictionary = piggyBankManager.converter.GetLogDictionary();

        int quantity = package.GetFirstProduct().GetQuantity();
       
        // A completed purchase reports the package quantity. Any other result reports the piggy
        // bank's current stored quantity.
        if (result != DRADAFEN.PurchaseResult.success && result != DRADAFEN.PurchaseResult.notValid)
        {
            quantity = piggyBankManager.GetStorage().PiggyBankQuantity;
        }
        // When the converter provides a log dictionary, the quantity is shown through its label.
        // Otherwise the raw number is shown, as in "dolphin 3-4 1200".
        piggyQuantityString = (logDictionary != null)
                            ? logDictionary.GetLabel(quantity, userStatusAtStartPurchase)
                            : quantity.ToString();
        switch (userStatusAtStartPurchase)
        {
            case DRADAFEN.PayingStatus.nonPayer:
                labelInfo = String.Format("non-payer {0} {1}", tierNumberString, piggyQuantityString);
                break;
            case DRADAFEN.PayingStatus.regular:
                labelInfo = String.Format("regular {0} {1}", tierNumberString, piggyQuantityString);
                break;
            case DRADAFEN.PayingStatus.dolphin:
                labelInfo = String.Format("dolphin {0} {1}", tierNumberString, piggyQuantityString);
                break;
            case DRADAFEN.PayingStatus.whale:
                labelInfo = String.Format("whale {0} {1}", tierNumberString, piggyQuantityString);
                break;
        }
        return labelInfo;
    }

    /// <summary>
    /// Throws if there is no tournament manager. Outside a tournament round it always returns
    /// "Practice", even when a round number is passed. A customRoundNumber of 0 means "use the
    /// current tournament model's round".
    /// </summary>
    protected virtual string GetTournamentTrackingLabel(int customRoundNumber = 0, bool granularValues = false)
    {
        if (tournamentManager == null)
        {
            throw new UnityException("TM: TournamentManager is null!");
        }

        if (!((TournamentManager)tournamentManager).IsInTournamentRound())
        {
            return "Practice";
        }

        if (customRoundNumber != 0)
        {
            return string.Format("Round {0}", customRoundNumber);
        }

        int roundNumber = tournamentManager.GetCurrentTournamentModel().GetRoundNumber();
       
        return string.Format("Round {0}", roundNumber);
    }

    /// <summary>
    /// Throws outside FTUE games and for game counts above 5. Returns an empty string when
    /// statsManager is not set.
    /// </summary>
    protected string GetFTUEGameNumberLabel()
    {
        if (!ftueManager.IsFTUEGame())
        {
            throw new UnityException("Method GetFTUEGameNumberLabel() should only be used in FTUE games (numPlayedGames <= 5)");
        }

        string numPlayedGamesLabel = string.Empty;

        if (statsManager != null)
        {
            int numPlayedGames = statsManager.GetNumPlayedGames();

            // A count of zero or less is treated as the first game and written back, so calling
            // this label getter can change the stored stats.
            if (numPlayedGames <= 0)
            {
                numPlayedGames = 1;
                statsManager.SetNumPlayedGames(numPlayedGames, true);
            }

            switch (numPlayedGames)
            {
                case 1:
                    numPlayedGamesLabel = "First Game";
                    break;
                case 2:
                    numPlayedGamesLabel = "Second Game";
                    break;
                case 3:
                    numPlayedGamesLabel = "Third Game";
                    break;
                case 4:
                    numPlayedGamesLabel = "Fourth Game";
                    break;
                case 5:
                    numPlayedGamesLabel = "Fifth Game";
                    break;
                default:
                    throw new UnityException("game number " + numPlayedGames + " is not a FTUE game");
            }
        }

        return numPlayedGamesLabel;
    }

    /// <summary>
    /// Throws on a null shop. Callers that pass shopManager.GetLastOpenedShop() therefore throw
    /// when no shop has been opened yet, and a shop type that GetShopTrackingData does not handle
    /// throws too.
    /// </summary>
    protected virtual string GetShopCategory(ShopModel shop, bool isMissOut = false)
    {
        if (shop == null)
        {
            throw new UnityException("Trying to get shop category from null shop model!");
        }

        var shopType = shop.GetShopType();
        CurrencyName shopCurrencyname = shopType.currency;

        return GetShopTrackingData(shopType, shopCurrencyname, isMissOut);        
    }

    /// <summary>
    /// Uses the current paying status, not the one captured at purchase start.
    /// </summary>
    protected string GetUserPayingStatus()
    {
        return GetUserPayingStatus(userManager.UserPayingStatus);
    }

    protected string GetUserPayingStatus(DRADAFEN.PayingStatus payingStatus)
    {
        string payingStatusLabel = string.Empty;

        switch (payingStatus)
        {
            case DRADAFEN.PayingStatus.nonPayer:
                payingStatusLabel = "non-payer";
                break;
            case DRADAFEN.PayingStatus.regular:
                payingStatusLabel = "regular";
                break;
            case DRADAFEN.PayingStatus.dolphin:
                payingStatusLabel = "dolphin";
                break;
            case DRADAFEN.PayingStatus.whale:
                payingStatusLabel = "whale";
                break;
            default:
                Debug.LogError(userManager.UserPayingStatus.ToString() + " not implemented in GetUserPayingStatus");
                break;
        }

        return payingStatusLabel;
    }

    protected virtual string GetUserPayingStatus(ShopModel shopModel)
    {        
        return GetUserPayingStatus(shopModel.GetUserPayingStatus());
    }

    /// <summary>
    /// An unhandled result logs an error and returns an empty string. Callers still log the event,
    /// with an empty action.
    /// </summary>
    protected string GetGameResultAction(ResultType gameResult)
    {
        string resultString = string.Empty;

        switch (gameResult)
        {
            case ResultType.Won4K:
                resultString = "Win 4k";
                break;
            case ResultType.Won:
                resultString = "Win points";
                break;
            case ResultType.Draw:
                resultString = "Draw";
                break;
            case ResultType.Lost:
                resultString = "Lose points";
                break;
            case ResultType.Lost4K:
                resultString = "Lose 4k";
                break;
            case ResultType.Forfeit:
                resultString = "Forfeit";
                break;
            case ResultType.LosePower:
                resultString = "Lose power";
                break;
            default:
                Debug.LogError(gameResult.ToString() + " not implemented in GetGameResultAction");
                break;
        }

        return resultString;
    }

    /// <summary>
    /// TournamentCooldownAfterLoss and TournamentLost both map to "Tournament lost".
    /// </summary>
    protected string GetTournamentOriginAction(TournamentStartOrigin o)
    {
        String action = String.Empty;
        switch (o)
        {
            case TournamentStartOrigin.MainMenu:
                action = "Main menu";
                break;
            case TournamentStartOrigin.TournamentWin:
                action = "Tournament won";
                break;
            case TournamentStartOrigin.TournamentCooldownAfterLoss:
                action = "Tournament lost";
                break;
            case TournamentStartOrigin.TournamentCooldown:
                action = "Cooldown";
                break;
            case TournamentStartOrigin.AfterPractice:
                action = "Practice";
                break;
            case TournamentStartOrigin.TournamentWithoutCooldown:
                action = "Tournament without cooldown";
                break;
            case TournamentStartOrigin.GPGQuest:
                action = "Quests modal";
                break;
            case TournamentStartOrigin.Leaderboard:
                action = "Leaderboard";
                break;
            case TournamentStartOrigin.TournamentLost:
                action = "Tournament lost";
                break;
            default:
                Debug.LogError(o.ToString() + " not implemented in GetTournamentOriginAction");
                break;
        }

        return action;
    }

    protected string GetNetworkConnectionTypeLabel(DeviceUtils.NetworkConnectionType n)
    {
        String result = String.Empty;

        switch (n)
        {
            case DeviceUtils.NetworkConnectionType.no_internet:
                result = "No internet";
                break;
            case DeviceUtils.NetworkConnectionType.mobile_internet:
                result = "Mobile internet";
                break;
            case DeviceUtils.NetworkConnectionType.wifi:
                result = "Wifi";
                break;
            default:
                Debug.LogError(n.ToString() + " not implemented in GetNetworkConnectionTypeLabel");
                break;
        }

        return result;
    }

    /// <summary>
    /// For example, a chance of 30 gives "AI magic 30".
    /// </summary>
    protected string GetAiMagicTrackingAction(int chance)
    {
        return String.Format("AI magic {0}", chance);
    }

    /// <summary>
    /// Magic balance changes coming from CIL are ignored completely. A negative difference is a
    /// spend and a positive one is a gain. After either branch, a balance of zero also logs the
    /// reach-zero event.
    /// </summary>
    protected virtual void AtMagicQuantityUpdate(Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Jalbelio.Currencies.Currency.Magic> e)
    {
        if (e.source == Jalbelio.Currencies.CurrencyUpdateSource.CIL)
        {
            return;
        }

        bool cooldownClearedCurrency = (e.source == Jalbelio.Currencies.CurrencyUpdateSource.ClearCooldown);
        if(e.GetDifference() < 0)
        {
            // A spend that leaves zero logs "Reach 0 magic" under "Sum" first. The check at the
            // end of this method then logs it again under "Magic".
            if(e.newValue == 0)
            {
                LogEvent("Sum", "Game", "Reach 0 magic");
            }

            LogEvent("Sum", "Game", "Magic");

            // Spends from clearing a cooldown are labelled "Cooldown". All other spends get the
            // FTUE game label (in FTUE games) and the round label.
            if (cooldownClearedCurrency)
            {
                LogEvent("Magic", "Magic", "Cooldown");
            }
            else
            {
                if (ftueManager.IsFTUEGame())
                {
                    string ftueGameLabel = GetFTUEGameNumberLabel();
                    LogEvent("FTUE", "Magic", ftueGameLabel);
                }
                
                LogEvent("Magic", "Magic", GetTournamentTrackingLabel());
            }
            if (afterMagicHint)
            {
                string hintType = String.Empty;
                if (tournamentManager is TournamentManager && !((TournamentManager)tournamentManager).IsInTournamentRound())
                {
                    hintType = "Practice";
                }
                else
                {
                    hintType = GetTournamentTrackingLabel();
                }
                LogEvent("Magic", "Magic after hint", hintType);
            }

            // Marks the current round as having used magic, so round tracking can report it later.
            if (tournamentTracking != null && tournamentTracking.GetLastRound() != null)
            {
                tournamentTracking.GetLastRound().usedMagic = true;
            }
        }
        else
        {
            // The starting amount is always logged. The FTUE reward is logged only when ftue_v2 is
            // enabled. Shop and leaderboard gains are always logged. Gains from any other source
            // are not logged.
            var fmod = BelriLin.GetMHModule<Jalbelio.Framework.FTUE.FtueMHModule>();
            bool hideMagicInTutorialSlide3 = (fmod != null && fmod.ftue_v2_enabled.AsBool);
            switch (e.source)
            {                
                case Jalbelio.Currencies.CurrencyUpdateSource.StartingAmount:
                    LogEvent("Magic in", "FTUE", string.Format("{0} magic", e.GetDifference()));
                    break;
                case Jalbelio.Currencies.CurrencyUpdateSource.FTUEReward:                    
                    if (hideMagicInTutorialSlide3)
                    {
                        LogEvent("Magic in", "FTUE", string.Format("{0} magic", e.GetDifference()));
                    }                    
                    break;
                case Jalbelio.Currencies.CurrencyUpdateSource.Shop:
                    LogEvent("Magic in", "Purchase", string.Format("{0} magic", e.GetDifference()));
                    break;
                case Jalbelio.Currencies.CurrencyUpdateSource.LeaderboardReward:
                    // Leaderboard rewards are split into Hall of Fame and other leaderboards.
                    // Nothing is logged when the leaderboard types provider has not arrived.
                    if (ldbTypesManager != null)
                    {
                        if (Jalbelio.Leaderboard.LeaderboardTypes.IsHOFType(ldbTypesManager.GetCurrentLeaderboardType()))
                        {
                            LogEvent("Magic in", "Hall of Fame", string.Format("{0} magic", e.GetDifference()));
                        }
                        else
                        {
                            LogEvent("Magic in", "Leaderboard", string.Format("{0} magic", e.GetDifference()));
                        }
                    }                    
                    break;
            }
        }



        if (magicManager != null && magicManager.GetAvailableCurrency() == 0)
        {
            if (cooldownClearedCurrency)
            {
                // GetReachZeroCurrencyAction(CurrencyName.Magic) gives "Reach 0 magic".
                LogEvent("Magic", GetReachZeroCurrencyAction(CurrencyName.Magic), "Cooldown");
            }
            else if (e.source != Jalbelio.Currencies.CurrencyUpdateSource.CIL)
            {
                LogEvent("Magic", GetReachZeroCurrencyAction(CurrencyName.Magic), GetTournamentTrackingLabel());
            }
        }
    }

    /// <summary>
    /// Only diamond changes from clearing a cooldown are logged. "Reach 0 diamonds" fires when the
    /// remaining balance is below the cooldown quantity, which can be above zero.
    /// </summary>
    protected void AtDiamondsQuantityUpdate(Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Jalbelio.Currencies.Currency.Diamonds> e)
    {
        bool cooldownClearedCurrency = (e.source == Jalbelio.Currencies.CurrencyUpdateSource.ClearCooldown);
        if (diamondsManager != null && cooldownClearedCurrency)
        {
            LogEvent("Magic", "Diamonds", "Cooldown");
            var dmod = BelriLin.GetMHModule<DiamondsMHModule>();
            if (dmod != null && diamondsManager.GetAvailableCurrency() < dmod.cooldownQuantity.AsInt)
            {
                LogEvent("Magic", GetReachZeroCurrencyAction(CurrencyName.Diamonds), "Cooldown");
            }
        }
    }

    protected void AtMagicAtChanceActionEvent(BoardChannel.MagicAtChanceActionEvent e)
    {
        LogEvent("Game", GetAiMagicTrackingAction(e.probabilityToUseMagic), GetTournamentTrackingLabel());
    }

    protected void AtAutoHintActionEventValid(BoardChannel.AutoHintActionEvent e)
    {
        LogEvent("Game", "Auto-hint", GetTournamentTrackingLabel());
    }

    protected void AtHintActionEventValid(BoardChannel.HintActionEventValid e)
    {
        if (ftueManager != null && ftueManager.IsFTUEGame())
        {
            string ftueGameLabel = GetFTUEGameNumberLabel();
            LogEvent("FTUE", "Hint", ftueGameLabel);
        }

        LogEvent("Game", "Hint", GetTournamentTrackingLabel());
    }

    /// <summary>
    /// One-shot listener, added only in FTUE games. Moves to other piles keep it subscribed. The
    /// first move to a foundation logs the event and unsubscribes it.
    /// </summary>
    protected void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
    {
        if (e.pileTo.pileType == CardPileType.Foundation)
        {
            if (ftueManager != null && ftueManager.IsFTUEGame())
            {
                string ftueGameLabel = GetFTUEGameNumberLabel();
                LogEvent("FTUE", "Send to foundation", ftueGameLabel);
            }

            solitaireBoardBus.RemoveListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
        }
    }

    protected virtual void AtUndoActionEventValid(BoardChannel.UndoActionEventValid e)
    {
        if (ftueManager != null && ftueManager.IsFTUEGame())
        {
            string ftueGameLabel = GetFTUEGameNumberLabel();
            LogEvent("FTUE", "Undo", ftueGameLabel);
        }

        LogEvent("Game", "Undo", GetTournamentTrackingLabel());

        if (questEventTracking != null)
        {
            questEventTracking.AtUserUsedUndo(e);
        }
    }

    /// <summary>
    /// Order matters. The buses must be stored before the FTUE one-shot listeners and
    /// AddBoardListeners use them. ftueLastSlideTracked is reset so pausing after this game no
    /// longer reports a tutorial slide.
    /// </summary>
    protected virtual void AtStartGame(GameChannel.StartGame e)
    {
        isGameRunning = true;
        ftueLastSlideTracked = -1;

        solitaireBoardBus = e.boardBus;
        endGameBus = e.endGameBus;

        if (e.game != null)
        {
            // Only the first non-local player's board bus is used, and only when the event carries
            // a game.
            foreach (Player p in e.players)
            {
                if (!p.isLocalPlayer)
                {
                    opponentSolitaireBoardBus = e.game.GetPlayerBoard(p).myBus;
                    break;
                }
            }
        }

        if (ftueManager != null && ftueManager.IsFTUEGame())
        {
            string ftueGameLabel = GetFTUEGameNumberLabel();
            LogEvent("FTUE", "Play", ftueGameLabel);

            if (solitaireBoardBus != null)
            {
                solitaireBoardBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
                solitaireBoardBus.AddListener<Jalbelio.BoardV2.BoardV2Channel.FirstCardSentToFoundation>(this, AtFirstCardSentToFoundation);
            }
        }

        LogEvent("Game", "Play", GetTournamentTrackingLabel());
        LogEvent("Sum", "Game", "Play");

        AddBoardListeners();
    }

    /// <summary>
    /// isGameRunning is cleared first, so pause events stop reporting a running game even if
    /// removing the listeners throws. If it does throw, the bus references are left unchanged.
    /// </summary>
    protected void AtStopGame(GameChannel.StopGame e)
    {
        try
        {
            isGameRunning = false;
            RemoveBoardListeners();
            solitaireBoardBus = null;
            endGameBus = null;
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    protected virtual void AtTournamentRoundStart(NavigationChannelTournament.TournamentRoundStart e)
    {
        if (tournamentTracking != null)
        {
            tournamentTracking.RoundStarted();
        }
    }
    
    /// <summary>
    /// Logs the win/lose counters and the result for the round that just ended.
    /// </summary>
    protected virtual void AtTournamentRoundEnd(NavigationChannelTournament.TournamentRoundEnd e)
    {
        ResultType gameResultType = e.gameResult.GetResult();
        int roundNumber = e.lastPlayedRoundNumber;
        // The ROUND_NUMBER extra carries the ended round. Because it is present, LogEvent does not
        // fill in the tournament model's current round, which may already have moved on.
        var extrasSum = new Dictionary<Extras, string>() { { Extras.ROUND_NUMBER, roundNumber.ToString() } };

        if (e.gameResult.IsAnyWin())
        {
            LogEvent("Sum", "Game", "Win", extrasSum);
        }

        if (e.gameResult.IsAnyLose())
        {
            LogEvent("Sum", "Game", "Lose", extrasSum);
        }

        string resultAction = GetGameResultAction(gameResultType);
        string tournamentGameLabel = GetTournamentTrackingLabel(roundNumber);
        try
        {
            // Losses by 1 to 5 points are also logged as a narrow loss, for example "Narrow loss"
            // / "3 points". A difference of zero or less, or above 5, is not.
            if (gameResultType == ResultType.Lost4K || gameResultType == ResultType.Lost)
            {
                long points = -1;
                AlraVex.EndGameResult lastLostRound = e.gameResult as AlraVex.EndGameResult;
                if (lastLostRound != null)
                {
                    points = lastLostRound.GetLossPointDifference();
                }
                else
                {
                    Jalbelio.BoardV2.EndGameResultBoardV2 lastLostRoundV2 = e.gameResult as Jalbelio.BoardV2.EndGameResultBoardV2;
                    points = lastLostRoundV2.GetLossPointDifference();
                }

                if (points > 0 && points <= 5)
                {
                    string category = "Narrow loss";
                    string action = points.ToString() + " points";
                    LogEvent("Game", category, action, extrasSum);
                }
            }

            if (ftueManager != null && ftueManager.IsFTUEGame())
            {
                string ftueGameLabel = GetFTUEGameNumberLabel();
                LogEvent("FTUE", resultAction, ftueGameLabel, extrasSum);
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        LogEvent("Game", resultAction, tournamentGameLabel, extrasSum);

        if (questEventTracking != null)
        {
            questEventTracking.AtTournamentRoundEnd(e);
        }
    }

    protected void AtUserGotStuck(BoardChannel.UserGotStuck e)
    {
        if (e.user.isLocalPlayer)
        {
            LogEvent("Game", "Stuck", "user press new game");
        }
        else
        {
            LogEvent("Game", "Stuck", "AI press new game");
        }
    }

    /// <summary>
    /// One-shot. Only the first session start is logged, then the handler unsubscribes itself.
    /// </summary>
    protected void AtSessionStart(Jalbelio.Events.FacebookChannel.SessionStart e)
    {
        if (e.connected)
        {
            LogEvent("Session", "Start", "FB Connect");
        }
        else
        {
            LogEvent("Session", "Start", "No FB Connect");
        }

        Jalbelio.Events.EventBus.Instance.RemoveListener<Jalbelio.Events.FacebookChannel.SessionStart>(this, AtSessionStart);
    }

    protected void AtXpromoLogEvent(Jalbelio.Events.XPromoChannel.LogEvent e)
    {
        var type = e.eventType;
        // Sale interstitials are logged as shop events and the handler returns. A VIEW also stores
        // isWithMissout, which AtPurchaseEnd uses for its shop category.
        if (e.isSale)
        {
            try
            {
                if (type == CrossPromo.EventType.VIEW)
                {
                    isWithMissout = e.isMissOut;
                    string shopCategory = GetShopCategory(shopManager.GetLastOpenedShop(), e.isMissOut);
                    string userStatus = GetUserPayingStatus();
                    LogEvent(shopCategory, "Open", userStatus);
                }
                else if (type == CrossPromo.EventType.CLOSE)
                {
                    string shopCategory = GetShopCategory(shopManager.GetLastOpenedShop(), e.isMissOut);
                    string userStatus = GetUserPayingStatus();
                    LogEvent(shopCategory, "Close", userStatus);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            return;
        }
        try
        {
            // Stays "null" when there is no placement zone, so the event is still logged.
            string placementZoneString = "null";
            if (e == null)
            {
                Debug.LogError("AtXpromoLogEvent but event is null");
            }
            else if (e.placementZone == null)
            {
                Debug.LogError("AtXpromoLogEvent " + type + " but e.placementZone is null");
            }
            else
            {
                placementZoneString = e.placementZone.ToString();
            }

            var extras = new Dictionary<Extras, string>();

            // VIEW, CLOSE and CLICK report this app's bundle identifier as the source. INSTALL
            // reports the source from the event instead.
            if (type == CrossPromo.EventType.VIEW)
            {
                extras.Add(Extras.SOURCE_APP, ConfigManager.ConfigMain.Bundle_identifier.ToString());
                extras.Add(Extras.TARGET_APP, e.target);
                extras.Add(Extras.BANNER, e.banner);
                extras.Add(Extras.BANNER_VERSION, e.version);
                LogEvent("XPromo", "Open", placementZoneString, extras);
            }
            else if (type == CrossPromo.EventType.CLOSE)
            {
                extras.Add(Extras.SOURCE_APP, ConfigManager.ConfigMain.Bundle_identifier.ToString());
                extras.Add(Extras.TARGET_APP, e.target);
                extras.Add(Extras.BANNER, e.banner);
                extras.Add(Extras.BANNER_VERSION, e.version);
                LogEvent("XPromo", "Close", placementZoneString, extras);
            }
            else if (type == CrossPromo.EventType.CLICK)
            {
                extras.Add(Extras.SOURCE_APP, ConfigManager.ConfigMain.Bundle_identifier.ToString());
                extras.Add(Extras.TARGET_APP, e.target);
                extras.Add(Extras.BANNER, e.banner);
                extras.Add(Extras.BANNER_VERSION, e.version);
                extras.Add(Extras.ZONE, e.zone);

                // For clicks, the action is the text of the pressed zone, or "null" when there is
                // none.
                LogEvent("XPromo", e.zoneTextPressed == null ? "null" : e.zoneTextPressed.ToString(), placementZoneString, extras);
            }
            else if (type == CrossPromo.EventType.INSTALL)
            {
                extras.Add(Extras.SOURCE_APP, e.source);
                extras.Add(Extras.TARGET_APP, e.target);
                extras.Add(Extras.BANNER, e.banner);
                extras.Add(Extras.BANNER_VERSION, e.version);
                extras.Add(Extras.ZONE, e.zone);
                LogEvent("XPromo", "Install", placementZoneString, extras);

            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    protected void AtXpromoInstallFromDifferentSource(Jalbelio.Events.XPromoChannel.XpromoInstallFromOtherSource e)
    {
        var extras = new Dictionary<Extras, string>();
        extras.Add(Extras.SOURCE_APP, e.source);
        extras.Add(Extras.TARGET_APP, e.target);
        extras.Add(Extras.BANNER, e.banner);
        extras.Add(Extras.BANNER_VERSION, e.version);
        extras.Add(Extras.ZONE, e.zone);
        LogEvent("XPromo", "Install", e.placementZone, extras);
    }

    protected void AtXpromoInstallFromAppsFLyer(Jalbelio.Events.XPromoChannel.XPromoInstallFromAppsFlyer e)
    {
        var extras = new Dictionary<Extras, string>();
        extras.Add(Extras.MEDIA_SOURCE, e.mediaSource);
        extras.Add(Extras.CAMPAIGN_NAME, e.campaignName);
        LogEvent("XPromo", "Install", "AppsFlyer", extras);
    }

    protected void AtRateUsTrackingEvent(NavigationChannelTournament.RateUsTracking ev)
    {
        switch (ev.modalType)
        {
            case RateHelper.RateModalType.likeUs:
                if (ev.pressedYes)
                {
                    LogEvent("FTUE", "Like us", "Yes");
                }
                else
                {
                    LogEvent("FTUE", "Like us", "No");
                }
                break;

            case RateHelper.RateModalType.rateUs:
                if (ev.pressedYes)
                {
                    LogEvent("FTUE", "Rate us", "Yes");
                }
                else
                {
                    LogEvent("FTUE", "Rate us", "No");
                }
                break;
        }
    }

    /// <summary>
    /// screenShown is zero-based and is logged plus one, so 0 becomes "Slide 1". Only slides shown
    /// outside a game are remembered for pause reporting. In-game slides use the FTUE game label,
    /// which throws outside FTUE games.
    /// </summary>
    protected virtual void AtFTUETrackingEvent(NavigationChannelTournament.FTUETracking ev)
    {
        if (!ev.fromGame)
        {
            ftueLastSlideTracked = ev.screenShown;
            string slideNumberString = String.Format("Slide {0}", ev.screenShown + 1);
            LogEvent("FTUE", "Tutorial", slideNumberString);
        }
        else
        {
            string slideNumberString = String.Format("Slide {0}", ev.screenShown + 1);
            LogEvent("FTUE", slideNumberString, GetFTUEGameNumberLabel());
        }

    }

    protected void AtFirstAppOpened(NavigationChannelTournament.FirstAppOpenTracking e)
    {

    }

    protected void AtDailyFreeMagicClaim(Jalbelio.Currencies.CurrenciesChannel.RewardWasClaimed<Jalbelio.Currencies.Rewards.FreeMagicCooldown> ev)
    {
        string shopCategory = GetShopCategory(shopManager.GetLastOpenedShop());
        string userStatus = GetUserPayingStatus();
        LogEvent(shopCategory, "Daily free", userStatus);
    }
    protected void AtDailyFreeDiamondsClaim(Jalbelio.Currencies.CurrenciesChannel.RewardWasClaimed<Jalbelio.Currencies.Rewards.FreeDiamondsCooldown> ev)
    {
        string shopCategory = GetShopCategory(shopManager.GetLastOpenedShop());
        string userStatus = GetUserPayingStatus();
        LogEvent(shopCategory, "Daily free", userStatus);
    }

    protected void AtShopHelpBubbleOpened(ShopChannel.ShopHelpBubbleOpened e)
    {
        string shopCategory = GetShopCategory(e.shopModel);
        LogEvent(shopCategory, "Help", "Help bubble");
    }

    /// <summary>
    /// A shop model takes precedence over the other modal. When neither is set, nothing is logged.
    /// An unrecognised modal logs an error and no event. An unrecognised currency throws after the
    /// category has been resolved.
    /// </summary>
    protected void AtCurrencyInfoBubbleOpened(ShopChannel.CurrencyInfoBubbleOpened e)
    {
        string shopCategory = string.Empty;

        if (e.shopModel != null)
        {
            shopCategory = GetShopCategory(e.shopModel);
        }
        else if (e.otherModal is ConvertDuringRoundModal)
        {
            shopCategory = "Convert diamonds during round";
        }
        else if (e.otherModal is LeaderboardRewardModal)
        {
            shopCategory = "Leaderboard reward";
        }

        else if (e.otherModal is LeaderboardLoseModal || e.otherModal is LeaderboardLoseModalWithQuests)
        {
            shopCategory = "Leaderboard with cooldown";
        }

        else if (e.otherModal is AlraVex.AfterPracticeViewModel)
        {
            shopCategory = "FTUE";
        }

        else if (e.otherModal is Jalbelio.QuestsV2.QuestsV2ViewModal || e.otherModal is Jalbelio.QuestsV2.QuestsV2ViewModel)
        {
            shopCategory = "Quest";
        }

        else if (e.otherModal is AlraVex.TournamentWinTransitionModalWithQuests)
        {
            shopCategory = "Tournament won";
        }

        else if (e.otherModal is AlraVex.TreeViewModel || e.otherModal is AlraVex.TreeViewModelPiggyBank || e.otherModal is AlraVex.TreeViewModelPiggyBankAndQuests)
        {
            shopCategory = "Tournament tree";
        }
        else if (e.otherModal is Jalbelio.Shops.Gift.WelcomeGiftModal)
        {
            shopCategory = "Welcome gift";
        }
        else if (e.otherModal is LeaderboardTournamentModal)
        {
            shopCategory = "Leaderboard";
        }
        else if (e.otherModal is Jalbelio.Leaderboard.LeaderboardTournamentRewardModalFirstPlace)
        {
            shopCategory = "Reset leaderboard";
        }
        else
        {
            if (e.otherModal == null)
                return;

            Debug.LogError("Info Bubble Opened in unknown modal: " + e.otherModal);
            return;
        }

        string currencyLabel = string.Empty;
        switch (e.currencyName)
        {
            case CurrencyName.Magic:
                currencyLabel = "Magic";
                break;
            case CurrencyName.Diamonds:
                currencyLabel = "Diamonds";
                break;
            case CurrencyName.PiggyBank:
                currencyLabel = "Piggy bank";
                break;
        }

        if(string.IsNullOrEmpty(currencyLabel))
        {
            throw new UnityException("Currency " + e.currencyName + " not found in TranckingManager!");
        }

        LogEvent(shopCategory, "Help bubble", currencyLabel);
    }

    /// <summary>
    /// Step types not listed below are logged with an empty label.
    /// </summary>
    protected void AtFtueV2Step(Jalbelio.Framework.FTUE.FtueChannel.FtueV2Step ev)
    {
        string category = "FTUE";
        string action = "Tutorial";
        string label = string.Empty;

        switch (ev.eventType)
        {
            case Jalbelio.Framework.FTUE.FtueV2EventType.Foundation:
                label = "Foundation " + ev.eventNumber;
                break;
            case Jalbelio.Framework.FTUE.FtueV2EventType.Magic:
                label = "Magic";
                break;
            case Jalbelio.Framework.FTUE.FtueV2EventType.MoveKing:
                label = "Move king";
                break;
            case Jalbelio.Framework.FTUE.FtueV2EventType.Undo:
                label = "Undo game " + ev.gameNumber;
                break;
        }
        LogEvent(category, action, label);
    }

    protected void AtSoundButtonOpened(VolumeEventChannel.SoundButtonOpened ev)
    {
        LogEvent("Settings", "Sound", "Open");
    }

    protected void AtSoundButtonPressed(VolumeEventChannel.SoundButtonPressed ev)
    {
        if (ev.soundActionType == VolumeEventChannel.SoundButtonAction.soundOn)
        {
            LogEvent("Settings", "Sound", "On");
        }
        else
        {
            LogEvent("Settings", "Sound", "Off");
        }        
    }
    
    /// <summary>
    /// Practice tournaments are not tracked. A fresh TournamentTracking is created per tournament
    /// and handed to quest tracking before the origin check. So an undefined origin still resets
    /// round tracking, but logs no start event.
    /// </summary>
    protected virtual void AtTournamentStarted(TournamentChannel.TournamentStarted startedEvent)
    {
        if(startedEvent.type == TournamentType.Practice)
        {
            return;
        }

        tournamentTracking = new TournamentTracking();

        if (questEventTracking != null)
        {
            questEventTracking.SetTournamentTracking(tournamentTracking);
        }

        if (tournamentStartOrigin == TournamentStartOrigin.Undef)
        {
            Debug.LogError("Tracking - tournament started from unknown origin!");
            return;
        }

        LogEvent("Tournament start", GetTournamentOriginAction(tournamentStartOrigin), GetNetworkConnectionTypeLabel(DeviceUtils.GetNetworkConnectionType()));
    }

    protected void AtTournamentEnded(TournamentChannel.TournamentEnded endedEvent)
    {

    }

    /// <summary>
    /// When the origin is MainMenu and a cooldown-after-loss follows, it is recorded as a plain
    /// cooldown. It is therefore reported as "Cooldown", not "Tournament lost". The origin is kept
    /// until the next change and is not cleared when a tournament starts.
    /// </summary>
    protected void AtTournamentOriginChanged(TournamentChannel.TournamentOriginChanged e)
    {
        if (tournamentStartOrigin == TournamentStartOrigin.MainMenu && e.origin == TournamentStartOrigin.TournamentCooldownAfterLoss)
        {
            tournamentStartOrigin = TournamentStartOrigin.TournamentCooldown;
        }
        else
        {
            tournamentStartOrigin = e.origin;
        }
    }

    protected void AtAfterPracticeOpen(TournamentChannel.AfterPracticeOpen e)
    {
        LogEvent("FTUE", "Congratulations", "Open");
    }

    protected void AtAfterPracticeStartTournament(TournamentChannel.AfterPracticeStartTournament e)
    {
        LogEvent("FTUE", "Congratulations", "Play");
    }

    protected void AtAfterPracticeClosed(Jalbelio.Framework.FTUE.FtueChannel.AfterPracticeClosed e)
    {
        LogEvent("FTUE", "Congratulations", "Close");
    }

    /// <summary>
    /// The loading time is sent as the event value. The magic balance is sent at most once per
    /// reset period.
    /// </summary>
    protected void AtSplashScreenFinished(SplashScreenLoaderChannel.SplashScreenLoaderFinished e)
    {
        LogEvent("Session", "Splash screen", "Splash screen", e.loadingTime);

        SendMagicBalanceAtSessionStart();
    }

    protected void SendMagicBalanceAtSessionStart()
    {
        if (ShouldSendMagicBalance())
        {
            UpdateDateMagicBalanceSend();
            LogEvent("Login", "Magic", "Magic balance", GetCurrentMagicQuantity());
        } 
    }

    protected virtual int GetCurrentMagicQuantity()
    {
        if(magicManager != null)
        {
            return magicManager.GetAvailableCurrency();
        }

        return 0;
    }

    /// <summary>
    /// The stored value is a unix timestamp written by UpdateDateMagicBalanceSend. The balance is
    /// sent when nothing is stored (0), or once the current timestamp is past the stored one.
    /// </summary>
    protected bool ShouldSendMagicBalance()
    {
        int currentTimestamp = GetCurrentTimestamp();
        int magicBalanceAtStartTimestamp = 0;

        if(cilManager != null && cilManager.currentDocument != null && cilManager.currentDocument.projectCustomDataFields[magicBalanceAtStartAppKey] != null)
        {
            magicBalanceAtStartTimestamp = cilManager.currentDocument.projectCustomDataFields[magicBalanceAtStartAppKey].AsInt;
        }

        if(magicBalanceAtStartTimestamp == 0)
        {
            return true;
        }
        else if(currentTimestamp > magicBalanceAtStartTimestamp)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Stores the reset time that DateTimeUtil gives for the current timestamp in the CIL custom
    /// data. ShouldSendMagicBalance then blocks sending until the current timestamp passes it.
    /// </summary>
    protected void UpdateDateMagicBalanceSend()
    {
        DateTime time = DateTimeUtil.GetResetTimeForTimeStamp(GetCurrentTimestamp());
        int dateTimestamp = DateTimeUtil.GetUnixTimestampUtc(time);

        Logger.Info("Timestamp mbs: " + dateTimestamp);

        EventBus.Instance.Publish(new Jalbelio.CIL.CilEventChannel.CustomDataUpdated(magicBalanceAtStartAppKey, dateTimestamp.ToString(), false));
    }

    /// <summary>
    /// Prefers the server timestamp when the timestamp module is enabled and returns a non-zero
    /// value. Falls back to the local UTC unix time when there is no server time, or when the
    /// "magic_balance_at_start_app_local_time" pref is set.
    /// </summary>
    protected int GetCurrentTimestamp()
    {
        int timestamp = 0;
        var tsMod = BelriLin.GetMHModule<TimestampMHModule>();
        if (tsMod != null && tsMod.enabled.AsBool)
        {
            var tsm = tsMod.GetTimestampManager();
            if (tsm != null)
            {
                timestamp = tsm.GetServerTimestamp();
            }
        }

        bool isServerTimestampDisabled = MHPlayerPrefs.GetPref("magic_balance_at_start_app_local_time", false);

        if (timestamp == 0 || isServerTimestampDisabled)
        {
            timestamp = DateTimeUtil.GetUnixTimestampUtc();
        }

        return timestamp;
    }
    #endregion

    #region INIT_SETTINGS

    /// <summary>
    /// Only update gifts are logged when a gift modal opens.
    /// </summary>
    protected void AtGiftModalOpened(ShopChannel.GiftModalOpened e)
    {
        if (e.giftType == Jalbelio.Shops.Gift.GiftModal.GiftType.Update)
        {
            LogEvent("Settings", "Update gift", "Open");
        }
    }

    protected void AtGiftModalClaimed(ShopChannel.GiftModalClaimed e)
    {
        if (e.giftType == Jalbelio.Shops.Gift.GiftModal.GiftType.Update)
        {
            LogEvent("Settings", "Update gift", "Claim");
        }
        else if (e.giftType == Jalbelio.Shops.Gift.GiftModal.GiftType.Welcome)
        {
            LogEvent("FTUE", "Welcome gift", "Claim");
        }
    }

    protected void AtWelcomeGiftAvailable(ShopChannel.WelcomeGiftAvailable e)
    {
        LogEvent("FTUE", "Welcome gift", "Available");
    }

    protected void AtWelcomeGiftModalOpened(ShopChannel.WelcomeGiftModalOpened e)
    {
        switch (e.source)
        {
            case ShopChannel.WelcomeGiftModalOpened.Source.Icon:
                LogEvent("FTUE", "Welcome gift", "Open icon");
                break;
            case ShopChannel.WelcomeGiftModalOpened.Source.Automatically:
                LogEvent("FTUE", "Welcome gift", "Open automatically");
                break;
            case ShopChannel.WelcomeGiftModalOpened.Source.GiveUp:
                LogEvent("FTUE", "Welcome gift", "Open give up");
                break;
            default:
                // Any source added to the enum must get a case here, or opening the welcome gift
                // throws.
                throw new NotImplementedException();
        }
    }
    protected void AtWelcomeGiftAvailableInNewGameShop(ShopChannel.WelcomeGiftAvailableInNewGameShop e)
    {
        LogEvent("FTUE", "Welcome gift", "Give up");
    }

    protected void AtWelcomePackageAvailable(ShopChannel.WelcomePackageAvailable e)
    {
        LogEvent("Welcome shop", "Available", GetUserPayingStatus());
    }

    protected void AtBreadcrumbsEvent(BreadcrumbsChannel.LogEvent e)
    {
        LogEvent("Debug", e.action, e.label, e.timeSinceLastEvent);
    }

    /// <summary>
    /// Screens are matched by simple type name only, ignoring namespaces, so any type with the same
    /// name also matches. Each check is independent.
    /// </summary>
    protected virtual void AtAutoOpenNode(Jalbelio.Navigation.NavigationChannel.AutoOpen ev)
    {
        if (ev.screen.GetType().Name == typeof(DrabeLia.QuestsScreen).Name)
        {
            LogEvent("Quest", "Open", "Modal");
        }

        if (ev.screen.GetType().Name == typeof(Jalbelio.Tower.SinglePlayerNavigationChannel.SettingsScreen).Name)
        {
            LogEvent("Settings", "Settings", "Open");
        }

        if (ev.screen.GetType().Name == typeof(Jalbelio.Tower.SinglePlayerNavigationChannel.SendUsFeedbackScreen).Name)
        {
            LogEvent("Settings", "Send us feedback", "Open");
        }
    }

    protected virtual void AtAutoCloseNode(Jalbelio.Navigation.NavigationChannel.AutoClose ev)
    {
        if (ev.sender.GetType().Name == typeof(DrabeLia.QuestsScreen).Name)
        {
            LogEvent("Quest", "Close", "Modal");
        }

        if (ev.sender.GetType().Name == typeof(Jalbelio.Tower.SinglePlayerNavigationChannel.SettingsScreen).Name)
        {
            LogEvent("Settings", "Settings", "Close");
        }

        if (ev.sender.GetType().Name == typeof(Jalbelio.Tower.SinglePlayerNavigationChannel.SendUsFeedbackScreen).Name)
        {
            LogEvent("Settings", "Send us feedback", "Close");
        }

    }
    
    protected void AtSendUsFeedbackSend(Jalbelio.SendFeedback.SendUsFeedbackChannel.SendUsFeedbackSend ev)
    {
        LogEvent("Settings", "Send us feedback", "Send");
    }

    #endregion

    #region QUIT_SCREEN

    /// <summary>
    /// Inside the tournament tree the label is fixed. Otherwise it is the round label, which can
    /// throw when there is no tournament manager.
    /// </summary>
    protected string GetQuitScreenLabel(bool isInTree)
    {
        if (isInTree)
        {
            return "Tournament tree";
        }

        return GetTournamentTrackingLabel();
    }

    protected void AtQuitScreenOpened(QuitScreenChannel.QuitScreenOpened e)
    {
        LogEvent("Game", "Quit modal open", GetQuitScreenLabel(e.isInTree));
    }

    protected void AtQuitScreenClosed(QuitScreenChannel.QuitScreenClosed e)
    {
        LogEvent("Game", "Quit modal close", GetQuitScreenLabel(e.isInTree));
    }

    protected void AtQuitScreenQuit(QuitScreenChannel.Quit e)
    {
        LogEvent("Game", "Quit", GetQuitScreenLabel(e.isInTree));
    }

    /// <summary>
    /// Kept so that AtApplicationPaused can tell which modal was on top when the app went to the
    /// background.
    /// </summary>
    protected void AtTopModalChanged(SlotChannel.CurrentModalChanged e)
    {
        topModal = e.modalVM;
    }

    protected void AtQuitMenuOpened(QuitScreenChannel.QuitAppMenuOpened e)
    {
        LogEvent("Settings", "Quit", "Open");
    }

    protected void AtQuitMenuClosed(QuitScreenChannel.QuitAppMenuClosed e)
    {
        var exitValue = e.exitingApp ? "Quit" : "Close";
        LogEvent("Settings", "Quit", exitValue);
    }

    #endregion

    #region QUESTS_V2

    protected void AtQuestV2ModalOpened(Jalbelio.QuestsV2.QuestChannel.QuestModalOpened e)
    {
        var label = string.Empty;
        if (e.modalOpenedFrom is LeaderboardLoseModalWithQuests || e.modalOpenedFrom is LeaderboardTournamentModal)
        {
            label = "Leaderboard";
        }
        else if (e.modalOpenedFrom is AlraVex.TournamentWinTransitionModalWithQuests)
        {
            label = "Tournament won";
        }
        else if (e.modalOpenedFrom is AlraVex.TreeViewModelPiggyBankAndQuests)
        {
            label = "Tournament tree";
        }
        else if (e.modalOpenedFrom is Jalbelio.QuestsV2.QuestsV2ViewModal)
        {
            label = "Modal";
        }
        else
        {
            label = "Unknown";
            Debug.LogError("AtQuestV2ModalOpened from uknown modal!");
        }
        LogEvent("Quest", "Open", label);
    }

    protected void AtQuestV2ModalClosed(Jalbelio.QuestsV2.QuestChannel.QuestModalClosed e)
    {
        var label = string.Empty;
        if (e.modalClosedFrom is LeaderboardLoseModalWithQuests || e.modalClosedFrom is LeaderboardTournamentModal)
        {
            label = "Leaderboard";
        }
        else if (e.modalClosedFrom is AlraVex.TournamentWinTransitionModalWithQuests)
        {
            label = "Tournament won";
        }
        else if (e.modalClosedFrom is AlraVex.TreeViewModelPiggyBankAndQuests)
        {
            label = "Tournament tree";
        }
        else if (e.modalClosedFrom is Jalbelio.QuestsV2.QuestsV2ViewModal)
        {
            label = "Modal";
        }
        else
        {
            label = "Unknown";
            Debug.LogError("AtQuestV2ModalClosed from uknown modal!");
        }
        LogEvent("Quest", "Close", label);
    }

    #endregion
    
    #region NETWORK

    protected void AtWebRequestComplete(WebRequestChannel.WebRequestComplete e)
    {
        Dictionary<TrackingBase.Extras, string> extras = new Dictionary<TrackingBase.Extras, string>();

        string ret = string.Empty;
        switch (e.status)
        {
            case WebRequestStatus.Success:
                ret = "Success";
                break;
            case WebRequestStatus.Failed:
                ret = "Failed";
                break;
            case WebRequestStatus.TimeOut:
                ret = "Time out";
                break;
        }
        extras.Add(Extras.WWW_REQUEST_STATUS, ret);

        DeviceUtils.NetworkConnectionType n = DeviceUtils.GetNetworkConnectionType();
        extras.Add(Extras.CONNECTION_TYPE, GetNetworkConnectionTypeLabel(n));
        
        LogEvent("Dev", "Web request", e.baseUrl, e.duration, extras);
    }
    #endregion

    #region FACEBOOK

    protected void AtFacebookButton(Jalbelio.Events.FacebookChannel.FacebookButtonPressed e)
    {
        string action = e.isLogout ? "Logout FB" : "Login FB";
        LogEvent("Settings", action, "Main menu");
    }

    #endregion

    /// <summary>
    /// The game/FTUE block and the shop block each catch their own exceptions, so a failure in one
    /// does not stop the blocks after it.
    /// </summary>
    protected virtual void AtApplicationPaused(ApplicationChannel.ApplicationPaused ev)
    {
        try
        {
            if (isGameRunning)
            {
                LogEvent("Game", "Send to background", GetTournamentTrackingLabel());

                if (ftueManager != null && ftueManager.IsFTUEGame())
                {
                    LogEvent("FTUE", "Send to background", GetFTUEGameNumberLabel());
                }
            }

            // A tutorial slide is reported only when no game is running and a slide has been shown
            // since the last game start.
            if (ftueManager != null && !isGameRunning && ftueLastSlideTracked != -1)
            {
                string slideNumberString = String.Format("Slide {0}", ftueLastSlideTracked + 1);
                LogEvent("FTUE", "Send to background", slideNumberString);
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }


        try
        {
            if (topModal != null)
            {
                Jalbelio.Modals.IModalEventListener mod = topModal.GetComponentInChildren<Jalbelio.Modals.IModalEventListener>() as ShopModal;
                if (mod != null)
                {
                    LogEvent(GetShopCategory((mod as ShopModal).GetShopModel()), "Send to background", GetUserPayingStatus());
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error("Failed to log shop sent to background " + ex.Message);
        }

        if (topModal != null && topModal.node is CrossPromo.XPromoInterstitialNode)
        {
            var slot = topModal.myContentGO.GetComponentInChildren<XPromoSlot>();
            if (slot != null)
            {
                // Missout sales are checked before plain sales. Anything that is neither is
                // treated as a regular cross-promo.
                if (slot.IsMissoutSale())
                {
                    LogEvent("Sale missout", "Send to background", GetUserPayingStatus());
                }
                else if (slot.IsSale())
                {
                    LogEvent("Sale main", "Send to background", GetUserPayingStatus());
                }
                else
                {
                    LogEvent("XPromo", "Send to background", slot.placementZoneString);
                }
            }
        }

        // Each modal type is checked on its own, so more than one of these events can be logged
        // for the same top modal.
        if (topModal != null)
        {
            var myMod = topModal.GetComponentInChildren<Jalbelio.Modals.IModalEventListener>() as Jalbelio.Leaderboard.LeaderboardTournamentRewardModal;
            if (myMod != null)
            {
                LogEvent("Reset leaderboard", "Send to background", GetUserPayingStatus());
            }

            var mod = topModal.GetComponentInChildren<Jalbelio.Modals.IModalEventListener>() as Jalbelio.Navigation.KeepMultiplierShopModal;
            if (mod != null)
            {
                LogEvent("Multiplier shop", "Send to background", GetUserPayingStatus());
            }

            var w = topModal.GetComponentInChildren<Jalbelio.Modals.IModalEventListener>() as Jalbelio.Tower.WelcomePackageModal;
            if (w != null)
            {
                LogEvent("Welcome shop", "Send to background", GetUserPayingStatus());
            }
        }
    }

    /// <summary>
    /// The action reads "Convert &lt;amount&gt; magic", for example "Convert 25 magic" without a
    /// log dictionary. Afterwards it records whether the remaining diamonds can still convert at
    /// least one unit ("Incomplete convert") or not ("Reach 0 diamonds").
    /// </summary>
    protected void AtDiamondsConvertedToMagic(Jalbelio.Currencies.CurrenciesChannel.CurrencyWasConverted<Jalbelio.Currencies.Currency.Diamonds, Jalbelio.Currencies.Currency.Magic> e)
    {
        string shopCategory = GetShopCategory(shopManager.GetLastOpenedShop());
        string action = string.Empty;
        if (e.logDict != null)
        {
            action = GetConversionActionLabel(e.logDict.GetLabel(e.toQuantity), CurrencyName.Magic);
        }
        else
        {
            action = GetConversionActionLabel(e.toQuantity.ToString(), CurrencyName.Magic);
        }        
        LogEvent(shopCategory, action, GetUserPayingStatus());

        if (diamondsManager != null && diamondsManager.converter != null)
        {
            if (!diamondsManager.converter.CanConvertAtLeastOne(diamondsManager.GetAvailableCurrency()))
            {
                LogEvent(shopCategory, GetReachZeroCurrencyAction(CurrencyName.Diamonds), GetUserPayingStatus());
            }
            else
            {
                LogEvent(shopCategory, "Incomplete convert", GetUserPayingStatus());
            }
        }
    }

    protected string GetConversionActionLabel(string convertedAmount, CurrencyName currencyName)
    {
        return string.Format("Convert {0} {1}", convertedAmount, currencyName.ToString().ToLower());
    }

    protected string GetReachZeroCurrencyAction(CurrencyName currencyName)
    {
        return string.Format("Reach 0 {0}", currencyName.ToString().ToLower());
    }

    protected void AtWatchStart(Jalbelio.AdsFree.RewardedAdChannel.WatchStart ev)
    {
    }

    protected void AtWatchEnd(Jalbelio.AdsFree.RewardedAdChannel.WatchEnd ev)
    {
    }

    protected void AtWatchVisible(Jalbelio.AdsFree.RewardedAdChannel.WatchButtonVisible ev)
    {
        string shopCategory = GetShopCategory(shopManager.GetLastOpenedShop());
        string userStatus = GetUserPayingStatus();
        LogEvent(shopCategory, "Incentivized ad available", userStatus);
    }

    /// <summary>
    /// The limit type is lowercased into the action. For example, a value named Daily gives
    /// "Incentivized ad daily limit".
    /// </summary>
    protected void AtReardedAdLimitReached(Jalbelio.AdsFree.RewardedAdChannel.RewardedAdLimitReached ev)
    {
        string shopCategory = GetShopCategory(shopManager.GetLastOpenedShop());
        string userStatus = GetUserPayingStatus();
        string limitType = string.Format("Incentivized ad {0} limit", ev.limitType.ToString().ToLower());
        LogEvent(shopCategory, limitType, userStatus);
    }
    
    protected void AtProfileAutoWinToggle(UserProfileSettingsChannel.AutoWin e)
    {
        string value = e.value ? "On" : "Off";
        LogEvent("Settings", "Auto-win", value);
    }

    protected void AtProfileAutoHintToggle(UserProfileSettingsChannel.AutoHint e)
    {
        string value = e.value ? "On" : "Off";
        LogEvent("Settings", "Auto-hint", value);
    }

    protected void AtProfileBatterySaverToggle(UserProfileSettingsChannel.BatterySaver e)
    {
        string value = e.value ? "On" : "Off";
        LogEvent("Settings", "Battery saver", value);
    }

    protected void AtShuffleIDUsageError(Jalbelio.ShuffleIDUsage.ShuffleIDUsageChannel.ShuffleIDUsageTrackingError e)
    {
        if (e.justTheStart)
        {
            LogEvent("Settings", "Shuffle database", "just the start");
        }
        else
        {
            LogEvent("Settings", "Shuffle database", "just the end");
        }
    }

    protected void AtLeaderboardRewardOpened(LeaderboardChannel.LeaderboardRewardOpened e)
    {
        LogEvent("Reset leaderboard", "Open", GetUserPayingStatus());
    }
    protected void AtLeaderboardRewardClosed(LeaderboardChannel.LeaderboardRewardClosed e)
    {
        LogEvent("Reset leaderboard", "Close", GetUserPayingStatus());
    }
    protected void AtLeaderboardOpenedByUser(LeaderboardChannel.LeaderboardOpenedByUser e)
    {
        LogEvent("Settings", "Leaderboard", "Open");
    }
    protected void AtLeaderboardClosedByUser(LeaderboardChannel.LeaderboardClosedByUser e)
    {
        LogEvent("Settings", "Leaderboard", "Close");
    }

    /// <summary>
    /// Logs the same "Magic after hint" event that AtMagicQuantityUpdate logs while afterMagicHint
    /// is set.
    /// </summary>
    protected void AtMagicUsedWhileCurrentHintIsMagic(Jalbelio.BoardV2.BoardV2Channel.MagicUsedWhileCurrentHintIsMagic e)
    {
        String hintType = String.Empty;
        if (tournamentManager is TournamentManager && !((TournamentManager)tournamentManager).IsInTournamentRound())
        {
            hintType = "Practice";
        }
        else
        {
            hintType = GetTournamentTrackingLabel();
        }
        LogEvent("Magic", "Magic after hint", hintType);
    }

    /// <summary>
    /// One-shot, like AtAfterCardsReachedDestination. It is added only in FTUE games and
    /// unsubscribes after its first call.
    /// </summary>
    protected void AtFirstCardSentToFoundation(Jalbelio.BoardV2.BoardV2Channel.FirstCardSentToFoundation e)
    {
        if (ftueManager != null && ftueManager.IsFTUEGame())
        {
            string ftueGameLabel = GetFTUEGameNumberLabel();
            LogEvent("FTUE", "Send to foundation", ftueGameLabel);
        }

        solitaireBoardBus.RemoveListener<Jalbelio.BoardV2.BoardV2Channel.FirstCardSentToFoundation>(this, AtFirstCardSentToFoundation);
    }

    /// <summary>
    /// With a previous document, "via CIL" is logged when the player was not a payer by either
    /// check before and is now a payer in other games. "Local" is logged whenever IsPayer(true)
    /// turns true. "Global" is logged only when that happens and the player was not already a payer
    /// in other games, so Global and Local can both be logged for the same update.
    /// </summary>
    protected void AtCilDocumentUpdate(Jalbelio.CIL.CilEventChannel.DocumentUpdate ev)
    {
        if (ev.cilManager.previousDocument != null)
        {
            if (!ev.cilManager.previousDocument.IsPayer(true) && !ev.cilManager.previousDocument.IsPayer(false) && ev.cilDocument.IsPayerInOtherGames())
            {
                LogEvent("Sum", "Conversion", "via CIL");
            }
            if (!ev.cilManager.previousDocument.IsPayer(true) && ev.cilDocument.IsPayer(true) && !ev.cilManager.previousDocument.IsPayerInOtherGames())
            {
                LogEvent("Sum", "Conversion", "Global");
            }
            if (!ev.cilManager.previousDocument.IsPayer(true) && ev.cilDocument.IsPayer(true))
            {
                LogEvent("Sum", "Conversion", "Local");
            }
        }


        else if(!ev.cilDocument.IsPayer(true) && ev.cilDocument.IsPayerInOtherGames())
        {
            LogEvent("Sum", "Conversion", "via CIL");
        }
    }

    protected void AtCilRegister(Jalbelio.CIL.CilEventChannel.Register ev)
    {
        if (ev.isFirstProject)
        {
            LogEvent("FTUE", "Register", "new UUID");
        }
        else
        {
            LogEvent("FTUE", "Register", "old UUID");
        }
    }

    #region Overrides

    /// <summary>
    /// Only currencies whose manager has arrived are included, so the dictionary is empty until the
    /// providers arrive.
    /// </summary>
    public override Dictionary<CurrencyName, int> GetAllCurrenciesFromProject()
    {
        Dictionary<CurrencyName, int> curDict = new Dictionary<CurrencyName, int>();

        if (magicManager != null)
        {
            curDict.Add(CurrencyName.Magic, magicManager.GetAvailableCurrency());
        }

        if (diamondsManager != null)
        {
            curDict.Add(CurrencyName.Diamonds, diamondsManager.GetAvailableCurrency());
        }

        if (piggyBankManager != null)
        {
            curDict.Add(CurrencyName.PiggyBank, piggyBankManager.GetAvailableCurrency());
        }

        return curDict;
    }

    /// <summary>
    /// Adds the currency balances, player level, time and default extras to every event. Default
    /// extras are added only when the caller has not set that key, so caller values always win. If
    /// building or logging the event throws, it is not published on the bus either. A failure while
    /// publishing is caught on its own.
    /// </summary>
    protected override void LogEvent(string category, string action, string label,
        long value, Dictionary<TrackingBase.Extras, string> extras = null)
    {
        LogEvent logEvent = new LogEvent();
        try
        {
            logEvent.category = category;
            logEvent.action = action;
            logEvent.label = label;
            logEvent.value = value;

            Dictionary<CurrencyName, int> curDict = GetAllCurrenciesFromProject();
            if (curDict != null)
            {
                foreach (CurrencyName key in curDict.Keys)
                {
                    logEvent.AddCurrency(key, curDict[key]);
                }
            }

            if (userManager == null)
            {
                if (enabledLogging)
                {
                    Debug.LogWarning("LogEvent but userModel is not ready yet.");
                }
            }
            else
            {
                logEvent.ai_level = userManager.userPlayer.GetLevel();
            }

            // Milliseconds, unlike the second-based timestamps used for the magic balance check.
            logEvent.timestamp = DateTimeUtil.GetUnixTimestampMillis();

            if(extras != null)
            {
                foreach(Extras key in extras.Keys)
                {
                    logEvent.AddExtras(key, extras[key]);
                }
            }

            if(logEvent.extras == null || !logEvent.extras.ContainsKey(Extras.ABTEST_VERSION))
            {
                if(splitTestManager != null)
                {
                    logEvent.AddExtras(Extras.ABTEST_VERSION, splitTestManager.GetCurrentActiveSplitTestVersion());
                }
            }

            if(userManager != null && (logEvent.extras == null || !logEvent.extras.ContainsKey(Extras.PAYING_STATUS)))
            {
                logEvent.AddExtras(Extras.PAYING_STATUS, userManager.UserPayingStatus.ToString());
            }

            if(logEvent.extras == null || !logEvent.extras.ContainsKey(Extras.CIL_ID))
            {
                if(cilManager != null && cilManager.currentDocument != null)
                {
                    logEvent.AddExtras(Extras.CIL_ID, cilManager.currentDocument.cilID);
                }
            }

            var ldbMod = BelriLin.GetMHModule<LeaderboardTournamentScoreMHModule>();
            if (ldbMod != null && ldbMod.enabled.AsBool 
                    && ldbMod.GetLdbTournamentScore() != null)
            {
                if (logEvent.extras == null || !logEvent.extras.ContainsKey(Extras.MULTIPLIER))
                {
                    logEvent.AddExtras(Extras.MULTIPLIER, ldbMod.GetLdbTournamentScore().GetScoreMultiplier().ToString());
                }
            }

            // The round number is added only while a tournament is started and has a model.
            // AtTournamentRoundEnd passes its own value to report the round that ended.
            if (logEvent.extras == null || !logEvent.extras.ContainsKey(Extras.ROUND_NUMBER))
            {
                
                if (tournamentManager != null && tournamentManager.IsTournamentStarted())
                {
                    var tm = tournamentManager.GetCurrentTournamentModel();
                    if (tm != null)
                    {
                        logEvent.AddExtras(Extras.ROUND_NUMBER, tm.GetRoundNumber().ToString());
                    }
                }
            }

            Log(logEvent);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return;
        }        

        try
        {
            Jalbelio.Events.EventBus.Instance.Publish<LogEvent>(logEvent);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Returns the analytics category for a shop. Sale, upsell, narrow-loss, convert, menu and
    /// leaderboard-reward shops are compared against specific ShopType instances, and the rest by
    /// their type field. A default shop in a currency other than diamonds or keep-multiplier, a
    /// zero shop that is not in diamonds, and any unlisted type all throw.
    /// </summary>
    protected override string GetShopTrackingData(DRADAFEN.ShopType shopType, CurrencyName currencyName, bool isMissOut)
    {
        if(shopType.type == DRADAFEN.ShopType.Type.defaultShop)
        {
            if (currencyName == CurrencyName.Diamonds)
            {
                return "Default diamonds shop";
            }
            if (currencyName == CurrencyName.KeepMultiplier)
            {
                return "Multiplier shop";
            }
        }
        else if (shopType.type == DRADAFEN.ShopType.Type.zeroShop)
        {
            if (currencyName == CurrencyName.Diamonds)
            {
                return "0 diamonds shop";
            }
        }
        else if (shopType.type == DRADAFEN.ShopType.Type.welcomeShop)
        {
            return "Welcome shop";
        }
        else if (shopType == DRADAFEN.ShopType.sale || shopType == DRADAFEN.ShopType.upsell)
        {
            if (isMissOut)
            {
                return "Sale missout";
            }
            else
            {
                return "Sale main";
            }
        }
        else if (shopType == DRADAFEN.ShopType.narrowLoss)
        {
            return "Narrow loss shop";
        }
        else if (shopType == DRADAFEN.ShopType.convertDuringRound)
        {
            return "Convert diamonds during round";
        }
        else if (shopType == DRADAFEN.ShopType.menuShop)
        {
            return "Menu shop";
        }
        else if (shopType == DRADAFEN.ShopType.leaderboardRewardShop)
        {
            return "Reset leaderboard";
        }

        throw new UnityException("Implement the new shop type in TrackingManager.GetShopTrackingData " + shopType.ToString());
    }

    #endregion
}
