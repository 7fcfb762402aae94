/*
 * Module looked up by the manager; when it is missing or disabled, toasts never start.
 */
namespace Jalbelio.ToastNotifications
{
    public class ToastNotificationsMHModule : MHModule
    {
    }
}
