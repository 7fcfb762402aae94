/*
 * Splash modal that, once shown, loads every non-optional resource listed by the ResourceLoader,
 * warms pools for pooled entries and moves a progress slider. It finishes only when its own
 * loading is done and every module that sent SplashWaitForLoad has answered with
 * SplashFinishedLoading. On attach it subscribes to the loader provider and to those two module
 * events, publishes SplashScreenLoaderStarted and starts cycling localized filler texts. The
 * loader reference must arrive before AtModalShow, because StartLoading finishes at once without
 * it. Optional resources are collected during the loop and loaded afterwards on the loader's own
 * coroutine host.
 */
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Modals;
using Jalbelio.TelvoZo;
using Jalbelio.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SplashScreenLoaderModal : Jalbelio.Base.LanmeLia, IModalEventListener
{
    /// <summary>
    /// Number of localized filler keys. Keys are funnyKeyPrefix followed by 1 to funnyCount, and
    /// zero turns the cycling off.
    /// </summary>
    public static byte funnyCount = 6;
    public static string funnyKeyPrefix = "FUNNY_SPLASH_";
    public static float funnyTTRead = 3f;

    /// <summary>
    /// When false, finishing is requested before optional loading starts. When true, it is
    /// requested right after that loading is started. In both cases the optional loading is not
    /// waited for.
    /// </summary>
    private bool triggerFinishedEventAfterOptionalLoading;

    private float timeStarted;
    /// <summary>
    /// Stays zero until FinishedLoading runs, which AtSplashFinishedLoading uses to tell whether
    /// the splash's own loading has ended.
    /// </summary>
    private float timeEnded;

    private bool finished;

    /// <summary>
    /// Counts modules that sent SplashWaitForLoad but not yet SplashFinishedLoading. The modal can
    /// finish only when this is zero or less.
    /// </summary>
    protected int waitForModulesLeft;

    protected CustomCanvasScaler canvasScaler;
    protected ModalViewModel myModalView;
    protected Slider progressBar;
    protected ResourceLoader resourceLoader;

    protected Text funnyText;

    /// <summary>
    /// Static, so the last shown id is shared across instances and with SplashScreenModuleLoader,
    /// which avoids repeating the same text twice in a row.
    /// </summary>
    public static byte lastFunny;

    public float minSliderValue = 0.2f;

    public bool loadResourcesSynchronous;

    public bool forceLoadForever;

    public virtual void AtModalAttach(AtModalAttach e)
    {
        canvasScaler = GetMyCustomCanvasScaler();

        progressBar = GetComponentInChildren<Slider>();
        myModalView = e.modalViewModel;

        funnyText = transform.Find("Funny").GetComponent<Text>();

        EventBus.Instance.AddListener<ProviderRequestAsync<ResourceLoader>>(this, AtResourceLoader);
        EventBus.Instance.AddListener<SplashWaitForLoad>(this, AtSplashWaitForLoad);
        EventBus.Instance.AddListener<SplashFinishedLoading>(this, AtSplashFinishedLoading);

        //Publish event that everybody needing load's
        EventBus.Instance.Publish(new SplashScreenLoaderChannel.SplashScreenLoaderStarted());
        
        if(funnyCount>0)
            InvokeRepeating("PutRandomFunnyText", 0f, funnyTTRead);
    }

    void AtResourceLoader(ProviderRequestAsync<ResourceLoader> ev)
    {
        resourceLoader = ev.instance;
    }

    public void AtModalShow(AtModalShow e)
    {
        if (canvasScaler != null)
        {
            this.gameObject.transform.localScale = canvasScaler.GetRelativeScaleToHolder();
        }
        StartLoading();
    }

    public void AtModalClickOverlay(AtModalClickOverlay e)
    {
    }

    public void AtModalClickClose(AtModalTouchClose e)
    {
        FinishedLoading();
    }

    public void AtModalHide(AtModalHide e)
    {
    }

    public void AtModalDetach(AtModalDetach e)
    {
        EventBus.Instance.RemoveAllListeners(this);
        // Removes any sticky SplashWaitForLoad events together with the listeners, since this
        // modal was the one counting them.
        EventBus.Instance.RemoveStickyEvents(typeof(SplashWaitForLoad));
    }

    public void AtModalEnter(AtModalEnter e)
    {
    }

    public void AtModalExit(AtModalExit e)
    {
    }

    public void AtModalInAnimationFinished(AtModalInAnimationFinished e)
    {
    }

    public void AtModalOutAnimationFinished(AtModalOutAnimationFinished e)
    {
    }

    void StartLoading()
    {
        // Without a loader there is nothing to preload, so finishing is requested immediately.
        if (resourceLoader == null)
        {
            FinishedLoading();
            return;
        }

        StartCoroutine(LoadingCoroutine());
    }

    IEnumerator LoadingCoroutine()
    {
        timeStarted = Time.realtimeSinceStartup;

        yield return true;    // HACK, give time for update - screen to be loaded

        NodeResources paths = resourceLoader.GetNodePaths();
        if (paths == null)
        {
            FinishedLoading();
            yield break;
        }

        int count = paths.Count;
        if (count == 0)
        {
            FinishedLoading();
            yield break;
        }

        List<ResourceOptions> pathsToLoad = paths.GetResources();

        List<FeatureSkinElementSlugs> optionalPathsToLoad = new List<FeatureSkinElementSlugs>();

        // Progress per entry. With 4 entries, required ones at indexes 0 to 3 set the bar to 0.2
        // (0 raised to minSliderValue), 0.25, 0.5 and 0.75.
        float step = 1f / count;
        for (int i = 0; i < pathsToLoad.Count; i++)
        {
            if (pathsToLoad[i].type != ResourceType.Optional)
            {
                if (!resourceLoader.IsCached(pathsToLoad[i].path))
                {
                    if (loadResourcesSynchronous)
                    {
                        resourceLoader.LoadSync(pathsToLoad[i].path);
                    }
                    else
                    {
                        yield return StartCoroutine(resourceLoader.LoadAsync(pathsToLoad[i].path));
                    }
                }

                // Pooled entries are also warmed into the pool by poolWarmupCount, and a prefab
                // that fails to load is logged and skipped.
                if (pathsToLoad[i].type == ResourceType.Pooled)
                {
                    GameObject GOToLoad = ResourceLoader.LoadPrefab(pathsToLoad[i].path);
                    if(GOToLoad == null)
                    {
                        Debug.LogError("Try to preload-pool a null prefab" + pathsToLoad[i].ToString());
                    }
                    else
                    {
                        PoolManager.WarmPool(GOToLoad, pathsToLoad[i].poolWarmupCount);
                    }
                        

                    // Yields a frame when the entry asks for it and at every 30th index (0, 30, 60
                    // ...), so long pooled runs do not hold up a single frame.
                    if (pathsToLoad[i].waitOneFrameAtEnd || i % 30 == 0)
                    {
                        yield return true;    // HACK, give time for update - screen to be loaded
                    }
                }

                UpdateProgressBar(i * step);
            }
            else
            {
                // Optional entries are only collected, once each, to be loaded after the required
                // ones.
                if(!optionalPathsToLoad.Contains(pathsToLoad[i].path))
                    optionalPathsToLoad.Add(pathsToLoad[i].path);
            }
        }

        if (enabledLogging)
        {
            Logger.Info("Finished loading requried resources. Took " + (Time.realtimeSinceStartup - timeStarted).ToString());
        }

        if (!triggerFinishedEventAfterOptionalLoading)
        {
            FinishedLoading();
        }

        // Started on the loader rather than this component, so StopAllCoroutines in FinishModal
        // does not cancel it.
        resourceLoader.StartCoroutine(LoadOptionalResources(optionalPathsToLoad));
        if (triggerFinishedEventAfterOptionalLoading)
        {
            FinishedLoading();
        }
        yield break;
    }

    IEnumerator LoadOptionalResources(List<FeatureSkinElementSlugs> pathsToLoad)
    {
        for (int i = 0; i < pathsToLoad.Count; i++)
        {
            //Don't call Load on something that is already cached
            if (!resourceLoader.IsCached(pathsToLoad[i]))
            {
                yield return resourceLoader.StartCoroutine(resourceLoader.LoadAsync(pathsToLoad[i]));
            }
        }

        yield break;
    }

    protected virtual void UpdateProgressBar(float value)
    {
        if (progressBar == null)
        {
            return;
        }

        if (value < minSliderValue)  // so that is does not start from zero, looks ugly xD
        {
            value = minSliderValue;
        }

        progressBar.value = value;
    }

    void FinishedLoading()
    {
        timeEnded = Time.realtimeSinceStartup;

        // wait for modules to finish their loading stuff
        if (waitForModulesLeft <= 0)
        {
            FinishModal();
        }
    }

    // Waits for the registred modules to finish their loading
    protected void AtSplashWaitForLoad(SplashWaitForLoad ev)
    {
        waitForModulesLeft++;
    }

    protected void AtSplashFinishedLoading(SplashFinishedLoading ev)
    {
        waitForModulesLeft--;

        // check if we can finish this modal
        if (waitForModulesLeft <= 0)
        {
            // A module count that reaches zero before the splash's own loading has ended does not
            // finish the modal; FinishedLoading does that later.
            if (timeEnded == 0)
            {
                Log("Modules loaded too early, let splash do its thing!");
            }
            else
            {
                Log("All modules finished loading SplashFinishedLoading");
                FinishModal();
            }
        }
    }

    protected void PutRandomFunnyText()
    {
        // Integer Random.Range excludes its maximum, so ids run from 1 to funnyCount. The loop
        // rerolls until the id differs from the previous one.
        byte id = (byte)Random.Range(1, funnyCount+1);
        while(lastFunny == id)
            id = (byte)Random.Range(1, funnyCount + 1);
        lastFunny = id;
        funnyText.text = Language.Get(funnyKeyPrefix+id, ConfigManager.ConfigMain.projectCode.ToString());
    }

    protected void FinishModal()
    {
        // Debug flag to keep the loader open forever for testing
        if (Debug.isDebugBuild && forceLoadForever)
        {
            return;
        }

        Log("SplashScreenLoaderModal FinishModal()");

        // The finished guard makes the teardown run once, although it can be reached from
        // FinishedLoading, the close button and the module counter.
        if (!finished)
        {
            finished = true;

            StopAllCoroutines();

            myModalView.Finish();

            // Reports the time from coroutine start to the last FinishedLoading call, not to this
            // call.
            EventBus.Instance.Publish(new SplashScreenLoaderChannel.SplashScreenLoaderFinished(timeEnded - timeStarted));
        }
    }
}
