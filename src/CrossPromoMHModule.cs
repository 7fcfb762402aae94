/*
 * Module hook that, in AtStartApp, creates the cross-promo manager and a referral tracker and
 * keeps them in private fields. The constructor does nothing, so neither object exists until
 * AtStartApp runs.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using CrossPromo;

public class CrossPromoMHModule : MHModule
{
    private MHCrossPromoManager xPromoManager;
    private ReferralTracker referralTracker;
    public CrossPromoMHModule()
    {}

    public override void AtStartApp()
    {
        xPromoManager = new MHCrossPromoManager();

        if(xPromoManager == null){
            throw new UnityException("Could not create MHCrossPromoManager!");
        }

        referralTracker = new ReferralTracker();
        if(referralTracker == null){
            throw new UnityException("Could not create ReferralTracker!");
        }
    }
}
