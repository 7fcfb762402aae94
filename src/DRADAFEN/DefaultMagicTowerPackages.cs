/*
 * Exposes a lazily created shared instance of a package set that adds nothing to
 * DefaultCurrencyPackagesBase; its public constructor is empty.
 */
using Jalbelio.Currencies;

namespace DRADAFEN
{
    public class DefaultMagicTowerPackages : DefaultCurrencyPackagesBase
    {
        private static DefaultMagicTowerPackages _instance;

        public static DefaultMagicTowerPackages Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DefaultMagicTowerPackages();
                }
                
                return _instance;
            }
        }

        public DefaultMagicTowerPackages()
        {
        }
    }
}
