/*
 * Modal that offers a single package of magic plus extra game time after a narrow loss. Once the
 * opening animation finishes it builds a narrowLoss shop model from the user's paying status,
 * announces the opening, shows the close button and fills the bubble text with the loss margin.
 * The buy button stays in a loading state until the packages report ready, after which the first
 * package's magic, time and price are shown. A purchase end for a store package that succeeded or
 * was reported not valid closes the modal as a success; any other outcome closes it as a failure.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DRADAFEN;
using static DRADAFEN.IAPChannel;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Navigation;
using static ShopChannel;
using static Jalbelio.Events.StickyChannel;

public class NarrowLossShopModal : ShopModal
{
    private CurrencyPackage package;
    /// <summary>
    /// Set on the first accepted click so repeated taps cannot start a second purchase; cleared
    /// again when a purchase ends without success.
    /// </summary>
    private bool alreadyPurchased = false;
    public UnityEngine.UI.Text bubbleText;
    public GameObject buyButton;

    public UnityEngine.UI.Text magicText;
    public UnityEngine.UI.Text timeText;
    public UnityEngine.UI.Text priceText;

    /// <summary>
    /// True until FinishedLoading runs, which is also after package gets its value, so BuyProduct
    /// ignores clicks before then.
    /// </summary>
    private bool stillLoading = true;

    /// <summary>
    /// Initiation of narrow loss shop modal, setting the proper text and button, also to buy magic
    /// </summary>
    private void InitShop()
    {
        long pointDifference = 0;
        // pointDifference only changes if the tournament manager provider delivers its instance
        // before the check below; legacy results are tried before BoardV2 ones.
        eventBus.AddListener<ProviderRequestAsync<BaseTournamentManager>>(this, (ev) =>
        {
            EndGameResult result = ev.instance.GetGameResult() as EndGameResult;
            if (result != null)
            {
                pointDifference = result.GetLossPointDifference();
            }
            else
            {
                var boardResults = ev.instance.GetGameResult() as Jalbelio.BoardV2.EndGameResultBoardV2;
                if (boardResults != null)
                {
                    pointDifference = boardResults.GetLossPointDifference();
                }
            }
        });

        if (pointDifference == 0 && enabledLogging)
        {
            Logger.Warn("Opening narrow loss shop with point difference 0!");
        }

        string bubbleStringSlug = "NARROW_LOSS_BUBBLE_TEXT";
        string uiBubbleText;
        Dictionary<string, string> placeholders = new Dictionary<string, string>();
        // Example: a loss by 2 points fills the score_diff placeholder with "2".
        placeholders.Add("score_diff", pointDifference.ToString());
        uiBubbleText = Language.Get(bubbleStringSlug, placeholders);
        bubbleText.text = uiBubbleText;

        Button button = buyButton.GetComponent<Button>();
        if (button == null)
            throw new UnityException("narrowLoss - buy button - missing Button component");

        button.onClick.AddListener(BuyProduct);

        // model comes from InitShopModel, which AtModalInAnimationFinished calls before this
        // method.
        if (model == null)
            throw new UnityException("Narrow loss shop shown without shop model! Did you forget to override InitShopModel ?");

        eventBus.Publish(new PackagesStatus(this, delegate ()
        {
            // Only the first package is used; an empty list throws.
            if (model.GetPackages().Count == 0)
            {
                throw new UnityException("Couldn't find package for narrow loss shop!");
            }

            package = model.GetPackages()[0];
            FinishedLoading();
        }));
    }

    private void FinishedLoading()
    {
        stillLoading = false;
        magicText.text = package.GetProduct<MagicProduct>().GetQuantity().ToString() + " " + Language.Get("MAGIC_TEXT").ToLower();
        timeText.text = package.GetProduct<InGameTimeProduct>().GetExtraTimeAmount().ToString() + " " + Language.Get("END_GAME_TIMER_MINUTES").ToLower();
        // Swaps the child named Loading for the child named Text and enables the button, so both
        // children must exist under buyButton.
        buyButton.transform.Find("Loading").gameObject.SetActive(false);
        buyButton.GetComponent<Button>().enabled = true;
        buyButton.transform.Find("Text").gameObject.SetActive(true);
        priceText.text = package.displayPrice;
    }

    /// <summary> Buy the magic product, if it is not a loading spinner </summary>
    public void BuyProduct()
    {
        if (stillLoading)
            return;

        if (alreadyPurchased)
            return;

        alreadyPurchased = true;
        eventBus.Publish(new PurchaseStart(package));
    }
    
    protected override void InitShopModel()
    {
        base.InitShopModel();
        
        UserManager userManager = null;
        eventBus.AddListener<ProviderRequestAsync<UserManager>>(this, (ev) =>
        {
            userManager = ev.instance;
            model = new ShopModel(ShopType.narrowLoss, OfferType.none, userManager.UserPayingStatus, null, true);
        });
    }

    public override void AtModalAttach(ModalChannel.AtModalAttach e)
    {
        base.AtModalAttach(e);
    }
    
    public override void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
    {
        InitShopModel();

        // The last argument is true when packages have not loaded or the model has none;
        // MagicShopManager records this model as the last opened shop.
        eventBus.Publish(new ShopModalOpened(model, transform.parent, !packagesLoaded || !model.HasPackages()));

        // enable closing modal if everything is loaded
        myModalView.ShowCloseButton();
        canClose = true;
        this.InitShop();
        // Purchase results are only handled once the modal has been fully shown.
        eventBus.AddListener<PurchaseEnd>(this, AtPurchaseEnd);
    }

    protected override void AtPurchaseEnd(PurchaseEnd e)
    {
        if(e.package.IsStorePackage()
            && (e.result == PurchaseResult.success || e.result == PurchaseResult.notValid))
        {
            // All of this modal's listeners are removed before finishing on success; on any other
            // outcome they stay registered and alreadyPurchased is cleared.
            eventBus.RemoveAllListeners(this);
            FinishModal(true);
        }
        else
        {
            alreadyPurchased = false;
            FinishModal(false);
        }
    }
}
