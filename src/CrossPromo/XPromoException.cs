/*
 * Exception type whose message always gets the prefix "MHXP: " before it is passed to
 * System.Exception.
 */
using Jalbelio.Events;

namespace CrossPromo {
    public class XPromoException : System.Exception {
        public XPromoException(string message) : base("MHXP: " + message) {}
    }
}
