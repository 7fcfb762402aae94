/*
 * Creates the welcome package manager at app start, but only when the module is enabled. The
 * manager wires itself up through event listeners.
 */
namespace Jalbelio.Shops
{
    /* ==================== ========================= ==================== */
    public class WelcomePackageModule : MHModule
    {
        private WelcomePackageManager	manager;

        /// <summary>
        /// The limit in hours that IsRegisterDateValid compares against the time since
        /// registration; it is created with 72.
        /// </summary>
        public Framework.Modules.MHModuleProperty max_hours_after_register = new Framework.Modules.MHModuleProperty("max_hours_after_register", 72);

        /* ==================== ========================= ==================== */
        public override void AtStartApp()
        {
            if (enabled.AsBool)
            {
                manager = new WelcomePackageManager();
                manager.ToString();
            }
        }
    }
}
