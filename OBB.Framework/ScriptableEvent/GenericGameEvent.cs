using System.Collections.Generic;
using UnityEngine;

namespace OBB.Framework.ScriptableEvent
{
    /// <summary>
    /// An event asset with a payload; raising it runs the responses of the listeners registered now.
    /// </summary>
    public abstract class GenericGameEvent<T> : ScriptableObject
    {
        private readonly List<GenericGameEventListener<T>> _listeners = new List<GenericGameEventListener<T>>();

        public void Raise(T item)
        {
            // Backwards, so a response may unregister its own listener.
            for (int i = _listeners.Count - 1; i >= 0; i--)
                _listeners[i].OnEventRaised(item);
        }

        public void RegisterListener(GenericGameEventListener<T> listener)
        {
            if (!_listeners.Contains(listener))
                _listeners.Add(listener);
        }

        public void UnregisterListener(GenericGameEventListener<T> listener)
        {
            _listeners.Remove(listener);
        }
    }
}
