/*
 * Contract for a typed publish-subscribe bus over GameEvent subclasses. Listeners are registered
 * per sender and removed singly, per type, per sender, or all at once, and sticky events are
 * removed by type. Publish sends an event, and PublishWithFeedback also returns an int. The bus
 * reports listener counts per type and keeps a settable debug name.
 */
using UnityEngine;

namespace Jalbelio.Events
{
    public interface IEventBus
    {
        void AddListener<T>(object sender, EventBus.EventDelegate<T> listener) where T : GameEvent;

        void RemoveListener<T>(object sender, EventBus.EventDelegate<T> listener) where T : GameEvent;

        void RemoveAllListeners(object sender);

        void RemoveStickyEvents(System.Type type);

        void RemoveAllListeners<T>(object sender) where T : GameEvent;

        void ClearAllEventListeners();

        int PublishWithFeedback<T>(T e) where T : GameEvent;

        void Publish<T>(T e) where T : GameEvent;

        int GetNumberOfListeners<T>() where T : GameEvent;

        string GetNameForDebug();

        void SetNameForDebug(string newName);
    }
}
