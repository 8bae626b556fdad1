/*
 * Relays a named event to the onEventHandled subscribers. When nothing is subscribed, HandleEvent
 * does nothing.
 */
using UnityEngine;

public class CustomEventHandler: MonoBehaviour
{
    public delegate void OnEventHandled(string eventName);
    public OnEventHandled onEventHandled;

    public void HandleEvent(string eventName)
    {
        NotifySubscribers(eventName);
    }

    private void NotifySubscribers(string eventName)
    {
        if (onEventHandled != null && onEventHandled.GetInvocationList().Length > 0)
        {
            onEventHandled(eventName);
        }
    }
}
