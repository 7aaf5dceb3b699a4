/*
 * One-method listener that is handed a received notification as a JsonObject.
 */
using NetServ.Net.Json;

namespace WELVIVIK
{
    public interface INPRecvNotificationListener
    {
        void OnRecvNotification (JsonObject recvNotification);
    }
}
