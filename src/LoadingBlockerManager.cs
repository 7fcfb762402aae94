/*
 * Shows and hides a loading blocker in response to bus events. The blocker object is created on
 * the first show through a force-attach request and is reused after that. Hiding runs a reusable
 * tween that waits minimumOnScreeenTime and then deactivates the blocker, and a new show request
 * rewinds that tween to cancel a pending hide.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Navigation.Manager;
using UnityEngine;
using DG.Tweening;

public class LoadingBlockerManager : LanmeLia
{
    private GameObject loadingBlocker;
    private Sequence hideSequence;

    public float minimumOnScreeenTime = 0.5f;

    void Start()
    {
        hideSequence = DOTween.Sequence();
        // Auto-kill is off so Restart can reuse the same sequence for every hide; the interval is
        // read only here, so changing minimumOnScreeenTime after Start has no effect.
        hideSequence.SetAutoKill(false);

        hideSequence.AppendInterval(minimumOnScreeenTime);
        hideSequence.AppendCallback(() => 
        {
            loadingBlocker.SetActive(false);
        });

        hideSequence.Pause();
        base.Start();
        AddListeners();
    }

    void AddListeners() 
    {
        EventBus.Instance.AddListener<LoadingBlockerChannel.ShowLoadingBlocker>(this, ShowLoading);
        EventBus.Instance.AddListener<LoadingBlockerChannel.HideLoadingBlocker>(this, HideLoading);
    }

    void ShowLoading(LoadingBlockerChannel.ShowLoadingBlocker e) 
    {
        if (hideSequence != null) 
        {
            // Rewinding and pausing stops a hide that is still waiting, so a show that arrives
            // during the delay keeps the blocker visible.
            hideSequence.Restart();
            hideSequence.Pause();
        }

        if (loadingBlocker == null) 
        {
            EventBus.Instance.Publish(new SlotChannel.ForceAttachGameObject("general_loading", ScreenType.Popup, "LoadingBlocker", "ModalLoading", (GameObject go) =>
            {
                GameObjectHelper.ResetLocalPositionScaleRotation(go);
                // The reference is set only when this callback runs; until then a hide request
                // does nothing.
                loadingBlocker = go;
            }));
        }
        else
        {
            loadingBlocker.SetActive(true);
        }
    }

    void HideLoading(LoadingBlockerChannel.HideLoadingBlocker e) 
    {
        if (loadingBlocker != null)
        {
            hideSequence.Restart();
            // The delay counts from the hide request: with 0.5, the blocker goes inactive half a
            // second after it.
            hideSequence.Play();
        }
        else 
        {
        }
    }
}
