// Stands in for UnityEngine.EventSystems.EventTrigger: the list of entries whose callbacks are set in the inspector.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; } = new List<Entry>();
    }
}
