using System.Collections.Generic;
using UnityEngine;

namespace OBB.Framework.ScriptableEvent
{
    /// <summary>
    /// An event asset without payload; raising it runs the responses of the listeners registered now.
    /// </summary>
    [CreateAssetMenu(menuName = "OBB/Event/Game Event")]
    public class GameEvent : ScriptableObject
    {
        private readonly List<GameEventListener> _listeners = new List<GameEventListener>();

        public void Raise()
        {
            // Backwards, so a response may unregister its own listener.
            for (int i = _listeners.Count - 1; i >= 0; i--)
                _listeners[i].OnEventRaised();
        }

        public void RegisterListener(GameEventListener listener)
        {
            if (!_listeners.Contains(listener))
                _listeners.Add(listener);
        }

        public void UnregisterListener(GameEventListener listener)
        {
            _listeners.Remove(listener);
        }
    }
}
