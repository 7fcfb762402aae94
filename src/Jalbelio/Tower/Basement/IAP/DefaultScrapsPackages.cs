/*
 * Lazily creates a single shared DefaultScrapsPackages through the Instance property and keeps it
 * in a static field for later calls.
 */
using DRADAFEN;
using UnityEngine;

namespace Jalbelio.Tower.Basement.IAP
{
    public class DefaultScrapsPackages : DefaultCurrencyPackagesBase
    {
        private static DefaultScrapsPackages _instance;

        public DefaultScrapsPackages()
        {
            throw new UnityException("DefaultScrapsPackages - packages not implemented!");
        }

        public static DefaultScrapsPackages Instance
        {
            get
            {
                // There is no locking, so concurrent first accesses could each construct an
                // object. If the constructor throws, _instance stays null and the next access
                // tries again.
                if (_instance == null)
                {
                    _instance = new DefaultScrapsPackages();
                }

                return _instance;
            }
        }
    }
}
