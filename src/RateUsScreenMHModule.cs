/*
 * Module settings with one string property, stored under the key show_after_wins with a default of
 * "0".
 */
using Jalbelio.Framework.Modules;

[System.Serializable]
public class RateUsScreenMHModule : MHModule
{
    public MHModuleProperty show_after_round = new MHModuleProperty("show_after_wins", "0");
}
