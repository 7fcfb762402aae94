/*
 * Module configuration that decides whether web-socket requests may run; its property defaults to
 * true.
 */
using Jalbelio.Framework.Modules;

public class WebRequestMHModule : MHModule
{
    public MHModuleProperty web_socket_requests_enabled =
        new MHModuleProperty("web_socket_requests_enabled", true);

    public bool IsModuleEnabled()
    {
        return enabled.AsBool;
    }
}
