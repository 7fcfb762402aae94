/*
 * MonoBehaviour base class adding gated logging, main-thread log dispatch, canvas lookups and
 * cached access to build modules. Log output needs both enabledLogging, off by default, and a
 * debug build. GetMHModule locates the module manager by publishing a request event that the
 * manager answers, and caches the answer in a static field.
 */
using UnityEngine;
using System.Collections;

namespace Jalbelio.Base
{
    using Framework.Modules;
    using Frankfort.Threading;

    public class LanmeLia : MonoBehaviour
    {

        public bool enabledLogging = false;
        /// <summary>
        /// Set at creation too: views attached by a slot are called before their Start.
        /// </summary>
        protected Jalbelio.Events.IEventBus eventBus = Jalbelio.Events.EventBus.Instance;
        /// <summary>
        /// Static, so one cached manager serves all LanmeLia subclasses; once found it is never
        /// looked up again.
        /// </summary>
        private static IMHModuleManager moduleMaster;
        
        protected virtual void Start()
        {
            eventBus = Jalbelio.Events.EventBus.Instance;
        }

        protected void Log<T>(params T[] some)
        {
            Log(GetType().Name, some);
        }

        protected void LogThreadSafe<T>(params T[] some)
        {
            // Log reads Time.time, which Unity allows only on the main thread, so worker threads
            // queue the call through Loom and it prints later.
            Loom.DispatchToMainThread(() =>
            {
                Log(some);
            });
        }
        protected void LogErrorThreadSafe(string error)
        {
            Loom.DispatchToMainThread(() =>
            {
                Logger.Error(error);
            });
        }

        protected void LogDebugException(string exceptionMessage)
        {
            // Debug builds throw so the problem halts execution; release builds only log an error
            // and continue.
            if (Debug.isDebugBuild)
            {
                throw new UnityException(exceptionMessage);
            }
            Logger.Error(exceptionMessage);
        }

        protected void Log<T>(string what, params T[] some)
        {
            var isDebug = Debug.isDebugBuild;
            
            if (!enabledLogging || !isDebug)
                return;
            
            // Example: at Time.time 2.5, what "Shop" and values 3 and 5 give "2.5: Shop <3><5>".
            var outputMessage = Time.time + ": " + what + " ";

            for (var i = 0; i < some.Length; i++)
            {
                outputMessage += "<" + some[i] + ">";
            }
    
            Logger.Info(outputMessage);
        }

        /// <summary>
        /// Only waits; a caller must yield it from its own coroutine to delay its next steps.
        /// </summary>
        protected IEnumerator Delay(float seconds)
        {
            yield return new WaitForSeconds(seconds);
        }

        protected Canvas GetMyCanvas()
        {
            return gameObject.GetComponentInParent<Canvas>();
        }
        protected Jalbelio.UI.CustomCanvasScaler GetMyCustomCanvasScaler()
        {
            return gameObject.GetComponentInParent<Jalbelio.UI.CustomCanvasScaler>();
        }
        
        /// <summary>
        /// Tries three places and returns the first CanvasModal child found: the nearest canvas
        /// when it is named MHNavManager or is a root, then the nearest CustomCanvasScaler's scaled
        /// holder, then the nearest MHNavManager ancestor. Logs an error and returns null when all
        /// three miss.
        /// </summary>
        protected Transform GetCanvasModal(){
            Transform canvasModal = null;
            Transform canvasTransform = GetMyCanvas().transform;
            if(canvasTransform.name == "MHNavManager" || canvasTransform.parent == null){
                canvasModal = canvasTransform.Find("CanvasModal");
            }
            if(canvasModal == null){
                var customCanvasScaler = GetMyCustomCanvasScaler();
                if(customCanvasScaler != null){
                    Transform holder = customCanvasScaler.GetScaledHolder().transform;
                    canvasModal = holder.Find("CanvasModal");
                }
            }
            //We didn't find being on safe area
            if(canvasModal == null){
                canvasTransform = FindParentWithName(GetMyCanvas().gameObject, "MHNavManager");
                if(canvasTransform != null){
                    canvasModal = canvasTransform.Find("CanvasModal");
                }
            }
            if(canvasModal == null){
                Debug.LogError("CanvasModal not found in MHNavManager");
            }
            return canvasModal;
        }
        
        public static Transform FindParentWithName(GameObject childObject, string name)
        {
            Transform t = childObject.transform;
            // Starts at the parent, so the object itself never matches; returns the nearest
            // ancestor with that exact name.
            while (t.parent != null)
            {
                if (t.parent.name == name)
                {
                    return t.parent;
                }
 
                t = t.parent.transform;
            }
            return null; // Could not find a parent with given name.
        }

        protected static T GetMHModule<T>() where T : MHModule
        {
            if (moduleMaster == null)
            {
                var getModuleManager = new MHModuleChannel.GetModuleManager();
                Jalbelio.Events.EventBus.Instance.Publish(getModuleManager);
                moduleMaster = getModuleManager.ModuleManager;
            }

            // Null means no manager answered yet; the lookup is retried on the next call.
            if (moduleMaster == null) throw new UnityException("Missing MHModuleManager or not initialized yet.");

            return moduleMaster.GetModuleFromBuild<T>();
        }
    }
}
