/*
 * Scene component that loads the module bundle, starts the modules at startup and serves modules
 * by type. Start checks the bundle, subscribes to split-test updates and to GetModuleManager
 * requests, then runs StartApp. StartApp calls AtStartApp on each module and instantiates that
 * module's manager prefab under this object. Modules are cached in a dictionary keyed by runtime
 * class name on first use.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using Jalbelio.SplitTests;
using UnityEngine;

namespace Jalbelio.Framework.Modules{
	public class MHModuleManager : LanmeLia, IMHModuleManager{
		
		protected Dictionary<string, MHModule> modules ;

		private void Start(){
			base.Start();
			
			MHModuleBundle.GetBuildBundle().CheckBundleIntegrity();
			
			EventBus.Instance.AddListener<SplitTestChannel.SplitTestDataUpdate>(this, (SplitTestChannel.SplitTestDataUpdate e) => {
				OverwritePropertyValuesWithSplitTests(e.data);
			});
			
			EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<MHModuleManager>(this));
			
			// Registered before StartApp so a GetModuleManager request raised while modules start
			// is answered.
			EventBus.Instance.AddListener<MHModuleChannel.GetModuleManager>(this, AtGetModuleManager);
			StartApp();
		}

		protected virtual void StartApp(){
			if(GetAllModulesFromBuild() == null){
				throw new UnityException("No MHModule found in this build. Something is broken.");
			}
			foreach (MHModule module in GetAllModulesFromBuild().Values){
				try{
					module.AtStartApp();
					// Modules without both slugs need no manager prefab; the try keeps one failing
					// module from stopping the rest.
					if(string.IsNullOrEmpty(module.managerFeatureSlug) || string.IsNullOrEmpty(module.managerResourceSlug)) continue;
					var skinSlugs = new FeatureSkinElementSlugs(module.managerFeatureSlug,module.managerResourceSlug,null);
					var prefab = ResourceLoader.GetSkinAsset(skinSlugs) as GameObject;
					
					Transform instance = GameObject.Instantiate(prefab).transform;
					instance.SetParent(transform);
				}
				catch (Exception e){
					Debug.LogException(e);
				}
			}
		}
	
		protected void AtGetModuleManager(MHModuleChannel.GetModuleManager ev){
			ev.ModuleManager = this;
		}

		public T GetModuleFromBuild<T>() where T : MHModule{
			// Keys are runtime class names, so requesting FooModule looks up "FooModule" and a
			// base type never matches a subclass entry.
			var slug = typeof(T).Name;
			
			if (!GetAllModulesFromBuild().ContainsKey(slug)){
				Logger.Warn("Module " + slug + " requested, but is not in build");
				return null;
			}

			return (T) GetAllModulesFromBuild()[slug];
		}
		
		protected Dictionary<string, MHModule> GetAllModulesFromBuild()
		{
			// Built once; null bundle entries are skipped, and a later module with the same class
			// name replaces the earlier one.
			if (modules == null){
				var bundle = MHModuleBundle.GetBuildBundle();
				modules = new Dictionary<string, MHModule>(bundle.Modules.Count);
				foreach (var module in bundle.Modules){
					if(module == null) continue;
					modules[module.GetType().Name] = module;
				}
			}
			return modules;
		}

		protected void OverwritePropertyValuesWithSplitTests(SplitTestServerData newData){
			var moduleInBuild = GetAllModulesFromBuild();
			foreach (string resourceName in newData.GetAllResourceNames())
			{
				try
				{
					// Splits at the first underscore: "adsmodule_show_banner" gives module
					// "adsmodule" and property "show_banner". A name with no underscore makes
					// Substring throw, which the catch logs.
					int indexFirstOccurance = resourceName.IndexOf("_");
					string moduleName = resourceName.Substring(0, indexFirstOccurance);
					string propertyName = resourceName.Substring(indexFirstOccurance + 1);
				
					SplitTestResource splitTestResource = newData.GetValueFor(resourceName, null);
					if (splitTestResource.IsNullOrEmpty())
					{
						continue;
					}
					
					foreach (string key in moduleInBuild.Keys)
					{
						if (key.ToLower() == moduleName)
						{
							foreach (MHModuleProperty mHModuleProperty in moduleInBuild[key].GetAllProperties())
							{
								// Matches the key format of MHModule.GetSplitTestKeyFor, e.g.
								// property "Show Banner" becomes "show_banner".
								if (propertyName == mHModuleProperty.Name.ToLower().Replace(" ", "_"))
								{
									Log(new[] {"MHModuleManager",
										"Found a split test resource that matches a module name and a property" +
										key + "." + mHModuleProperty.Name});
									mHModuleProperty.OverwriteValue(splitTestResource.AsString);
									continue;
								}
							}
						}
					}


                
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
				}
			}
		}
	
	}
}
