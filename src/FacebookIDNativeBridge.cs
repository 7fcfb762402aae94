/*
 * Exposes a static MHFacebookID accessor whose body always returns null.
 */
using Jalbelio.Base;
using Jalbelio.Events;

public class FacebookIDNativeBridge : BelriLin
{
    public static string MHFacebookID()
    {
        return null;
    }

}
