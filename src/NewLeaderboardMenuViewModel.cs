/*
 * Holds the reward values set by the modal, shows the result text and pays out when the player
 * presses play. Play credits the magic currency, applies a multiplier secondary reward to the
 * player's storage, disables the button and tells the modal to finish with a stack reset.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Currencies;
using Jalbelio.Tower;

public class NewLeaderboardMenuViewModel : LanmeLia
{
    public Text rewardText;
    public Button playButton;
	int rewardAmount;
    int secondaryRewardAmount;
    string secondaryRewardType;
    NewLeaderboardMenuModal myModal;
    PlayerStorageTowerBase storage;

	public NewLeaderboardMenuViewModel() : base()
	{
	}

	void Start()
	{
		base.Start();
		// The modal must sit on the same GameObject, since Play calls Finish on it.
		myModal = GetComponent<NewLeaderboardMenuModal>();
		playButton.onClick.AddListener(Play);

		EventBus.Instance.Publish(new LeaderboardChannel.NewLeaderboardModalShown());
	}

    public void Play()
    {
        PayOutReward();
        // Disabling the button keeps a second press from paying the reward twice.
        ToggleButtons(false);
        myModal.Finish(true);
    }

	public void PayOutReward()
	{
		if (rewardAmount > 0)
        {
			EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(rewardAmount, CurrencyUpdateSource.NewLeaderboardReward));
		}
		else
		{
			Logger.Error("Move to new leaderboard reward was negative (" + rewardAmount + ")");
		}

        // Only the multiplier secondary type is applied: with ScoreMultiplier at 2 and an amount
        // of 3, it becomes 5 and MultiplierUpdated carries 2 and 5.
        if (secondaryRewardAmount > 0 && !string.IsNullOrEmpty(secondaryRewardType) && secondaryRewardType == "multiplier")
        {
            int oldValue = storage.ScoreMultiplier;
            storage.ScoreMultiplier += secondaryRewardAmount;
            EventBus.Instance.Publish(new TowerChannel.MultiplierUpdated(oldValue, storage.ScoreMultiplier, true));
        }
    }
    
    public void SetText(string text)
    {
        rewardText.text = text;
    }
    
    public void SetRewardAmount(int rewardAmount)
    {
        this.rewardAmount = rewardAmount;
    }

    public void SetSecondaryRewardAmount(int secondaryRewardAmount, string secondaryRewardType)
    {
        this.secondaryRewardAmount = secondaryRewardAmount;
        this.secondaryRewardType = secondaryRewardType;
    }

    public void SetStorageInstance(PlayerStorageTowerBase storage)
    {
        this.storage = storage;
    }

    void ToggleButtons(bool enabled)
    {
        playButton.interactable = enabled;
    }
}
