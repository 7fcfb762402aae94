using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

[System.Serializable]
public class FeatureInventory : ConfigBase
{
	#if (JALBELIO_DIST || JALBELIO_CONTENT_READONLY)
	#else
	public static string buildFolderResources = "SkinsInBuild";
	#endif

	[SerializeField]
	protected string slug = "unnamed_feature";

	[SerializeField]
	protected byte iteration = 1;

	public string Slug
	{
		get
		{
			return slug;
		}
		set
		{
			RejectChange();			
			slug = value.Trim();
		}
	}
	
	public string Description = string.Empty;
	
	public byte Iteration
	{
		get
		{
			return iteration;
		}
		set
		{
			RejectChange();			
			iteration = value;
		}
	}
	
	[SerializeField]
	public List<FeatureSkinInventory> Skins = new List<FeatureSkinInventory>();
	

	public FeatureSkinInventory GetSkin()
	{
		if (Skins.Count > 0)
		{
			return Skins[0];
		}
		return null;
	}
	
	public FeatureSkinInventory GetSkin(string skinSlug)
	{
		for (int i = 0; i < Skins.Count; i++)
		{
			if (Skins[i].Slug == skinSlug)
			{
				return Skins[i];
			}
		}
		return null;
	}

	public UnityEngine.Object GetResourceReferenceFromFirstSkin(string resourceSlug)
	{
		UnityEngine.Object r = null;
		for (int s = 0; s < Skins.Count; s++)
		{
			r = Skins[s].GetResourceReference(resourceSlug);
			if (r != null)
			{
				return r;
			}
		}
		return null;
	}

    public bool HasSkin(string skinSlug)
	{
		return GetSkin(skinSlug) != null;
	}
	
	public void AddSkin(string skinSlug)
	{
		if (!HasSkin(skinSlug))
		{
			FeatureSkinInventory skin = new FeatureSkinInventory();
			if (skinSlug != null)
			{
				skin.Slug = skinSlug;
			}
			Skins.Add(skin);
		}
	}

	public void RemoveSkin(int index)
	{
		if (index >= 0 && index < Skins.Count)
		{
			Skins.RemoveAt(index);
		}
	}

	public bool HasKeyword(string searchTerm)
	{		
		bool featureFound = false;
		
		searchTerm = searchTerm.ToLower();
		
		featureFound = Slug.ToLower().Contains(searchTerm) || Description.ToLower().Contains(searchTerm);
		
		if (!featureFound)
		{
			foreach(FeatureSkinInventory skin in Skins)
			{
				if (skin.Slug.ToLower().Contains(searchTerm))
				{					
					return true;
				}
			}
		}
		
		return featureFound;
	}
}

[System.Serializable]
public class FeatureSkinInventory
{
	[SerializeField]
	protected string slug = "unnamed_skin";

	public string Slug
	{
		get
		{
			return slug;
		}
		set
		{
			slug = value.Trim();
		}
	}
	
	[SerializeField]
	public List<FeatureSkinInventoryElement> Resources = new List<FeatureSkinInventoryElement>();
	
	public UnityEngine.Object GetResourceReference(string resourceSlug)
	{
		foreach (FeatureSkinInventoryElement el in Resources)
		{
			if (resourceSlug == el.slug)
			{
				return el.resource;
			}
		}
		#if (JALBELIO_DIST || JALBELIO_CONTENT_READONLY)
		// Logger.Log won't log in distribution. Change to a define with JALBELIO_DIST in settings.
		#else
		if (Application.isPlaying)
		{
			Logger.Warn(Slug + ": Searching for resource slug " + resourceSlug + " returned null!");
		}
		#endif
		
		return null;
	}
	
	public bool HasResource(string resourceSlug)
	{
		return (GetResourceReference(resourceSlug) != null);
	}
	
	public void AddResource(string slug, UnityEngine.Object objref)
	{
		if (!HasResource(slug))
		{
			Resources.Add(new FeatureSkinInventoryElement(slug, objref));
		}
	}
	
	public void RemoveResource(string slug)
	{
		FeatureSkinInventoryElement r = null;
		foreach (FeatureSkinInventoryElement el in Resources)
		{
			if (el.slug == slug)
			{
				r = el;
				break;
			}
		}

		if (r != null)
		{
			Resources.Remove(r);
		}
	}

	public void RemoveResource(int index)
	{
		if (index >= 0 && index < Resources.Count)
		{
			Resources.RemoveAt(index);
		}
	}
}

[System.Serializable]
public class FeatureSkinInventoryElement
{
    public string slug;
    public UnityEngine.Object resource;

	public FeatureSkinInventoryElement()
	{
	}
	
	public FeatureSkinInventoryElement(string slug, UnityEngine.Object resource)
	{
		this.slug = slug;
		this.resource = resource;
	}	
}
