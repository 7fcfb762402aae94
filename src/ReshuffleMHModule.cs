/*
 * Module for the reshuffle feature, with a configurable install quantity and a button-enabled
 * flag, which builds a ReshuffleManager when the app starts.
 */
using System;

using Jalbelio.Currencies;
using Jalbelio.Reshuffle;
using Jalbelio.Framework.Modules;

[Serializable]
public class ReshuffleMHModule : MHModule
{
    #region Properties
	public MHModuleProperty install_quantity = new MHModuleProperty ("install_quantity", 1);
	public MHModuleProperty button_enabled = new MHModuleProperty ("button_enabled", true);

    #endregion // Properties

    #region Public Methods
    public override void AtStartApp()
    {
        ReshuffleManager manager = new ReshuffleManager();
        string debug = manager.ToString();
    }
    #endregion // Public Methods
}
