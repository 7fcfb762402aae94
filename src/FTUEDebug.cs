/*
 * Adds FTUE debug menu entries, only in debug builds. It keeps the FTUE storage instance that the
 * provider supplies, then publishes four debug functions. They reset the "main" FTUE, open the
 * FTUE screen, show an undo hint, and apply a magic hint to the user's board. Its listeners are
 * removed when it is destroyed.
 */
using UnityEngine;
using UnityEngine.Events;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using Jalbelio.Navigation;
using AlraVex;
using Jalbelio.FTUE;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.FTUE;
using ScreenType = Jalbelio.Navigation.Manager.ScreenType;

public class FTUEDebug : LanmeLia
{

    private IFtueStorage sm;

    private void Start()
    {
        base.Start();

        // In non-debug builds neither the storage listener nor any menu entry is registered.
        if (!Debug.isDebugBuild) return;

        EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, e =>
        {
            // sm stays null until the provider responds; the reset entry reads it only when
            // clicked.
            sm = (e.instance);
        });

        AddDebug();
    }

    private void OnDestroy()
    {
        if (this != null)
            EventBus.Instance.RemoveAllListeners(this);
    }

    private void AddDebug()
    {
        eventBus.Publish(new AddDebugFunction()
        {
            name = "FTUE/reset FTUe",
            function = () =>
            {
                // Resets only the "main" flow in the stored FTUE progress.
                sm.Reset("main");
            }
        });

        eventBus.Publish(new AddDebugFunction()
        {
            name = "FTUE/Open FTUE",
            function = () =>
            {
                EventBus.Instance.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.FTUEScreen(), true));
            }
        });

        eventBus.Publish(new AddDebugFunction()
        {
            name = "FTUE/Do undo hint",
            function = () =>
            {
                // Looked up by name at click time; when no such object exists the entry does
                // nothing.
                GameObject tutorialBubbleManager = GameObject.Find("TutorialBubbleManager");
                if (tutorialBubbleManager != null)
                {
                    tutorialBubbleManager.GetComponent<TutorialBubbleManager>().DoUndoHint(true);
                }
                
            }
        });

        eventBus.Publish(new AddDebugFunction()
        {
            name = "FTUE/Do magic hint",
            function = () =>
            {
                EventBus.Instance.Publish(new TriggerMagicHint());
                // Besides publishing the event, a magic hint move is applied to the user board
                // directly.
                GameKlondikeBase.Instance.GetUserBoard().ProcessMovePayload(Jalbelio.BoardV2.Hint.Hint.MagicHint());

            }
        });
    }
}
