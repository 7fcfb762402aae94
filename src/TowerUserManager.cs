/*
 * UserManager variant that adds a whale tier to the purchase rules and keeps the same merged
 * paying-status property. A dolphin buying a package priced at 20 or more becomes whale. Every
 * other purchase falls through to the base rules.
 */
using System;
using UnityEngine;

using DRADAFEN;
using Jalbelio.Events;

using PayingStatus = DRADAFEN.PayingStatus;
using Jalbelio.CIL;

public class TowerUserManager : AlraVex.UserManager
{
    public TowerUserManager()
    {
    }

    /// <summary>
    /// Same merge and persistence as the base property; the base constructor's default assignment
    /// also runs through this setter.
    /// </summary>
    public override PayingStatus UserPayingStatus {
        get {
            PayingStatus cilPayingStatus = PayingStatus.nonPayer;
            if (cilManager != null &&
                cilManager.GetPayingStatus(false) != PayingStatus.nonPayer) {
                cilPayingStatus = cilManager.GetPayingStatus(false);
            }
            if (cilPayingStatus > payingStatus) {
                return cilPayingStatus;
            }
            return payingStatus;
        }
        set {
            PayingStatus before = payingStatus;
            payingStatus = value;
            MHPlayerPrefs.SetPref(userPayingStatusKey, (int)payingStatus);
            try {
                if (before != payingStatus) {
                    EventBus.Instance.Publish(new PlayerPropertiesChannel.PayingStatusPropertyUpdate(before, payingStatus));
                }
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
		}
    }

    protected void AtNewIdentity(CilEventChannel.NewIdentity ev)
    {
        // Resets only the local field and pref; no change event is published.
        payingStatus = PayingStatus.nonPayer;
        MHPlayerPrefs.SetPref(userPayingStatusKey, (int)payingStatus);
    }

    protected override void UpdatePlayerStatus(CurrencyPackage package)
    {
        //specific project logic of Whale criteria:
        if (GetLocalDataPayingStatus() == PayingStatus.dolphin && package.GetPriceSku() >= 20f)
        {
            UserPayingStatus = PayingStatus.whale;
            return;
        }
        base.UpdatePlayerStatus(package);
    }
}
