/*
 * Variant of the module manager that starts modules across frames and reports progress. Priority
 * modules start at once within StartApp. The rest start one per frame in a coroutine that
 * publishes progress events, then activates the listed GameObjects and publishes
 * ModulesLoadFinished. modulesToIgnoreAtAsyncInit carries the priority keys from the first step to
 * the coroutine so no module starts twice.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using Jalbelio.SplitTests;
using UnityEngine;

namespace Jalbelio.Framework.Modules
{
    public class MHModuleManagerAsync : MHModuleManager
    {
			public SplashScreenModuleLoader moduleLoader;
			/// <summary>
			/// Activated after all modules start; the debug list is activated only in debug builds.
			/// </summary>
			public List<GameObject> objectToEnableAfterModulesLoad;
			public List<GameObject> debugObjectToEnableAfterModulesLoad;

			private List<string> modulesToIgnoreAtAsyncInit = new List<string>();
        protected override void StartApp()
        {
            var allModule = GetAllModulesFromBuild();
            if (allModule == null)
            {
                throw new UnityException("No MHModule found in this build. Something is broken.");
            }
            // The loader is optional; when set it is initialized before ModulesLoadStarted is
            // published.
            if (moduleLoader != null)
						{
							moduleLoader.Init();
						}
            EventBus.Instance.Publish(new MHModuleChannel.ModulesLoadStarted());
            LoadPriorityModules(allModule);
            StartCoroutine(LoadModulesAsync(allModule,
                (progress) =>
                { 
                    EventBus.Instance.Publish(new MHModuleChannel.ModulesLoadProgressUpdate(progress));
                },
                () =>
                {
                    // Objects are enabled before ModulesLoadFinished is published, so they are
                    // active when listeners react.
                    EnableGOAfterModulesLoad();
                    EventBus.Instance.Publish(new MHModuleChannel.ModulesLoadFinished());
                }));
        }
        
        private void LoadPriorityModules(Dictionary<string, MHModule> modules)
        {
            foreach (var slug in modules.Keys)
            {
                MHModule module = modules[slug];
                if (module != null && module.priorityAtInit.AsBool)
                {
                    // Added before AtStartApp, so a priority module that throws is still skipped
                    // by the coroutine rather than retried.
                    modulesToIgnoreAtAsyncInit.Add(slug);
                    
                    try
                    {
                        module.AtStartApp();
                        if (string.IsNullOrEmpty(module.managerFeatureSlug) ||
                            string.IsNullOrEmpty(module.managerResourceSlug)) continue;
                        var skinSlugs = new FeatureSkinElementSlugs(module.managerFeatureSlug, module.managerResourceSlug);
                        var prefab = ResourceLoader.GetSkinAsset(skinSlugs) as GameObject;

                        Transform instance = GameObject.Instantiate(prefab).transform;
                        instance.SetParent(transform);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
        private System.Collections.IEnumerator LoadModulesAsync(Dictionary<string, MHModule> modules, Action<int> progressCallback, Action onComplete)
        {
            
            int totalModules = modules.Values.Count;
            int currentModule = 0;
            
            // With no modules the loop never runs, so 100 is reported here directly.
            if(totalModules == 0)
                progressCallback(100);
            
            foreach (var key in modules.Keys)
            {
                // Skipped priority modules report the progress reached so far without advancing
                // currentModule.
                if (modulesToIgnoreAtAsyncInit != null && modulesToIgnoreAtAsyncInit.Contains(key))
                {
                    if (progressCallback!=null)
                    {
                        var progress = (currentModule * 100) / totalModules;
                        progressCallback(progress);
                    }
                    continue;
                };
                // Waiting one frame before each remaining module spreads startup over frames.
                yield return null;
                var module = modules[key];
                // Progress is currentModule*100/totalModules in integer division: with 3 modules,
                // finishing the second reports 66.
                currentModule++;
                
                // Per-module try, as in the synchronous manager, so one failing module does not
                // stop the rest from starting or the load from finishing.
                try
                {
                    module.AtStartApp();
                    if (string.IsNullOrEmpty(module.managerFeatureSlug) || string.IsNullOrEmpty(module.managerResourceSlug))
                    {
                        if (progressCallback!=null)
                        {
                            var progress = (currentModule * 100) / totalModules;
                            progressCallback(progress);
                        }
                        // Reports here and skips the report below, so each module reports once; a
                        // module that throws falls through to the report below.
                        continue;
                    }
                    var skinSlugs = new FeatureSkinElementSlugs(module.managerFeatureSlug, module.managerResourceSlug);
                    var prefab = ResourceLoader.GetSkinAsset(skinSlugs) as GameObject;
                    
                    Transform instance = GameObject.Instantiate(prefab).transform;
                    instance.SetParent(transform);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                if (progressCallback!=null)
                {
                    var progress = (currentModule * 100) / totalModules;
                    progressCallback(progress);
                }

            }
            // onComplete runs at least one frame after the last module starts. If this object is
            // deactivated or destroyed first, Unity stops the coroutine and onComplete never runs.
            yield return null;

            if (onComplete!=null) 
                onComplete();
        }

        private void EnableGOAfterModulesLoad()
        {
	        if (objectToEnableAfterModulesLoad != null && objectToEnableAfterModulesLoad.Count>0)
	        {
		        foreach (var go in objectToEnableAfterModulesLoad)
		        {
			        go.SetActive(true);
		        }
	        }

	        if (Debug.isDebugBuild)
	        {
		        if (debugObjectToEnableAfterModulesLoad != null && debugObjectToEnableAfterModulesLoad.Count>0)
		        {
			        foreach (var go in debugObjectToEnableAfterModulesLoad)
			        {
				        go.SetActive(true);
			        }
		        }
	        }
        }
    }
}
