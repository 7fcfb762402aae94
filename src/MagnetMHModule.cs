/*
 * Module declaring one property, has_magnet_setting, whose default value is "false".
 */
using Jalbelio.Framework.Modules;
using UnityEngine;
using Jalbelio.Framework;
using Jalbelio.Events;

public class MagnetMHModule : MHModule
{
	public MHModuleProperty has_magnet_setting = new MHModuleProperty("has_magnet_setting", "false");
}
