using Jalbelio.Framework.Modules;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Module intended to simplify the loader modal of the 2D and 3D version by centralizing these methods in one place
/// </summary>
public class SplashScreenModuleLoader : MonoBehaviour
{
    public Slider loadingSlider;
    public Text funnyText;

    /// <summary>
    /// Module progress is mapped into this slice of the bar: 0% gives 0.25 and 100% gives 0.52.
    /// </summary>
    public float loaderStartValue = .25f;
    public float loaderEndValue = .52f;

    bool listenersAttached = false;

    bool finishedLoadingModules = false;
    bool splashScreenLoaderStarted = false;

    /// <summary>
    /// Called from outside, the only needed call here to attach listeners
    /// </summary>
    public void Init()
    {
        AttachListeners();
    }

    /// <summary>
    /// Attach an EventBus listener to the ModulesLoadStarted and ModulesLoadFinished events
    /// </summary>
    void AttachListeners()
    {
        // Prevents duplicate listeners and duplicate text rotation when Init is called more than
        // once.
        if (listenersAttached)
        {
            return;
        }

        listenersAttached = true;

        //Attach BEGIN listener
        EventBus.Instance.AddListener<MHModuleChannel.ModulesLoadStarted>(this, ev =>
        {
            UpdateProgressBar(0f);
        }
        );

        //Attach UPDATE listener
        EventBus.Instance.AddListener<MHModuleChannel.ModulesLoadProgressUpdate>(this, e =>
        {
            UpdateProgressBar(e.porgressPercent);
        }
        );

        //Attach FINISHED listener
        EventBus.Instance.AddListener<MHModuleChannel.ModulesLoadFinished>(this, e =>
        {
            finishedLoadingModules = true;

            Finish();
        }
        );

        //SplashScreenLoaderChannel.SplashScreenLoaderStarted
        EventBus.Instance.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderStarted>(this, e =>
        {
            splashScreenLoaderStarted = true;

            Finish();
        }
        );

        // Rotation only starts when jokes exist; an empty range would break the pick.
        if (SplashScreenLoaderModal.funnyCount > 0)
            InvokeRepeating("PutRandomFunnyText", 0f, SplashScreenLoaderModal.funnyTTRead);
    }

    /// <summary>
    /// Put a random text to fill in the time while waiting the module load
    /// </summary>
    void PutRandomFunnyText()
    {
        byte id = (byte)Random.Range(1, SplashScreenLoaderModal.funnyCount + 1);
        while (SplashScreenLoaderModal.lastFunny == id)
            id = (byte)Random.Range(1, SplashScreenLoaderModal.funnyCount + 1);
        SplashScreenLoaderModal.lastFunny = id;
        funnyText.text = Language.Get(SplashScreenLoaderModal.funnyKeyPrefix + id, ConfigManager.ConfigMain.projectCode.ToString());
    }

    /// <summary>
    /// Called by the module load listeners to modify the progress bar depending on the modules state
    /// </summary>
    /// <param name="modulesLoadPercentage">Current percentage load for modules, from 0 to 100</param>
    void UpdateProgressBar(float modulesLoadPercentage)
    {
        if (loadingSlider == null)
        {
            return;
        }

        // Maps 0..100 onto the slider range; 50% gives .25 + 50 * .27 / 100 = .385.
        float progressBarValue = (modulesLoadPercentage * (loaderEndValue - loaderStartValue)) / 100;
        progressBarValue += loaderStartValue;

        /* Clamp to avoid strange effect outside bounds */
        if (progressBarValue < loaderStartValue)
        {
            progressBarValue = loaderStartValue;
        }

        if (progressBarValue > loaderEndValue)
        {
            progressBarValue = loaderEndValue;
        }

        loadingSlider.value = progressBarValue;
    }

    /// <summary>
    /// Destroy this GameObject once the modules finished loading and the splash screen loader started
    /// </summary>
    void Finish()
    {
        if (finishedLoadingModules && splashScreenLoaderStarted)
        {
            // Stops the text rotation before the object is destroyed.
            CancelInvoke();

            EventBus.Instance.RemoveAllListeners(this);

            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }
}
