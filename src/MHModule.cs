using System;
using System.Collections.Generic;
using Jalbelio.Framework.Modules;
using UnityEngine;

/// <summary>
/// Configurable feature module. Public fields of type MHModuleProperty are found by reflection and
/// can be overridden by split tests.
/// </summary>
[Serializable]
public abstract class MHModule : ConfigBase
{

    public const string KEY_ENABLED = "ENABLED";

    public const string KEY_PRIORITY = "PRIORITY";
    
    [SerializeField]
    protected string description = "noname";
    public MHModuleProperty enabled = new MHModuleProperty(KEY_ENABLED, "TRUE");
    /// <summary>
    /// Stored as a string and read with AsBool. "TRUE" makes LoadPriorityModules start the module
    /// synchronously, before the async pass.
    /// </summary>
    public MHModuleProperty priorityAtInit = new MHModuleProperty(KEY_PRIORITY, "FALSE");
	
    public string managerFeatureSlug;
    public string managerResourceSlug;
    private List<MHModuleProperty> allProperties;

    protected MHModule()
    {

    }

    /// <summary>
    /// The full name of the class
    /// </summary>
    public virtual string Slug
    {
        get
        {

            return GetType().Name;
        }
    }

    public string Description
    {
        get
        {
            return description;
        }
        set
        {
            RejectChange();
            description = value;
        }
    }


    /// <summary>
    /// This will return a string used for the split test manager to react about a property
    /// from this module in build. This value can be used in the splittest server as the key
    /// </summary>
    /// <param name="property"></param>
    /// <returns></returns>
    public string GetSplitTestKeyFor(MHModuleProperty property)
    {
        return GetType().Name.ToLower() + "_" + property.Name.ToLower().Replace(" ", "_");
    }

    public string GetSplitTestKeyFor(string propertyName)
    {
        return GetType().Name.ToLower() + "_" + propertyName.ToLower().Replace(" ", "_");
    }

    /// <summary>
    /// Dinamically collect all variables from this module
    /// </summary>
    /// <remarks>
    /// The output is cached, further calls will not impact editor performance
    /// </remarks>
    /// <returns></returns>
    public List<MHModuleProperty> GetAllProperties()
    {
        // In the editor the list is rebuilt on every call so that added fields show up. Elsewhere
        // it is computed once.
        if (allProperties == null || Application.isEditor)
        {
            allProperties = new List<MHModuleProperty>();
            var fields = GetType().GetFields();
            foreach (var field in fields)
            {
                try
                {
                    if (field.FieldType == typeof(MHModuleProperty))
                    {
                        allProperties.Add((MHModuleProperty) field.GetValue(this));
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        return allProperties;
    }

    public MHModuleProperty GetPropertyByName(string name)
    {
        foreach (var property in GetAllProperties())
        {
            if (property.Name == name)
            {
                return property;
            }
        }

        return null;
    }

    /// <summary>
    /// Called from MHModuleManager at its start
    /// </summary>
    /// <remarks>
    /// Place at this method anything you want to trigger at the start of the game. It's
    /// an alternative to the conventional way of initializing
    /// </remarks>
    public virtual void AtStartApp()
    {
    }
    
    /// <summary>
    /// Returned types are matched by Name against bundle slugs. A null result means no
    /// dependencies.
    /// </summary>
    public virtual List<Type> GetDependenciesSlugs(){
        return null;
    }
}
