/*
 * Holds sprite export data and export settings for tower atlases. SpriteExportData records one
 * sprite's name, frame rectangle, rotation and trim flags, source rectangle and full source size,
 * and prints them one per line. ExportSpriteOptionsRuntime keeps a layout folder, output folders,
 * a hash flag and a table from atlas names to export names. It also offers public entry points for
 * exporting atlases, layouts, collections and items.
 */
using System.Collections.Generic;
using System;
using UnityEngine.U2D;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace DrateLor.ExportAtlases
{
public class SpriteExportData
{
	public string name;
	public Rect frame;
	public bool rotated = false;
	public bool trimmed = false;
	public Rect spriteSourceSize;
	public Vector2 sourceSize;
	
	public override string ToString()
	{
		// Builds the text by appending one "label : value" line per field, each ending in the
		// platform newline, so the result ends with a trailing newline.
		string res = string.Empty;
		res += "name : " + name + System.Environment.NewLine;
		res += "frame : " + frame + System.Environment.NewLine;
		res += "rotated : " + rotated + System.Environment.NewLine;
		res += "trimmed : " + trimmed + System.Environment.NewLine;
		res += "spriteSourceSize : " + spriteSourceSize + System.Environment.NewLine;
		res += "sourceSize : " + sourceSize + System.Environment.NewLine;
		
		return res;
	}
}

public class ExportSpriteOptionsRuntime: MonoBehaviour
{
	private const string layoutsPathInProject = "Assets/FeaturesSinglePlayer/TheTower/BIS1/Layouts";
	private const string exportPathSprites = "/Users/devuser/Work/WebGames/apps/frontend/web/assets/bis1/tower/sprites/";
	private const string exportPathSpritesJson = "/Users/devuser/Work/WebGames/apps/frontend/web/assets/bis1/tower/json/";
	private const string exportPathJson = "/Users/devuser/Work/WebGames/apps/frontend/web/assets/bis1/tower/";
	private const bool exportHash = true;
	
	/// <summary>
	/// Several atlas names share one export name; for example, both tower_architecture and
	/// tower_architecture_bis1 map to tower/architecture.
	/// </summary>
	private Dictionary<string, string> atlasNameMapping = new Dictionary<string, string>()
	{
		{ "tower_items_0"	, "tower/items_0"	},
		{ "tower_items_1"	, "tower/items_1"	},
		{ "tower_items_2"	, "tower/items_2"	},
		{ "tower_architecture", "tower/architecture"	},

		{ "tower_items_bis1"			, "tower/items"	},
		{ "tower_items_bis1_0"			, "tower/items_0"	},
		{ "tower_items_bis1_1"			, "tower/items_1"	},

		{ "tower_items_bis1_classic"	, "tower/items_classic"	},
		{ "tower_items_bis1_classic_0"	, "tower/items_classic_0"	},
		{ "tower_items_bis1_classic_1"	, "tower/items_classic_1"	},

		{ "tower_architecture_bis1", "tower/architecture"	},
	};

	void Start()
	{
	}

	public void ExportTowerAtlases()
	{
	}

	public void ExportLayouts()
	{
	}

	public void ExportCollections()
	{
	}

	public void ExportAllItems()
	{
	}
}
}
