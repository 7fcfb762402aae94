/*
 * Adds visual effects to the quantity button. A moving star flies to the card chosen for magic
 * before the move is published, and a star burst plays on AnimateMagicButton. A spin-and-glow
 * animation repeats every 15 seconds, and sparkles repeat while the latest AnimateBeingBehind
 * event asks for animation and the button can be pressed. lastBeingEvent and canPressButton
 * together decide whether the sparkle loop runs. Stopping the game cancels the sparkles and forces
 * any star flight to finish.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jalbelio.Events;
using AlraVex;
using Jalbelio.Currencies;

public class MagicButton : MagicButtonWithQuantity
{
    public ParticleSystem animatedStars;
    public ParticleSystem[] animatedBeingBehindSparkles;
    public GameObject movingStar;
    private Animator flipStarsAnimator;
    public Image magicQuantityBackgroundImage;
    public Sprite magicQuantityNormalImage;
    public Sprite magicQuantityDisabledImage;
    private bool disabledMagicBtn = false;
    /// <summary>
    /// Kept so a later change in canPressButton can re-evaluate the sparkle loop without waiting
    /// for a new AnimateBeingBehind event.
    /// </summary>
    protected BoardChannel.AnimateBeingBehind lastBeingEvent = null;
    /// <summary>
    /// Seconds, used as both the initial delay and the repeat interval.
    /// </summary>
    private static float WAIT_TIME_BETWEEN_MAGIC_BTN_FLIP_ANIMATION = 15;
    private Tween starTranslationAnimation;

    protected override void Init() {
        base.Init();

        canPressButton = true;
        // Each tick does nothing while disabledMagicBtn is set.
        InvokeRepeating("MagicButtonSpinAndGlow", WAIT_TIME_BETWEEN_MAGIC_BTN_FLIP_ANIMATION, WAIT_TIME_BETWEEN_MAGIC_BTN_FLIP_ANIMATION);
    }

    protected override void AddListeners()
    {
        base.AddListeners();
        EventBus.Instance.AddListener<BoardChannel.AnimateMagicButton>(this, AtAnimateMagicButton);
        EventBus.Instance.AddListener<BoardChannel.AnimateBeingBehind>(this, AtAnimateBeingBehindMagic);
    }

    protected override void AtWhichCardWillMoveWithMagic(BoardChannel.WhichCardWillMoveWithMagic e)
    {
        // The card must already have a view model in the map. The base publish of
        // MoveCardWithMagic waits until the star reaches the card, so the move starts after the
        // 0.4-second flight.
        CardViewModel cardVM = boardViewModel.cardModelToViewModel[e.cardToMoveWithMagic];
        TranslateStarFromButtonToMagicCard(cardVM, () => {
            base.AtWhichCardWillMoveWithMagic(e);
        });
    }

    protected override void UpdateCanPress(bool canPress)
    {
        // Overrides the base so the sparkle loop follows every shop-driven change to
        // canPressButton.
        canPressButton = canPress;
        UpdateMagicSparkleAnimationState();
    }

    private void TranslateStarFromButtonToMagicCard(CardViewModel cardVM, UnityEngine.Events.UnityAction callback) {
        movingStar.gameObject.transform.SetParent(movingStar.transform.parent);
        GameObjectHelper.ResetLocalPositionScaleRotation(movingStar.gameObject);
        movingStar.gameObject.SetActive(true);
        movingStar.gameObject.transform.SetParent(boardViewModel.animationLayer.transform);
        // Moves in world coordinates to the card. On completion the callback runs first, then the
        // star is hidden and parented back under the button.
        starTranslationAnimation = movingStar.gameObject.transform.DOMove(cardVM.transform.position, 0.4f).OnComplete(() => {
            callback.Invoke();
            movingStar.gameObject.SetActive(false);
            movingStar.gameObject.transform.SetParent(transform);
        });
    }

    public void AtAnimateMagicButton(BoardChannel.AnimateMagicButton e) {
        if (animatedStars == null) {
            Logger.Error("AtAnimateMagicButton animatedStars is null");
            return;
        }
        animatedStars.Play();
    }

    public void AtAnimateBeingBehindMagic(BoardChannel.AnimateBeingBehind e) {
        lastBeingEvent = e;
        UpdateMagicSparkleAnimationState();
    }

    private void UpdateMagicSparkleAnimationState() {
        if (lastBeingEvent != null && lastBeingEvent.shouldAnimate && canPressButton) {
            // First sparkle after 2 seconds, then one every 3 seconds.
            InvokeRepeating("MagicButtonSparkle", 2, 3);
        } else {
            CancelInvoke("MagicButtonSparkle");
        }
    }

    protected override void AtMagicStateEvent(BoardChannel.MagicStateEvent stateEvent)
    {
        disabledMagicBtn = true;
        if (stateEvent.state == MagicPowerUp.MagicState.Disabled) {
            myButton.interactable = false;
            canPressButton = false;
            if(magicQuantityBackgroundImage != null && magicQuantityDisabledImage != null) {
                magicQuantityBackgroundImage.sprite = magicQuantityDisabledImage;
            }
        } else {
            myButton.interactable = true;
            canPressButton = true;
            if(magicQuantityBackgroundImage != null && magicQuantityNormalImage != null) {
                magicQuantityBackgroundImage.sprite = magicQuantityNormalImage;
            }
        }
    }

    protected override void AtBeforeStopGame(GameChannel.BeforeStopGame e)
    {
        base.AtBeforeStopGame(e);
        StopMagicSparkleAnim();
        if(starTranslationAnimation != null) {
            // Kill(true) completes the tween first, so its OnComplete still runs the callback and
            // returns the star under the button.
            starTranslationAnimation.Kill(true);
        }
    }

    private void MagicButtonSpinAndGlow() {
        if(disabledMagicBtn) {
            return;
        }
        // Restarts every DOTweenAnimation and DOTweenPath on active children, then the
        // Animator-driven animations named MAGIC_SPIN_GLOW through AnimationHelper.
        DOTweenAnimation[] allTweens = this.gameObject.GetComponentsInChildren<DOTweenAnimation>();

        foreach(var anim in allTweens) {
            anim.DORestart(true);
        }

        DOTweenPath[] allPaths = this.gameObject.GetComponentsInChildren<DOTweenPath>();
        foreach(var path in allPaths) {
            path.GetTween().Restart();
        }

        AnimationHelper.StartAllAnimationsInChildren(this.gameObject, "MAGIC_SPIN_GLOW");
    }

    private void MagicButtonSparkle() {
        if(disabledMagicBtn) {
            return;
        }
        
        if(animatedBeingBehindSparkles == null) {
            Logger.Error("animatedBeingBehindSparkles are null!");
            return;
        }

        foreach(var sparkleAnim in animatedBeingBehindSparkles) {
            if(sparkleAnim != null) {
                sparkleAnim.Play();
            }
        }
    }

    private void StopMagicSparkleAnim() {
        // The repeating schedule is cancelled first so no later tick replays the particles after
        // they are stopped.
        CancelInvoke("MagicButtonSparkle");

        if(animatedBeingBehindSparkles == null) {
            Logger.Error("animatedBeingBehindSparkles are null!");
            return;
        }

        foreach(var sparkleAnim in animatedBeingBehindSparkles) {
            if(sparkleAnim != null) {
                var emission = sparkleAnim.emission;
                emission.enabled = false;
                sparkleAnim.Stop();
            }
        }
    }
}
