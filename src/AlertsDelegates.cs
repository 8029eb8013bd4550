/*
 * Handler signatures for alert-list changes and for notification-level changes, which pass only a
 * sender.
 */
namespace Alerts
{
    public delegate void AlertsChangedEventHandler(object oSender, AlertsChangedEventArgs e);

    public delegate void NotificationLevelChangedEventHandler(object oSender);
}
