/*
 * Avatar variant that suppresses the country flag unless flagEnabled is set, and can show a piggy
 * bank badge with a reward amount for the local player. The amount comes from the piggy bank
 * module looked up in Init. The badge is hidden again when the local avatar's animation-finished
 * event arrives on the global bus, and also on Reset.
 */
using UnityEngine;
using UnityEngine.UI;
using AlraVex;
using Jalbelio.Events;
using System;

public class AvatarViewPiggyBank : AvatarView
{
    // to disable flags on this special avatar
    public bool flagEnabled = false;

    // Overrides to remove flags
    protected override void UpdateFlagWith(int newFlag)
    {
        if (flagEnabled)
        {
            base.UpdateFlagWith(newFlag);
        }
        else
        {
            this.flagGO.SetActive(false);
        }
    }

    // Overrides to remove flags
    protected override void SetFlagVisible(bool newValue)
    {
        if (flagEnabled)
        {
            base.SetFlagVisible(newValue);
        } else
        {
            // Passing false still hides the flag only when the player has a nonzero country, as in
            // the base method.
            base.SetFlagVisible(false);
        }
    }

    private PiggyBankMHModule module;

    public GameObject piggyBank;

    [System.NonSerialized]
    public int piggyBankRewardAmount;
    public Text piggyBankReward;

    protected override void Init()
    {
        base.Init();
        module = GetMHModule<PiggyBankMHModule>();
        EventBus.Instance.AddListener<TournamentTreeChannel.LocalPlayerAvatarAnimationFinished>(this, SetPiggyBankDisabled);

    }

    public void SetPiggyBankDisabled(TournamentTreeChannel.LocalPlayerAvatarAnimationFinished ev)
    {
        piggyBank.SetActive(false);
    }

    public void SetPiggyBank(bool enabled, Player sendPlayerModel, int roundNumber)
    {
        // Nothing happens unless the player is the local one and the badge, label and module are
        // all present.
        if(sendPlayerModel!= null && sendPlayerModel.isLocalPlayer && piggyBank != null && piggyBankReward != null && module != null)
        {
            piggyBankRewardAmount = module.GerRewardForRoundVictory(roundNumber);
            // A reward of 50 makes the label read +50; the loading indicator is turned off at the
            // same time.
            piggyBankReward.text = "+" + piggyBankRewardAmount;
            piggyBank.SetActive(enabled);
            this.SetLoadingVisible(false);
        }
    }

    private void OnDestroy()
    {
        // Removes the global listener added in Init.
        EventBus.Instance.RemoveAllListeners(this);

    }

    protected override void Reset()
    {
        base.Reset();
        piggyBank.SetActive(false);
    }
}
