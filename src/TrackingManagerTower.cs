using AlraVex;

/// <summary>
/// The Tower game's tracking (TrackingManagerMHModule "tower"): the default events, labelled by
/// the Tower tournament's round, since the Tower tournament manager has no practice rounds.
/// </summary>
public class TrackingManagerTower : TrackingManager
{
    protected override string GetTournamentTrackingLabel(int customRoundNumber = 0, bool granularValues = false)
    {
        if (customRoundNumber != 0)
        {
            return string.Format("Round {0}", customRoundNumber);
        }
        if (tournamentManager == null || tournamentManager.GetCurrentTournamentModel() == null)
        {
            return "Tower";
        }
        return string.Format("Round {0}", tournamentManager.GetCurrentTournamentModel().GetRoundNumber());
    }

    protected override void AtHintAnimationStart(BoardChannel.HintAnimationStart e)
    {
        afterMagicHint = false;
        if (e.type == HintPowerUp.HintType.Magic)
        {
            if (GameKlondikeBase.Instance == null || GameKlondikeBase.Instance.GetUserBoard() == null)
            {
                afterMagicHint = true;
            }
            LogEvent("Magic", "Magic hint", GetTournamentTrackingLabel());
        }
    }

    /// <summary>
    /// The shops the Tower opens, by their TrackingConstants category: its magic shop (the special
    /// sale's during that event), the new-game shop, the reshuffle shop and the Basement's power
    /// shop. The rest are named by the default tracking.
    /// </summary>
    protected override string GetShopTrackingData(DRADAFEN.ShopType shopType, Jalbelio.Currencies.CurrencyName currencyName, bool isMissOut)
    {
        if (shopType == DRADAFEN.ShopType.defaultShop)
        {
            return TrackingConstants.Category.DEFAULT_SHOP;
        }
        else if (shopType == DRADAFEN.ShopType.specialSaleEventShop)
        {
            return TrackingConstants.Category.SALE_SHOP;
        }
        else if (shopType == DRADAFEN.ShopType.newGameShop)
        {
            return TrackingConstants.Category.NEW_GAME_SHOP;
        }
        else if (shopType == DRADAFEN.ShopType.defaultReshuffleShop)
        {
            return TrackingConstants.Category.RESHUFFLE_SHOP;
        }
        else if (shopType == DRADAFEN.ShopType.defaultPowerShop)
        {
            return TrackingConstants.Category.POWER_SHOP;
        }

        return base.GetShopTrackingData(shopType, currencyName, isMissOut);
    }
}
