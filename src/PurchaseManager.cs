/*
 * Routes in-app purchase events from the event bus to the IAP layer and reports the results back
 * as PurchaseEnd events. Packages that are not store items, or that are free, skip the store:
 * rewarded-ad packages start their ad, and others are consumed a frame later with skippedFlow.
 * Requests asking whether packages are ready are answered at once if the packages are loaded;
 * otherwise they are queued per sender until InitReady flushes the queue.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using DRADAFEN;
using System.Collections;
using System.Collections.Generic;

public class PurchaseManager : BelriLin
{
    /// <summary>
    /// Pending readiness callbacks, keyed by sender. A second request from the same sender replaces
    /// its first, so each sender is called back once per flush.
    /// </summary>
    readonly Dictionary<object, IAPChannel.PackagesStatus.ReadyCallback> _delegates = new Dictionary<object, IAPChannel.PackagesStatus.ReadyCallback>();

    /// <summary>
    /// Listeners are attached in the constructor, so they exist as soon as the object is created.
    /// </summary>
    public PurchaseManager()
    {
        EventBus.Instance.AddListener<IAPChannel.PurchaseStart>(this, AtPurchaseStart);
        EventBus.Instance.AddListener<IAPChannel.PackagesStatus>(this, AtPackagesStatus);
        EventBus.Instance.AddListener<IAPChannel.InitReady>(this, (e =>
        {
            // PackagesReady is published before the queued callbacks run.
            EventBus.Instance.Publish(new IAPChannel.PackagesReady(CurrencyAssets.Instance));
            AtPackagesReady();

        }));
    }


    /// <summary>
    /// Runs each queued callback and then empties the queue, so each callback fires at most once.
    /// </summary>
    protected void AtPackagesReady()
    {
        foreach (IAPChannel.PackagesStatus.ReadyCallback callback in (_delegates.Values))
        {

            callback();
        }
        _delegates.Clear();

    }

    protected void AtPackagesStatus(IAPChannel.PackagesStatus e)
    {
        // Only the packagesLoaded state is answered immediately. Any other state queues the
        // callback until InitReady.
        if (IAPLayer.Instance.GetState() == IAPLayer.IAPState.packagesLoaded)
        {
            e.callback();
            return;
        }
        _delegates[e.sender]= e.callback;
    }


    protected void AtPurchaseStart(IAPChannel.PurchaseStart e)
    {
        if (!e.package.IsStorePackage() || e.package.IsFree())
        {
      

            if (e.package is IRewardedAdPackage)
            {
                IRewardedAdPackage ap = (IRewardedAdPackage)e.package;
                ap.WatchAd();
                return;
            }
            else
            {
                mono.StartCoroutine(PurchaseEndWithDelayForFreePackages(e.package));
                return;
            }
        }

        // DoPurchase gets two callbacks. processResult consumes the package for any result except
        // failed or canceled, and packageFinished publishes PurchaseEnd with the result and
        // response.
        IAPLayer.PurchaseFinishedAndValidatedCallback packageFinished = (result, response) =>
        {
            EventBus.Instance.Publish(new IAPChannel.PurchaseEnd(e.package, result, response));
        };

        IAPLayer.PurchaseFinishedCallback processResult = (result, response) =>
        {
            if (result != PurchaseResult.failed && result != PurchaseResult.canceled)
            {
                e.package.Consume(result);
            }
        };

        IAPLayer.Instance.DoPurchase(e.package.GetSku(), packageFinished, processResult);
    }

    /// <summary>
    /// Builds the same pair of callbacks for a package into a PurchaseRequest without starting a
    /// purchase.
    /// </summary>
    public static PurchaseRequest GetPurchaseRequest(CurrencyPackage package)
    {

        IAPLayer.PurchaseFinishedAndValidatedCallback packageFinished = (result, response) =>
        {
            EventBus.Instance.Publish(new IAPChannel.PurchaseEnd(package, result, response));
        };

        IAPLayer.PurchaseFinishedCallback processResult = (result, response) =>
        {
            if (result != PurchaseResult.failed && result != PurchaseResult.canceled)
            {
                package.Consume(result);
            }
        };

        PurchaseRequest request = new PurchaseRequest(package.GetSku(), packageFinished, processResult);

        return request;

    }





    /// <summary>
    /// Waits one frame before consuming, then publishes PurchaseEnd with skippedFlow and a null
    /// response.
    /// </summary>
    private IEnumerator PurchaseEndWithDelayForFreePackages(CurrencyPackage package)
    {
        yield return true;
        package.Consume(PurchaseResult.skippedFlow);
        EventBus.Instance.Publish(new IAPChannel.PurchaseEnd(package, PurchaseResult.skippedFlow, null));
    }
}
