/*
 * Asset listing the modules in a build, loaded from Resources, with a check that drops duplicate
 * modules and reports missing dependencies. The module manager loads it through GetBuildBundle and
 * runs the check at its start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MHModuleBundle : ConfigBase
{
    public static string currentBundleResourcesPath = "MHModuleBundle";
    [SerializeField] protected List<MHModule> modules;
    [SerializeField] protected string bundleSlug = "noname";

    public MHModuleBundle()
    {
    }

    public static MHModuleBundle GetBuildBundle()
    {
        // Loaded from Resources on every call; a missing asset throws rather than returning null.
        var bundle = Resources.Load<MHModuleBundle>(currentBundleResourcesPath);
        if (bundle == null)
            throw new UnityException("No current MHModule in build, something is wrong!!");
        return bundle;
    }

    public string BundleSlug
    {
        get
        {
            return bundleSlug;
        }
        set
        {
            RejectChange();
            bundleSlug = value;
        }
    }

    public List<MHModule> Modules
    {
        get
        {
            return modules;
        }
        set
        {
            RejectChange();
            modules = value;
        }
    }

    public bool CheckBundleIntegrity()
    {
        bool isValid = true;
        var tempModuleList = new List<string>(Modules.Count);
        // Loops over a copy so duplicates can be removed from Modules mid-loop; one entry per slug
        // is kept, while null entries only warn and stay in the list.
        foreach (var module in new List<MHModule>(Modules))
        {
            if (module == null)
            {
                Logger.Warn("One module from  " + BundleSlug + " is null");
                isValid = false;
                continue;
            }
            if (tempModuleList.Contains(module.Slug))
            {
                Debug.LogError("Module Bundle " + bundleSlug + " contains a duplicate Module " + module.Slug);
                isValid = false;
                Modules.Remove(module);
            }
            else
            {
                tempModuleList.Add(module.Slug);
            }
            
        }

        // Null entries left by the first pass fail the check here too.
        foreach (var module in Modules)
        {
            if (module == null)
            {
                isValid = false;
                continue;
            } 
            // Dependencies are types, compared by class Name with the slugs from the first pass;
            // each missing one is logged and makes the result false.
            if (module.GetDependenciesSlugs() != null)
            {
                foreach (var slug in module.GetDependenciesSlugs())
                {
                    if (!tempModuleList.Contains(slug.Name))
                    {
                        Debug.LogError("Module Bundle " + bundleSlug + " must contain the module " + slug.Name +
                                       " because  " + module.Slug + " needs it");
                        isValid = false;
                    }
                }
            }
        }

        return isValid;
    }
}
